/*
 * Defines the chat gateway's startup settings entry and the singleton manager that stores it. The
 * manager makes its entries persistent, and as its defaults it supplies a single settings object
 * whose FirstLaunch flag starts true. Callers fetch a setting by type, and the type is mapped to
 * its display type name before selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Ozeki
{

    [Serializable]
    [DataContract(Namespace = "Ozeki", Name = "OzConf_ChatGwSettings")]
    [OzA_FormHeader(DescriptionLabel = "The configuration of the Chat Gateway startup.")]
    public class OzConf_ChatGwSettings : OzConf
    {

        [DataMember]
        [OzA_Form("FirstLaunch", TabPage = "General",
            GroupBox = "First launch",
            Label = "Home page",
            Description = "Perform initialization, usually done on the first launch.",
            Order = -1)]
        public bool FirstLaunch { get; set; }

        public OzConf_ChatGwSettings()
        {
            // New settings start with FirstLaunch true, so a freshly created default entry
            // requests first-launch initialization.
            FirstLaunch = true;          
        }

        public static string ConfigurationName = "Home settings";
    }

    [OzA_NiceTypeName("Chat gateway settings", Plural = "Settings")]
    [OzA_Icon("OzSystemConfig_icon.svg")]
    [OzA_Description("Configure your Chat Gateway")]
    public class OzChatGwConfigManager : OzItemManager<OzConf>
    {
        private static readonly object _sync = new object();

        private static OzChatGwConfigManager _instance;
        public static OzChatGwConfigManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzChatGwConfigManager();
                        }
                    }
                }
                return _instance;
            }
        }


        public OzChatGwConfigManager()
		{
			Name = "Config";
			ID = "System";
			MakePersistent("Config", "ChatGateway", "setting_");
		}

		public override List<OzConf> CreateDefaultEntries()
		{
			// The default list holds exactly one entry, the startup settings.
			return new List<OzConf>() { new OzConf_ChatGwSettings() };
		}

		public T SelectByType<T>() where T : OzConf
		{
			// The lookup key is the display name from the type's entity description, not the type
			// itself.
			string OzConfigTypeName = OzEntityDescription<T>.Get.NiceTypeName;
			return Select<T>(OzConfigTypeName);
		}
    }
}
