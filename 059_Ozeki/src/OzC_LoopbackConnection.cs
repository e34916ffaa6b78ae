/*
 * A test connection built on the tester connection that sends each outgoing message straight back
 * into the system as an incoming one. In first reports the submit as accepted under a new random
 * reference. It then builds a new message with Fork and CreateNewID, swaps its addresses if
 * IsAddressSwap is set, and hands it to Msg.Out. The reference travels on the new message as a
 * tag. When a submit accepted or rejected report later reaches this connection and delivery report
 * testing is on, that tag supplies the reference for the delivery report that is raised.
 */
using System;
using Ozeki.Core;

namespace Ozeki
{

	/// <summary>
	/// A loop back connection can turn back messages.
	/// </summary>
	[Serializable]
	[OzA_NiceTypeName("Loopback", ShortName = "Loopback")]
	[OzA_TypeDescription(BaseType = true)]
	[OzA_Icon("OzIcon_postal_service/018-letter-5.svg")]
	[OzA_Description(
		"A loopback connection can be used to turn back messages. " +
		"This connection will simply take outgoing messages, it will swap the sender and recipient addresses and it " +
		"will return them as if they were incoming messages.",
		DescriptionTitle = "Connections for testing",
		Order = 100000)]
	[System.Runtime.Serialization.DataContract(Name = "OzC_LoopbackConnection", Namespace = "Ozeki")]
	[OzA_FormHeader(
		DescriptionLabel = "The loopback connection takes outgoing messages and returns them as incoming.",
		DisplayStyle = OzFormStyle.FullForm,
		ButtonType = OzButtonSet.OkCancel
	)]
	public class OzC_LoopbackConnection : OzC_TesterConnection, IOzSMSNetConnection, IOzMonitored
	{
		/// <summary>
		/// Tag name shared by loopbackMessage, which writes the reference, and
		/// ProcessSubmitAccepted/ProcessSubmitRejected, which read it back.
		/// </summary>
		const string TagName_SubmitRef = "SubmitRef";

		/// <summary>
		/// When false, the looped message keeps the original FromAddress and ToAddress unchanged.
		/// </summary>
		[OzA_Form(
			"AddressSwap",
			TabPage = "Advanced",
			GroupBox = "Address swap",
			GroupBoxHidden = true,
			Description = "Enable the following checkbox to swap the sender and recipient addresses",
			Label = "",
			LabelPosition = OzA.LabelPosition.After,
			After = "Swap sender and recipient")]
		[System.Runtime.Serialization.DataMember]
		public bool IsAddressSwap { get; set; }

		/// <summary>
		/// The base defaults are applied first, then messaging event logging is switched on so
		/// ReportDelivered logs each report it returns.
		/// </summary>
		protected override void CreateDefaultConfig()
		{
			base.CreateDefaultConfig();
			Config.CanLogMessagingEvents = true;
		}

		/// <summary>
		/// Replaces the base In completely, so no submit failure simulation, speed limit or delayed
		/// report registry applies here. The submit report comes first because it produces the
		/// reference that loopbackMessage tags onto the new message.
		/// </summary>
		public override OzProcResult In(OzMessageDeliveryTask task)
		{
			string SubmitRef;

			returnSubmitReport(task, out SubmitRef);
			loopbackMessage(task, SubmitRef);

			return OzProcResult.Processed;
		}


		private void returnSubmitReport(OzMessageDeliveryTask task, out string submitRef)
		{
			// A fresh random reference is made for every message; it becomes the SubmitReference
			// of any delivery report raised for the looped message.
			submitRef = CyneTraStrings.RandomString();
			OzSubmitReport SR = new(ID, OzSubmitReport.SubmitStatusType.Submitted, submitRef);
			this.Msg.ReportSubmitAccepted(task, SR);
		}

		private void loopbackMessage(OzMessageDeliveryTask task, string submitRef)
		{
			OzMessage OutgoingMessage = task.Message.Fork();
			OutgoingMessage.CreateNewID();
			if (IsAddressSwap) {
				string TempAddress = OutgoingMessage.FromAddress;
				OutgoingMessage.FromAddress = OutgoingMessage.ToAddress;
				OutgoingMessage.ToAddress = TempAddress;
			}
			OutgoingMessage.FromConnection = ID;
			OutgoingMessage.ToConnection = null;
			OutgoingMessage.Tags.AddTag(TagName_SubmitRef, submitRef);
			// Resets the status on the new message.
			OutgoingMessage.DeliveryStatus = OzMessageDeliveryStatus.NotYetSubmitted;
			
			Msg.Out(OutgoingMessage);
		}

		/// <summary>
		/// Create detaul power object.
		/// </summary>
		protected override void CreatePowers()
		{
			base.CreatePowers();
			CreatePower(typeof(OzPowerUninstall));
		}

		/// <summary>
		/// This method will be called when a submit accepted report is sent by the SMSC.
		/// </summary>
		/// <param name="task">The message with submit reports.</param>
		public override void ProcessSubmitAccepted(OzMessageDeliveryTask task)
		{
			// Both handlers do nothing unless IsDeliveryReportTesting is set. If the message has
			// no SubmitRef tag, the report carries whatever GetTag returns. An accepted submit
			// leads to a Delivered report and a rejected one to NotDelivered.
			if (!IsDeliveryReportTesting)
				return;
			string SubmitRef = task.Message.Tags.GetTag(TagName_SubmitRef);
			OzDeliveryReport DR = CreateDeliveryReport(task, SubmitRef, OzDeliveryReport.DeliveryStatusType.Delivered);
			ReportDelivered(DR);
		}

		/// <summary>
		/// This method will be called when a submit rejected report is sent by the SMSC.
		/// </summary>
		/// <param name="task">The message with submit reports.</param>
		public override void ProcessSubmitRejected(OzMessageDeliveryTask task)
		{
			if (!IsDeliveryReportTesting)
				return;
			string SubmitRef = task.Message.Tags.GetTag(TagName_SubmitRef);
			OzDeliveryReport DR = CreateDeliveryReport(task, SubmitRef, OzDeliveryReport.DeliveryStatusType.NotDelivered);
			ReportDelivered(DR);
		}
	}

}
