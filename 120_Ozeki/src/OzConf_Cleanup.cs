/*
 * Holds the settings of the form-editable, serializable cleanup configuration. OzCleanupManager
 * reads ValidityTime from it to decide when an expiring item is old enough to remove.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[System.Serializable]
	[DataContract(Name = "OzConf_Cleanup", Namespace = "Ozeki")]
	[OzA_Form("OzCleaningConfig")]
	public class OzConf_Cleanup
	{
		/// <summary>
		/// Defaults to a 7-day validity, with auto-clean on and the delivery-report policy.
		/// </summary>
		public OzConf_Cleanup() : this(TimeSpan.FromDays(7)) { }

		public OzConf_Cleanup(TimeSpan validUntil)
		{
			EnableAutoClean = true;
			ValidityTime = validUntil;
			CleanupPolicy = OzCleanupModeType.CleanupOnDeliveryReport;
		}

		[DataMember]
		[OzA_Form("EnableAutoClean", After = "Enable scheduled cleanup", Label = "", LabelPosition = OzA.LabelPosition.Before, TabPage = "Advanced",
			Description = "Scheduled cleanup can keep your system healthy and enables operation over a sustained period of time", Order = 1000)]
		public virtual bool EnableAutoClean { get; set; }

		[DataMember]
		[OzA_Form("CleanupPolicy", Label = "Cleanup policy", TabPage = "Advanced", Description = "Immediate message removal is required for very high performance systems.",
			Popup = "For best performance, the 'Cleanup on submit report' is the best choice", Type = typeof(OzGPC_ComboBox_Enum<OzCleanupModeType>), Order = 990)]
		public virtual OzCleanupModeType CleanupPolicy { get; set; }

		/// <summary>
		/// An item counts as expired once its creation date plus this span is no longer later than
		/// the current time.
		/// </summary>
		[DataMember]
		[OzA_Form("ValidityTime", Label = "Remove messages after", TabPage = "Advanced", Popup = "The cleanup system checks the folders every 15 minutes to find expired items.",
			Type = typeof(OzGPC_TimeSpanPicker), Order = 1001)]
		public virtual TimeSpan ValidityTime { get; set; }
	}
}
