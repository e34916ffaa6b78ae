/*
 * Keeps one lazily created, process-wide manager for the camera recorder's configuration entries.
 * It is seeded with a single OzConf_CameraRecorder entry and made persistent through
 * OzAppCameraRecorder.Instance. When encryption is on, the security key is set before persistence
 * is switched on.
 */
using System.Collections.Generic;

namespace Ozeki
{
    [OzA_NiceTypeName("Camera Recorder config")]
    [OzA_Icon("OzSystemConfig_icon.svg")]
    [OzA_Description("Configure your Camera Recorder")]
    public class OzCameraRecorderConfigManager : OzItemManager<OzConf>
    {
        private static OzCameraRecorderConfigManager _instance = null;
        private static readonly object _sync = new object();

        public static OzCameraRecorderConfigManager Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both passed the outer test from each
                // building a manager.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzCameraRecorderConfigManager();
                        }
                    }
                }
                return _instance;
            }
        }

        public OzCameraRecorderConfigManager()
        {
            Name = "Config";
            ID = "System";

            // When config directory encryption is on, the stored entries are keyed with
            // ZaltaVel.PasswordFromHardwareID.
            if (OzFeatureEncryption.EncryptConfigDirectory)
            {
                SetSecurityKey(ZaltaVel.PasswordFromHardwareID);
            }

            MakePersistent(OzAppCameraRecorder.Instance);
        }

        public override List<OzConf> CreateDefaultEntries()
        {
            return new List<OzConf>() { new OzConf_CameraRecorder() };
        }
    }
}
