/*
 * Manages the persistent OzConf settings entries for the gateway and exposes a shared instance.
 * Storage may be keyed by a hardware-derived password, defaults to a single OzConf_SMSGwSettings,
 * and entries can be fetched by type.
 */
using System.Collections.Generic;

namespace Ozeki
{
    [OzA_NiceTypeName("Modbus gateway settings", Plural = "Settings")]
    [OzA_Icon("OzSystemConfig_icon.svg")]
    [OzA_Description("Configure your Modbus Gateway")]
    public class OzModbusGwConfigManager : OzItemManager<OzConf>
    {
        static readonly object _sync = new object();
        private static OzModbusGwConfigManager _instance;

        public static OzModbusGwConfigManager Instance
        {
            get
            {
                // This uses the same double-checked locking as the labeling singleton, but the
                // public constructor still allows other instances to be created.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzModbusGwConfigManager();
                        }
                    }
                }

                return _instance;
            }
        }

        public OzModbusGwConfigManager()
        {
            Name = "Config";
            ID = "System";

            // The key is set before MakePersistent is called.
            if (OzFeatureEncryption.EncryptConfigDirectory)
            {
                SetSecurityKey(ZaltaVel.PasswordFromHardwareID);
            }

            MakePersistent("Config", "ModbusGateway", "setting_");
        }

        public override List<OzConf> CreateDefaultEntries()
        {
            return new List<OzConf>
            {
                new OzConf_SMSGwSettings(),
            };
        }

        public T SelectByType<T>() where T : OzConf, new()
        {
            // Looks the entry up by the name that OzEntityDescription reports for T, not by the
            // type itself.
            string name = OzEntityDescription<T>.Get.NiceTypeName;
            return Select<T>(name);
        }
    }
}
