using System;
using System.Runtime.Serialization;

namespace Ozeki.PBX
{
	/// <summary>
	/// Configuration of PBX extension settings.
	/// </summary>
	[DataContract(Name = "OzConf_Pbx_Extensions", Namespace = "Ozeki.PBX")]
	[Serializable]
	[OzA_NiceTypeName("Extension settings")]
	[OzA_Icon("img_config_system.png")]
	[OzA_FormHeader(DescriptionLabel = "Configure the Extension settings of your phone system.")]
	public class OzConf_Pbx_Extensions : OzConf
	{
		/// <summary>
		/// Name of the configuration.
		/// </summary>
		public const string ConfigName = "Extension settings";

		/// <summary>
		/// Group box name for EnableLearningMode.
		/// </summary>
		private const string GroupboxExtensionHandling = "Extension handling";

		/// <summary>
		/// Group box name for AllowCustomLength and ExtensionNameLength.
		/// </summary>
		private const string GroupboxExtensionNumberPlan = "Extension number plan";

		/// <summary>
		/// Tab page name for all properties.
		/// </summary>
		private const string TabPageAdvanced = "Advanced";

		// Extension handling
		/// <summary>
		/// Function of the EnableLearningMode property.
		/// </summary>
		[DataMember]
		[OzA_Form("EnableLearningMode",
			TabPage = TabPageAdvanced, // Advanced
			GroupBox = GroupboxExtensionHandling,
			GroupBoxHidden = true,
			LabelPosition = OzA.LabelPosition.Before,
			Label = "",
			After = "<b>Enable learning mode</b>",
			Description = "With enabled learning mode Ozeki PBX allows VoIP devices to automatically register their user account to the system. The first time they connect, a SIP account will be created automatically for them. This option results in automated SIP account creation.",
			Order = 200)]
		public bool EnableLearningMode { get; set; }

		// Extension number plan
		/// <summary>
		/// Function of the ExtensionNameLength property.
		/// </summary>
		[DataMember]
		[OzA_Form("ExtensionNameLength",
			TabPage = TabPageAdvanced, // Advanced
			GroupBox = GroupboxExtensionNumberPlan,
			GroupBoxHidden = true,
			LabelPosition = OzA.LabelPosition.Before,
			Label = "Extension name length",
			Description = "Please specify the length of the telephone numbers of your extensions. In other words, determine how many digits should an extension number be in length. This setting determines the number of extensions you can use in your system.",
			CSSStyle = "width: 100%;",
			Order = 210)]
		public OzExtensionNumberFormat ExtensionNameLength { get; set; }

		/// <summary>
		/// Function of the AllowCustomLength property.
		/// </summary>
		[DataMember]
		[OzA_Form("AllowCustomLength",
			TabPage = TabPageAdvanced, // Advanced
			GroupBox = GroupboxExtensionNumberPlan,
			GroupBoxHidden = true,
			LabelPosition = OzA.LabelPosition.Before,
			Label = "",
			After = "<b>Allow custom length</b>",
			Order = 220)]
		public bool AllowCustomLength { get; set; }
	}
}
