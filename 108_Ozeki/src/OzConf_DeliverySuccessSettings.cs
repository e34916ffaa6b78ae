/*
 * Configuration object for the delivery success system, with three serialized settings bound to
 * the form. They control whether failed messages are resubmitted, the maximum message age in
 * minutes and the maximum resubmit count. OzDeliverySuccessSystem loads it by ConfigurationName
 * and reacts to its updates by starting or stopping resubmission.
 */
using System;
using System.Runtime.Serialization;
using Ozeki.Common;

namespace Ozeki
{
	[DataContract(Name = "OzConf_DeliverySuccessSettings", Namespace = "Ozeki")]
	[OzA_NiceTypeName("Delivery success")]
	[OzA_FormHeader(DescriptionLabel    = "Setup the delivery success system of the SMS Gateway. This system will try to resend failed messages.")]
	[Serializable]
    public class OzConf_DeliverySuccessSettings : OzConf
	{
		/// <summary>
		/// Key passed to the base constructor, which OzDeliverySuccessSystem also uses to select
		/// this configuration.
		/// </summary>
		public const string ConfigurationName = "Delivery success";

		//------------------------------------------------------------------------------------
		#region Member variables, properties
		//------------------------------------------------------------------------------------
		[OzA_Form("EnableSendRetries", TabPage = "General", GroupBox = "Message resubmission", Label = "", After = "Enable resubmissions", LabelPosition = OzA.LabelPosition.After, Description = "Try to resubmit messages, that could not be sent successfully on the first attempt.", Order = -1)]
		[DataMember]
		public bool EnableSendRetries { get; set; }
		//------------------------------------------------------------------------
		[OzA_Form("MaxRetryAge", TabPage = "General", GroupBox = "Message resubmission", Type = typeof(OzGPC_NumberPickerInt), Label = "Max age", After = "minutes", Popup = "Set to 0 to allow messages of any age", Description = "If a message was created too long ago, don't consider it for resubmission.")]
		[DataMember]
		public int MaxRetryAge { get; set; }
		//------------------------------------------------------------------------
		[OzA_Form("MaxRetryCount", TabPage = "General", GroupBox = "Message resubmission", Type = typeof(OzGPC_NumberPickerInt), Label = "Max try count", Popup = "Set to 0 to consider unlimited tries", Description = "Set the number of resubmit attempts.")]
		[DataMember]
		public int MaxRetryCount { get; set; }
		//------------------------------------------------------------------------
		#region Constructors
		//------------------------------------------------------------------------
		public OzConf_DeliverySuccessSettings() : base(ConfigurationName)
		{
			// Defaults: resubmission is on, messages up to 60 minutes old are considered, and a
			// task is skipped once its DeliverySuccessTries tag reaches 6.
			EnableSendRetries = true;
			// A value of zero makes isTooOld return false for every task. Otherwise, with 60, a
			// task created 61 minutes ago counts as too old.
			MaxRetryAge = 60;
			// Compared with >= against the try tag, so with 6 a task whose tag reads 6 is no
			// longer resubmitted.
			MaxRetryCount = 6;
		}
		//------------------------------------------------------------------------
		#endregion
        //------------------------------------------------------------------------------------
        #endregion
        //------------------------------------------------------------------------------------
    }
}
