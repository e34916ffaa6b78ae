/*
 * Loads and stores the Robot Developer settings through a lazily created single instance. They
 * persist under AppData, in a folder named after the app, with file names prefixed "rcconfig_".
 */
using System.Collections.Generic;

namespace Ozeki
{
    [OzA_NiceTypeName("Chat server settings", Plural = "Settings")]
    [OzA_Icon("OzSystemConfig_icon.svg")]
    [OzA_Description("Configure your Chat Server App")]
    public class OzAppRobotDeveloper_ConfigManager : OzItemManager<OzConf>
    {
        public OzAppRobotDeveloper_ConfigManager()
        {
            Name = "Config";
            ID = "System";

            // When config directory encryption is on, the key comes from
            // ZaltaVel.PasswordFromHardwareID.
            if (OzFeatureEncryption.EncryptConfigDirectory) SetSecurityKey(ZaltaVel.PasswordFromHardwareID);

            // Constructing this manager reads OzAppRobotDeveloper.Instance, so that instance is
            // created first if needed.
            MakePersistent(
                "AppData",
                OzAppRobotDeveloper.Instance.EntityDescription.NiceTypeNameFileName,
                "Config",
                "rcconfig_");
        }

        override public List<OzConf> CreateDefaultEntries()
        {
            // No default entries are created.
            return new List<OzConf>();
        }

        /// <summary>
        /// Looks up the entry keyed by the nice type name of T.
        /// </summary>
        public T SelectByType<T>() where T : OzConf, new()
        {
            var niceTypeName = OzEntityDescription<T>.Get.NiceTypeName;
            return Select<T>(niceTypeName);
        }

        private static OzAppRobotDeveloper_ConfigManager _instance;
        private static readonly object _sync = new object();

        public static OzAppRobotDeveloper_ConfigManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null) _instance = new OzAppRobotDeveloper_ConfigManager();
                    }
                }
                return _instance;
            }
        }
    }
}
