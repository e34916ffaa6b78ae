/*
 * Holds the stored diagnostics settings, which say whether resource usage is logged and how often.
 * The data contract attributes let the settings be serialized, and the OzA attributes describe how
 * they appear on the settings form under the "General" tab. The constructor sets the defaults:
 * logging on, every five minutes.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Runtime.Serialization;


namespace Ozeki
{
	[Serializable]
	[DataContract(Namespace = "Ozeki", Name = "OzConf_Diagnostics")]
	[OzA_Icon("OzServiceConfig_icon.svg")]
	[OzA_NiceTypeName("Diagnostics config")]
	[OzA_FormHeader(DescriptionLabel = "Configure settings related to diagnostics.")]
	internal class OzConf_Diagnostics : OzConf
	{
		#region Public Fields
		/// <summary>
		/// Passed to the base class, and used by OzFeatureDiagnostics as the key when it looks up
		/// this configuration.
		/// </summary>
		public const string ConfigurationName = "Diagnostics config";
		#endregion

		#region Methods
		protected override string GetCaption() => "Diagnostics";
		#endregion

		#region Constructors
		public OzConf_Diagnostics() : base(ConfigurationName)
		{
			ResourceUsageLoggingPeriod = TimeSpan.FromMinutes(5);
			ResourceUsageLoggingEnabled = true;
		}
		#endregion

		#region Properties
		#endregion

		#region Data Contract
		/// <summary>
		/// Nothing here checks the value. The scheduler raises anything below one minute to one
		/// minute, and reads the period only when the feature starts.
		/// </summary>
		[DataMember]
		[OzA_Form(nameof(ResourceUsageLoggingPeriod), Label = "Logging period", Type = typeof(OzGPC_TimeSpanPicker), TabPage = "General", GroupBox = "Resource usage logging", Description = "Please specify how often the system logs resource usage. <b>Reboot the system for the change to take effect.</b>", Popup = "The minimum value is 1 minute.")]
		public TimeSpan ResourceUsageLoggingPeriod { get; set; }

		[DataMember]
		[OzA_Form(nameof(ResourceUsageLoggingEnabled), Label = "", LabelPosition = OzA.LabelPosition.After, After = "Enable resource usage logging", TabPage = "General", GroupBox = "Resource usage logging")]
		public bool ResourceUsageLoggingEnabled { get; set; }

		#endregion
	}
}
