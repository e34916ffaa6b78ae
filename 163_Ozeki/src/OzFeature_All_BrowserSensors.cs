namespace Ozeki
{
    /// <summary>
    /// The browser sensors together: speech, orientation and VR connections fed by the browser.
    /// </summary>
    [OzA_NiceTypeName("Browser sensors")]
    public class OzFeature_All_BrowserSensors : OzFeature
    {
        private static OzFeature_All_BrowserSensors _instance;
        private static readonly object _sync = new object();

        public static OzFeature_All_BrowserSensors Instance
        {
            get
            {
                if (_instance != null) return _instance;

                lock (_sync)
                {
                    if (_instance != null) return _instance;

                    _instance = new OzFeature_All_BrowserSensors();
                    return _instance;
                }
            }
        }

        protected OzFeature_All_BrowserSensors() { }

        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[]
            {
                OzFeatureCommunication.Instance,
                OzFeatureBrowserSpeech.Instance,
                OzFeatureBrowserOrientation.Instance,
                OzFeatureBrowserVR.Instance,
            };
        }
    }
}
