/*
 * Supplies the branding texts, icon and version for the camera recorder app by overriding the
 * labeling base class, and keeps one shared instance. OzAppCameraRecorder hands that instance to
 * its About page as the init parameter.
 */
using System;

namespace Ozeki
{
    public class OzAppLabeling_CameraRecorder : OzAppLabeling
    {
        public override string BrandName => "OZEKI";

        public override string ProductName => "Camera Recorder";

        /// <summary>
        /// Links this labeling back to the app class it describes.
        /// </summary>
        public override Type AppType => typeof(OzAppCameraRecorder);

        /// <summary>
        /// Cache for Version. It stays null until the getter is first read.
        /// </summary>
        string _version;
        public override string Version
        {
            get
            {
                // The version text is built only on the first read. Later reads return the cached
                // string.
                if (_version != null) { return _version; }
                // Keeps the first three fields of MasterVersion as the displayed version.
                _version = OzFeatureMyComputer.MasterVersion.ToString(3);
                return _version;
            }
        }

        public override string Website => "www.vendor.example";

        public override string Email => "info@vendor.example";

        public override string ProductDescription => "The Ozeki Camera Recorder App in Ozeki 10 is capable to store multiple camera streams. \r\n                Various type of cameras are supported, like USB, IP and MJPEG cameras. \r\n                The application supports user friendly camera recording jobs, which includes continuous, event driven, manual and periodic recording. \r\n                The continuous job records everything if the Camera Recorder App runs. The event driven job records before and after an event occurs. \r\n                The manual job can be managed with a user defined start and stop message. The periodic recording job can be set between a given time period. \r\n                Finally the recorded content can be cleaned up after a time delay set by the user. Keep in mind that the recordings are stored in multiple files. \r\n                You can set the file length in the configuration menu of each recording job.";


        /// <summary>
        /// Repeats the same file name as OzAppCameraRecorder.Desktop_icon as a separate literal, so
        /// changing one does not change the other.
        /// </summary>
        public override string Icon => "OzAppCameraRecorder_desktop.svg";

#region Singleton

        private static readonly object _sync = new object();

        private static OzAppLabeling_CameraRecorder _instance;

        /// <summary>
        /// Double-checked locking. The outer null check skips the lock once the instance exists,
        /// and the inner check stops two threads that both passed the outer check from each
        /// creating one. The constructor is public, so other instances can still be made directly.
        /// </summary>
        public static OzAppLabeling_CameraRecorder Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppLabeling_CameraRecorder();
                        }
                    }
                }
                return _instance;
            }
        }
        public OzAppLabeling_CameraRecorder() : base()
        {
        }
        #endregion
    }
}
