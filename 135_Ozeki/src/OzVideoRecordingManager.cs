/*
 * Keeps every OzVideoRecording in one shared manager, requires unique names and persists the items
 * under a fixed path. OzAppCameraRecorder registers this manager with the cleanup manager when
 * auto clean is enabled.
 */
namespace Ozeki
{
    public class OzVideoRecordingManager : OzItemManager<OzVideoRecording>
    {
        #region Singleton

        private static readonly object _sync = new object();

        private static OzVideoRecordingManager _instance;

        public static OzVideoRecordingManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzVideoRecordingManager();
                        }
                    }
                }
                return _instance;
            }
        }
        #endregion

        #region Constructors

        public OzVideoRecordingManager()
            : base()
        {
            QualifiedName = "Video Recording Manager";
            // Registration happens in the constructor, so the first access to Instance is what
            // makes this the default manager for the type.
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzVideoRecording), this, true);
            AddConstraint_UniqueName();
            // Path segments under which the recording items are stored.
            MakePersistent(new string[] { "Communication", "ConnectionDetails", "Camera", "Recordings", "Recording_" });
        }
        #endregion
    }
}
