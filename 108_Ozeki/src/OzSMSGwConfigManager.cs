using System;
using System.Collections.Generic;
using Ozeki.Gui;


namespace Ozeki
{
	/// <summary>
	/// Manager that holds the SMSGateway configuration.
	/// </summary>
	/// <remarks>It uses the singleton pattern; access it through the OzSMSGwConfigManager.Instance property.</remarks>
	[OzA_NiceTypeName("SMS gateway settings", Plural = "Settings")]
	//The icon for the client.
	[OzA_Icon("OzSystemConfig_icon.svg")]
	//Description to the client.
	[OzA_Description("Configure your SMS Gateway")]
	public class OzSMSGwConfigManager : OzItemManager<OzConf>
	{
		private static readonly Object _sync = new Object();
		
		private static OzSMSGwConfigManager _instance;
		
		public static OzSMSGwConfigManager Instance
		{
			get
			{
				if (_instance == null)
				{
					// Double-checked locking: only one thread creates the instance, and once it
					// exists no lock is taken.
					lock (_sync)
					{
						if (_instance == null)
						{
							_instance = new OzSMSGwConfigManager();
						}
					}
				}
				return _instance;
			}
		}
		/// <summary>
		/// Identifies the manager for Sysconfig GUI agent.
		/// </summary>
		public OzSMSGwConfigManager()
		{
			Name = "Config";
			ID = "System";

			// An encrypted config directory can only be read on the same hardware, because the key
			// comes from the hardware ID.
			if (OzFeatureEncryption.EncryptConfigDirectory)
			{
				//if config encryption is used, the key is derived from the hardware ID.
				SetSecurityKey(ZaltaVel.PasswordFromHardwareID);
			}

			//Specifies the path of the configuration directory.
			MakePersistent("Config", "SMSGateway", "setting_");
		}

		//Creates default configuration items.
		public override List<OzConf> CreateDefaultEntries()
		{
			// The defaults are one start-up settings entry with FirstLaunch set to true.
			return new List<OzConf>
			{
				new OzConf_SMSGwSettings()

			};
		}

		#region Methods
		#region Get Configuration By Type
		public T SelectByType<T>() where T : OzConf, new()
		{
			// Looks the entry up by the type's display name, so that name has to match the entry's
			// stored name.
			var nicename = OzEntityDescription<T>.Get.NiceTypeName;
			return Select<T>(nicename);
		}
		#endregion
		#endregion
	}
}
