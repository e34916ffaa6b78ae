namespace Ozeki
{
    [OzA_NiceTypeName("Events")]
    [OzA_Icon("Page_Events_icon.svg")]
    [OzA_Description("Check your event log")]
    public class Page_CameraRecorder_Log : OzGPC_Container
    {
        /// <summary>
        /// It is not supposed to be used as an individual GPC,
        /// but it is only used as a helper object to integrate
        /// the logviewer object.
        /// </summary>
        public Page_CameraRecorder_Log()
        {
            // The viewer reads the app's shared log source, so it shows the same entries the
            // detect button logs.
            Content = new OzGPC_Logviewer(OzAppCameraRecorder.Instance.LogSource);
        }
    }
}
