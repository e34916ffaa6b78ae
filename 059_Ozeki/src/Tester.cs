/*
 * Two tester classes. OzC_Tester sets a batch size and window size of 20, adds the messaging
 * monitor powers, and connects or disconnects immediately without a real link.
 * OzC_TesterConnection builds on it and consumes each message. It can reject a configurable
 * percentage of submits. With delivery report testing on, it accepts each message under a random
 * submit reference, registers it with the delivery report router and keeps a prepared report in a
 * concurrent dictionary. A background job scheduled at a 10-second interval then returns a random
 * subset of the stored reports on each run, and the rest wait for a later run.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki", Name ="OzC_Tester")]
	[Serializable]
	[OzA_NiceTypeName("Tester")]
	[OzA_Description("A tester can be used to test the capacity of the system.")]
	[OzA_TypeDescription(BaseType = true)]
	[OzA_Icon("User_TypeIcon.svg")]
	[OzA_FormHeader(
		DescriptionLabel = "Please specify the test details.",
		DisplayStyle = OzFormStyle.FullForm,
		ButtonType = OzButtonSet.OkCancel
	)]
	public class OzC_Tester : OzC
	{
		protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
		{
			// Sets the batch size without calling the base implementation.
			this.BatchSize = 20;
		}

		protected override void CreatePowers()
		{
			base.CreatePowers();
			this.CreatePower(typeof(OzPowerMessaging_MPM));
			this.CreatePower(typeof(OzPowerMessaging_Odometer));
			this.CreatePower(typeof(OzPowerMessaging_SourcesDestinations));
			this.CreatePower(typeof(OzPowerEventLog));

			// Msg can be null at this point, so the window size is set only when it exists.
			if (Msg != null) Msg.WindowSize = 20;
		}

		protected override void PerformConnect()
		{
			// No real link is opened; connected is reported at once.
			CallOnConnected();
		}

		protected override void PerformDisconnect()
		{
			CallOnDisconnected();
		}

		protected override bool IsLogToFile()
		{
			return false;
		}

		public override OzPersistanceType IsPersistent()
		{
			return base.IsPersistent();
		}

		protected override void CreateDefaultConfig()
		{
			base.CreateDefaultConfig();
			this.Config.Cleanup.CleanupPolicy = OzCleanupModeType.CleanupOnSubmitReport;
		}

		public override OzProcResult In(OzMessageDeliveryTask task)
		{
			return OzProcResult.Processed;
		}

		public override string CreateName(Type t)
		{
			return OzManagedItem_NameMaker.CreateNameByType(t, this);
		}
	} //end of class

    [OzA_NiceTypeName("Tester connection", ShortName = "TestCon")]
    [OzA_Description(
        "A tester connection can be used to test the capacity of the system. This connection will simply eat the messages it receives. It can also return delivery reports as if the messages were sent or rejected.",
        DescriptionTitle = "Connections for testing",
        Order = 100000)]
    [Serializable]
    [DataContract(Namespace = "Ozeki", Name = "OzC_TesterConnection")]
    [OzA_FormHeader(
        DescriptionLabel = "The tester connection will eat incoming messages. It also can return delivery reports.",
        DisplayStyle = OzFormStyle.FullForm,
        ButtonType = OzButtonSet.OkCancel)]
    [OzA_Icon("OzIcon_postal_service/008-letters.svg")]
    [OzA_TypeDescription(BaseType = true)]
    public class OzC_TesterConnection : OzC_Tester, IOzSMSNetConnection, IOzMonitored
    {
        #region Delivery reports
        /// <summary>
        /// Pending reports keyed by submit reference, from registration until returnDeliveryReports
        /// removes and returns them.
        /// </summary>
        private ConcurrentDictionary<string, OzDeliveryReport> DeliveryReports;
        private Random rnd;

        private void createDeliveryReportRegistry()
        {
            DeliveryReports = new ConcurrentDictionary<string, OzDeliveryReport>();
            rnd = new Random();
        }

        private void registerForDeliveryReport(OzMessageDeliveryTask task)
        {
            string submitRef = CyneTraStrings.RandomString();
            OzSubmitReport srep = new OzSubmitReport(ID, OzSubmitReport.SubmitStatusType.Submitted, submitRef);

            if (IsDeliveryReportTesting)
            {
                // This call also advances the SubmitProgress tag on the message.
                string prefRef = getPreferredReference(task);

                OzRouterDeliveryReport.Instance.CreateEntry(this, task, submitRef, prefRef);
                OzDeliveryReport.DeliveryStatusType delStatus;
                // Next(4) returns 0 to 3, so about one report in four is NotDelivered.
                if (rnd.Next(4) == 1)
                    delStatus = OzDeliveryReport.DeliveryStatusType.NotDelivered;
                else
                    delStatus = OzDeliveryReport.DeliveryStatusType.Delivered;

                OzDeliveryReport dr = this.CreateDeliveryReport(task, submitRef, delStatus);

                // A repeated submit reference replaces the stored report instead of failing.
                DeliveryReports.AddOrUpdate(submitRef, dr, (sr, dt) => dr);
            }
            // The submit is reported as accepted after the delivery report has been queued.
            Msg.ReportSubmitAccepted(task, srep);
        }

        private string getPreferredReference(OzMessageDeliveryTask task)
        {
            // Example: with no tag, progress goes from 0 to 1. PduSubmitReference_1 is looked up
            // and SubmitProgress is stored as "1". The next call uses PduSubmitReference_2.
            // int.Parse throws if the tag is not numeric.
            string ss = task.Message.Tags.GetTag("SubmitProgress");
            if (string.IsNullOrEmpty(ss)) ss = "0";
            int submitProgress = int.Parse(ss);
            submitProgress++;
            string tagName = "PduSubmitReference_" + submitProgress;
            string prefRef = task.Message.Tags.GetTag(tagName);
            task.Message.Tags.AddTag("SubmitProgress", submitProgress.ToString());

            //If we have no prefered refs on the message,
            //we prefer the ID of the message
            if (String.IsNullOrEmpty(prefRef)) prefRef = task.Message.ID;
            return prefRef;
        }
        #endregion

        #region Connection coding
        private OzHeartBeatEntry hbeDeliveryReportReturn;

        protected override void PerformConnect()
        {
            // The timer only starts if report testing is on at connect time; turning it on later
            // has no effect until the next connect.
            if (IsDeliveryReportTesting) createDeliveryRepotTimer();
            base.CallOnConnected();
        }

        protected override void PerformDisconnect()
        {
            deleteDeliveryReportTimer();
            base.CallOnDisconnected();
        }

        private void createDeliveryRepotTimer()
        {
            // Schedules returnDeliveryReports every 10 seconds; the handle is kept so
            // deleteDeliveryReportTimer can unschedule it.
            hbeDeliveryReportReturn = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule(nameof(OzC_TesterConnection) + "/" + nameof(createDeliveryRepotTimer), returnDeliveryReports, TimeSpan.FromSeconds(10), true);
        }

        private void deleteDeliveryReportTimer()
        {
            // Returns early when nothing is scheduled, for example when report testing was off at
            // connect.
            if (this.hbeDeliveryReportReturn == null) return;
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(hbeDeliveryReportReturn);
            hbeDeliveryReportReturn = null;
        }

        private void returnDeliveryReports()
        {
            // Iterates over a copy while In may add entries on other threads. TryRemove makes sure
            // each report is returned only once.
            var reportsSnapshot = DeliveryReports.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            foreach (var dr in reportsSnapshot)
            {
                // Each stored report has a 2 in 3 chance per run; reports that are held back are
                // tried again on the next run.
                bool deliver = (rnd.Next(3) != 1);
                if (deliver)
                {
                    OzDeliveryReport val;
                    if (DeliveryReports.TryRemove(dr.Key, out val)) this.ReportDelivered(val);
                }
            }
        }

        protected void ReportDelivered(OzDeliveryReport dr)
        {
            // Sets the delivery date to the moment of return, not the moment of creation.
            dr.DeliveryDate = OzDateTime.Now;
            if (this.Config.CanLogMessagingEvents)
                OzLogger.Log(this.LogSource, LogLevel.Information, "Returning delivery report. " + dr.ToString());
            OzRouterDeliveryReport.Instance.ProcessDeliveryReport(this, dr);
        }

        /// <summary>
        /// Builds a report for the task's addresses, with both dates set to now and a status text
        /// naming the status.
        /// </summary>
        protected OzDeliveryReport CreateDeliveryReport(OzMessageDeliveryTask task, string submitRef, OzDeliveryReport.DeliveryStatusType status)
        {
            OzDeliveryReport ret = new OzDeliveryReport();

            ret.ToAddress = task.Message.ToAddress;
            ret.FromAddress = task.Message.FromAddress;
            ret.DeliveredToAddress = task.Message.ToAddress;
            ret.DeliveryStatus = status;
            ret.SubmitDate = OzDateTime.Now;
            ret.DeliveryDate = OzDateTime.Now;
            ret.SubmitReference = submitRef;
            
            ret.StatusMessage = ("Virtual delivery report. Status: " + OzA_NiceTypeName.Get(ret.DeliveryStatus));
            return ret;
        }
        #endregion

        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            createDeliveryReportRegistry();
            // A stored rate of 0 is replaced by 40 on every load or creation, so a rate of 0 does
            // not persist.
            if (this.SubmitFailRate == 0) this.SubmitFailRate = 40;
            base.PerformInitLoadedOrCreated(createAction);
        }

        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            // The rate is a percentage threshold; with 40, any draw below 40 rejects the message.
            if (this.IsSubmitFailureTesting && CyneTraStrings.RandomInt(100) < this.SubmitFailRate)
            {
                OzSubmitReport srep = new OzSubmitReport(task.ID, OzSubmitReport.SubmitStatusType.Rejected, "", "Simulated rejection at tester connection");
                task.Message.AddSubmitReport(srep);
                return OzProcResult.ErroneousOrRejected;
            }

            // Without report testing, the message is consumed and no submit report is sent from
            // here.
            if (!this.IsDeliveryReportTesting) return OzProcResult.Processed;
            registerForDeliveryReport(task);
            return OzProcResult.Processed;
        }

        #region Powers and forms
        protected override void CreatePowers()
        {
            base.CreatePowers();
            
            this.CreatePower(typeof(OzPowerFolderList));
            this.CreatePower(typeof(OzPowerUninstall));
        }

        [OzA_Form("DeliveryReportTesting", TabPage = "Advanced", GroupBox = "Delivery reports", GroupBoxHidden = true, Description = "Enable the following checkbox to simulate delivery reports", Label = "", LabelPosition = OzA.LabelPosition.After, After = "Return delivery reports")]
        [DataMember]
        public bool IsDeliveryReportTesting { get; set; }

        [OzA_Form("SubmitFailureTesting", TabPage = "Advanced", GroupBox = "Submit failures", GroupBoxHidden = true, Description = "Enable the following checkbox to simulate submit failures", Label = "", LabelPosition = OzA.LabelPosition.After, After = "Simulate submit failures")]
        [DataMember]
        public bool IsSubmitFailureTesting { get; set; }

        [OzA_Form("SubmitFailRate", Type = typeof(OzGPC_NumberPickerInt), TabPage = "Advanced", GroupBox = "Submit failures", GroupBoxHidden = true, After = "%", LabelPosition = OzA.LabelPosition.After, Label = "Submit failure rate")]
        [DataMember]
        public int SubmitFailRate { get; set; }
        #endregion

        /// <summary>
        /// Unlike the base tester, this class logs to file.
        /// </summary>
        protected override bool IsLogToFile()
        {
            return true;
        }

        public override OzPersistanceType IsPersistent()
        {
            return base.IsPersistent();
        }
    } //end of class
}
