/*
 * Gives one lazily created AI settings manager. It is made persistent under Config/AI before it is
 * published and is seeded with a single hardware settings entry. Instance is declared new, so it
 * hides the base Instance, and callers must go through this type to get the AI manager.
 */
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// The settings of the AI system (Config/AI).
    /// </summary>
    [OzA_NiceTypeName("AI settings", Plural = "Settings")]
    [OzA_Icon("OzSystemConfig_icon.svg")]
    [OzA_Description("Configure the AI system")]
    public class OzConfigManagerAI : OzConfigManager
    {
        private static readonly object _syncAI = new object();
        private static OzConfigManagerAI _instanceAI;

        public static new OzConfigManagerAI Instance
        {
            get
            {
                if (_instanceAI != null)
                    return _instanceAI;
                lock (_syncAI)
                {
                    if (_instanceAI == null)
                    {
                        var instance = new OzConfigManagerAI();
                        // Persistence is set up before the field is assigned, so no caller is
                        // handed a manager that is not yet bound to its storage.
                        instance.InitMakePersistent();
                        _instanceAI = instance;
                    }
                }
                return _instanceAI;
            }
        }

        /// <summary>
        /// Protected so instances come only through Instance or a subclass; ID is set before
        /// persistence runs.
        /// </summary>
        protected OzConfigManagerAI()
        {
            ID = "AI";
        }

        /// <summary>
        /// The product argument is ignored; storage is always Config/AI with the base Prefix.
        /// </summary>
        protected override void InitMakePersistent(string product = "")
        {
            MakePersistent("Config", "AI", Prefix);
        }

        public override List<OzConf> CreateDefaultEntries()
        {
            // The default entry's ID is the NiceTypeName that OzEntityDescription reports for
            // OzConf_AIHWSettings.
            return new List<OzConf>() { new OzConf_AIHWSettings() { ID = OzEntityDescription<OzConf_AIHWSettings>.Get.NiceTypeName } };
        }
    }
}
