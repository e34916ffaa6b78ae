/*
 * Keeps the SMS Wall settings objects as a lazily created singleton item manager. On construction
 * it optionally sets an encryption key and then makes the store persistent under an SMS Wall
 * configuration location with its own file prefix, using the app's log source.
 */
using Ozeki.Ext.Business;

namespace Ozeki
{
    [OzA_NiceTypeName("SMS Wall settings", Plural = "Settings")]
    [OzA_Icon("OzSystemConfig_icon.svg")]
    [OzA_Description("Configure your SMS Wall")]
    public class OzSMSWallConfigManager : OzItemManager<OzConf>
    {
        public const string Prefix = "Conf";

        private static readonly object _sync = new object();

        private static OzSMSWallConfigManager _instance;

        public static OzSMSWallConfigManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzSMSWallConfigManager();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Protected, so outside code reaches the manager only through Instance.
        /// </summary>
        protected OzSMSWallConfigManager()
        {
            Name = "Config";
            ID = "System";
            // When config directory encryption is on, the key is set before MakePersistent is
            // called.
            if (OzFeatureEncryption.EncryptConfigDirectory) SetSecurityKey(ZaltaVel.PasswordFromHardwareID);
            MakePersistent("Config", "SMSWall", "smswallsetting_");
            LogSource = OzAppSMSWall.Instance.LogSource;
        }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            // Sets the log source before the base initialisation runs, so anything that
            // initialisation logs goes to the app's source.
            M.LogSource = OzAppSMSWall.Instance.LogSource;
            base.InitLoadedOrCreated(createAction);
        }
    }
}
