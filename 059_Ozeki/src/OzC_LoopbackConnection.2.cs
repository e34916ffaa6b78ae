/*
 * Turns outgoing messages back into incoming traffic. In first accepts the submit under a random
 * submit reference, then forks the message with a new ID, optionally swaps the sender and
 * recipient, tags the copy with that reference and passes it to Msg.Out as coming from this
 * connection. When delivery report testing is on, the submit accepted and rejected handlers read
 * the reference back from the tag. They then return a Delivered or NotDelivered report through the
 * inherited ReportDelivered, so the report carries the same reference that was handed out for the
 * original.
 */
using System;
using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
	[DataContract(Namespace = "Ozeki", Name ="OzC_LoopbackConnection")]
	[Serializable]
	[OzA_NiceTypeName("Loopback", ShortName = "Loopback")]
	[OzA_Description(
		"A loopback connection can be used to turn back messages. This connection will simply take outgoing messages, it will swap the sender and recipient addresses and it will return them as if they were incoming messages.",
		DescriptionTitle ="Connections for testing",
		Order = 100000
	)]
	[OzA_TypeDescription(BaseType = true)]
	[OzA_Icon("OzIcon_postal_service/018-letter-5.svg")]
	[OzA_FormHeader(
		DescriptionLabel = "The loopback connection takes outgoing messages and returns them as incoming.",
		DisplayStyle = OzFormStyle.FullForm,
		ButtonType = OzButtonSet.OkCancel
	)]
	public class OzC_LoopbackConnection : OzC_TesterConnection, IOzSMSNetConnection, IOzMonitored
	{
		/// <summary>
		/// Tag key that carries the submit reference from loopbackMessage on the copy to the report
		/// handlers below.
		/// </summary>
		const string TagName_SubmitRef = "SubmitRef";

		protected override void CreateDefaultConfig()
		{
			base.CreateDefaultConfig();
			// Enables messaging event logging, so the inherited ReportDelivered logs each report
			// it returns.
			this.Config.CanLogMessagingEvents = true;
		}

		public override void ProcessSubmitAccepted(OzMessageDeliveryTask task)
		{
			// Without delivery report testing no report is produced here; the submit outcome is
			// only recorded by the caller.
			if (!IsDeliveryReportTesting) return;
			// Uses the reference stored on the message by loopbackMessage, so the report and the
			// earlier submit report share one reference.
			string submitRef		= task.Message.Tags.GetTag(TagName_SubmitRef);
			OzDeliveryReport dr		= this.CreateDeliveryReport(task, submitRef, OzDeliveryReport.DeliveryStatusType.Delivered);
			this.ReportDelivered(dr);
		}

		public override void ProcessSubmitRejected(OzMessageDeliveryTask task)
		{
			if (!IsDeliveryReportTesting) return;
			string submitRef		= task.Message.Tags.GetTag(TagName_SubmitRef);
			OzDeliveryReport dr		= this.CreateDeliveryReport(task, submitRef, OzDeliveryReport.DeliveryStatusType.NotDelivered);
			this.ReportDelivered(dr);
		}

		public override OzProcResult In(OzMessageDeliveryTask task)
		{
			string submitRef;
			// The submit report must come first because it creates the reference that
			// loopbackMessage then stores on the copy.
			returnSubmitReport(task, out submitRef);
			loopbackMessage(task, submitRef);
			return OzProcResult.Processed;
		}

		private void returnSubmitReport(OzMessageDeliveryTask task, out string submitRef)
		{
			submitRef = CyneTraStrings.RandomString();
			OzSubmitReport sr = new OzSubmitReport(this.ID, OzSubmitReport.SubmitStatusType.Submitted, submitRef);
			Msg.ReportSubmitAccepted(task, sr);
		}

		private void loopbackMessage(OzMessageDeliveryTask task, string submitRef)
		{
			// The fork gets a fresh ID, so the returned copy does not share its ID with the
			// message that was just accepted.
			OzMessage mout = task.Message.Fork();
			mout.CreateNewID();

			if (IsAddressSwap)
			{
				// A plain three-step swap; for example From "A", To "B" becomes From "B", To "A".
				string orig = mout.FromAddress;
				mout.FromAddress = mout.ToAddress;
				mout.ToAddress = orig;
			}

			mout.FromConnection	= this.ID;
			// No destination connection and the NotYetSubmitted status make Msg.Out treat the copy
			// as a new outgoing message from this connection.
			mout.ToConnection	= null;
			mout.Tags.AddTag(TagName_SubmitRef, submitRef);
			mout.DeliveryStatus = OzMessageDeliveryStatus.NotYetSubmitted;
			Msg.Out(mout);
		}

		[OzA_Form("AddressSwap",TabPage = "Advanced", GroupBox ="Address swap", GroupBoxHidden = true, Description ="Enable the following checkbox to swap the sender and recipient addresses", Label ="", LabelPosition = OzA.LabelPosition.After, After ="Swap sender and recipient")]
		[DataMember]
		public bool IsAddressSwap {get; set;}

        /// <summary>
        /// Keeps every power from the base classes and adds uninstall.
        /// </summary>
        protected override void CreatePowers() 
		{
            base.CreatePowers(); 
            base.CreatePower(typeof(OzPowerUninstall));
        }
	} //end of class
} //end of namespace
