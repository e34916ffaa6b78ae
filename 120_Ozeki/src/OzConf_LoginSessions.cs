/*
 * Stores the login policy configuration: whether users may save passwords, and an optional
 * inactivity timeout in minutes. OzFeatureAuthentication selects this config by ConfigID. Its
 * session timeout check reads SessionTimeout and SessionTimeoutMinutes every minute.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
	[System.Serializable]
	[DataContract(Name = nameof(OzConf_LoginSessions), Namespace = "Ozeki")]
	[OzA_NiceTypeName("Login policy")]
	[OzA_FormHeader(DescriptionLabel = "The configuration of the user login policy of your system.")]
	[OzA_Icon("OzServiceConfig_icon.svg")]
	public class OzConf_LoginSessions : OzConf
	{
		/// <summary>
		/// Same text as ConfigurationName. The feature looks the config up by this constant, so the
		/// two must stay in step with the name the getter returns.
		/// </summary>
		public const string ConfigID = "Login policy";

		public static string ConfigurationName = "Login policy";

		public override string Name
		{
			// IMPORTANT:
			// It is forbidden to change the name of the config as all the user settings are
			// stored in there. Changing the name will effectively loose all the user passwords.
			get { return ConfigurationName; }
			// The getter ignores whatever is stored here and always returns ConfigurationName.
			set { base.Name = value; }
		}

		[DataMember]
		[OzA_Form(nameof(SavePasswords), Label = "", TabPage = "General", GroupBox = "Save paswords",
			LabelPosition = OzA.LabelPosition.Before,
			After = "Allow users to save passwords",
			Type = typeof(OzGPC_CheckBox),
			Description = "Enable HLR lookups before for SMS",
			Popup = "By default user passwords are saved on the client computer. " +
					"By disabling this option, the users will have to provide a password every time they login.",
			Order = -1)]
		public bool SavePasswords { get; set; }

		/// <summary>
		/// Only acts when SessionTimeout is true, and values below 3 are ignored by the feature's
		/// check, which leaves the timeout off.
		/// </summary>
		[DataMember]
		[OzA_Form(nameof(SessionTimeoutMinutes), Label = "Session timeout", TabPage = "General", GroupBox = "Session timeout",
			Type = typeof(OzGPC_NumberPickerInt),
			After = "minutes",
			Description = "Set the session timeout. If a user is inactive for set of time, the system will log him out automatically.",
			Popup = "Session timeouts will only take effect if the session timeout managemetn is checked")]
		public int SessionTimeoutMinutes { get; set; }

		[DataMember]
		[OzA_Form(nameof(SessionTimeout), Label = "", TabPage = "General", GroupBox = "Session timeout",
			LabelPosition = OzA.LabelPosition.Before,
			After = "Enable session timeouts",
			Type = typeof(OzGPC_CheckBox))]
		public bool SessionTimeout { get; set; }


		/// <summary>
		/// Defaults are applied only to a newly created config, so values loaded from an existing
		/// config are left unchanged.
		/// </summary>
		protected override void InitLoadedOrCreated(OzCreateAction createAction)
		{
			if (createAction == OzCreateAction.Created)
			{
				SavePasswords = true;
				SessionTimeout = false;
				SessionTimeoutMinutes = 60;
			}
		}
	}
}
