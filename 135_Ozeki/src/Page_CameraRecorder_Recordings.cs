/*
 * Recordings page: a full-width flex container showing only recordings whose RecordingVisible is
 * true. The list can be filtered by the job that recorded them, is titled "Recordings" and has
 * every grid action button removed.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("Recordings")]
    [OzA_Icon("Cassette_TypeIcon.svg")]
    [OzA_Description("Watch your recorded video files")]
    public class Page_CameraRecorder_Recordings : OzGPC_Container
    {
        public Page_CameraRecorder_Recordings()
        {
            CSS.Box.Width = "100%";
            CSS.Box.Display = BoxDisplay.Flex;
            CSSUpdate();
            var itemview = new OzGPC_ItemManagerView<OzVideoRecording>(
                OzVideoRecordingManager.Instance,
                x => x.RecordingVisible);
            itemview.Grid.FilterManager.AddComboGenericFilter<OzRecordingJob>(
                null,
                x => x.RecordingJob,
                "- Recorded by -");
            itemview.Grid.Display.SetTitleLabel("Recordings");
            //-------------------------------
            // Disable action buttons
            itemview.Grid.ActionsButtons.RemoveAll();
            Content = itemview;
        }
    }
}
