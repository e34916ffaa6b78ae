/*
 * A connection for testing that takes in messages and can imitate a real network. It can reject
 * submits at random, slow each submit with a thread sleep, and return delivery reports later from
 * a background heartbeat. It can also switch itself offline and online at random.
 * PerformInitLoadedOrCreated must run first: it creates the report registry and the random
 * generator, and it fills zero settings with defaults. PerformConnect schedules the heartbeats and
 * PerformDisconnect removes them. On the In path, registerForDeliveryReport adds entries to
 * DeliveryReports, and returnDeliveryReports later removes each one and reports it through
 * ReportDelivered.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Ozeki.Core;

namespace Ozeki
{
	/// <summary>
	/// OzC_TesterConnection is a tester and test connection.
	/// </summary>
	[Serializable]
	[OzA_NiceTypeName("Tester connection", ShortName = "TestCon")]
	[OzA_TypeDescription(BaseType = true)] // This new type is a base type, with derived connections
	[OzA_Icon("OzIcon_postal_service/008-letters.svg")]
	[OzA_Description(
		"A tester connection can be used to test the capacity of the system. " +
		"This connection will simply eat the messages it receives. It can also return delivery reports as if the " +
		"messages were sent or rejected.",
		DescriptionTitle = "Connections for testing",
		Order = 100000)]
	[System.Runtime.Serialization.DataContract(Name = "OzC_TesterConnection", Namespace = "Ozeki")]
	[OzA_FormHeader(
		DescriptionLabel = "The tester connection will eat incoming messages. It also can return delivery reports.",
		DisplayStyle = OzFormStyle.FullForm,
		ButtonType = OzButtonSet.OkCancel
	)]
	public class OzC_TesterConnection : OzC_Tester, IOzSMSConnection, IOzSMSNetConnection, IOzMonitored
	{
		/// <summary>
		/// Pending delivery reports keyed by submit reference. In writes to it on the caller's
		/// thread and the heartbeat drains it. It stays null until createDeliveryReportRegistry
		/// runs.
		/// </summary>
		ConcurrentDictionary<string, OzDeliveryReport> DeliveryReports;
		private Random rnd;
		/// <summary>
		/// Handles returned by Schedule, kept so Unschedule can stop the heartbeats; null while
		/// nothing is scheduled.
		/// </summary>
		private OzHeartBeatEntry hbeDeliveryReportReturn;
		private OzHeartBeatEntry hbeOfflineSimulation;

		[OzA_Form(
			"DeliveryReportTesting",
			TabPage = "Advanced",
			GroupBox = "Delivery reports",
			GroupBoxHidden = true,
			Description = "Enable the following checkbox to simulate delivery reports",
			Label = "",
			LabelPosition = OzA.LabelPosition.After,
			After = "Return delivery reports")]
		[System.Runtime.Serialization.DataMember]
		public bool IsDeliveryReportTesting { get; set; }

		[OzA_Form(
			"ReturnImmediately",
			TabPage = "Advanced",
			GroupBox = "Delivery reports",
			GroupBoxHidden = true,
			Label = "",
			LabelPosition = OzA.LabelPosition.After,
			After = "Return immediately")]
		[System.Runtime.Serialization.DataMember]
		public bool IsReturnImmediately { get; set; }

		/// <summary>
		/// Compared with rnd.Next(100), which gives 0 to 99. With the default 25, draws 0 to 24
		/// make a NotDelivered report, so about one report in four fails.
		/// </summary>
		[OzA_Form(
			"DeliveryReportUndeliveredRate",
			Type = typeof(OzGPC_NumberPickerInt),
			TabPage = "Advanced",
			GroupBox = "Delivery reports",
			GroupBoxHidden = true,
			After = "%",
			LabelPosition = OzA.LabelPosition.After,
			Label = "Delivery report undelivered rate")]
		[System.Runtime.Serialization.DataMember]
		public int DeliveryReportUndeliveredRate { get; set; }

		[OzA_Form(
			"SubmitFailureTesting",
			TabPage = "Advanced",
			GroupBox = "Submit failures",
			GroupBoxHidden = true,
			Description = "Enable the following checkbox to simulate submit failures",
			Label = "",
			LabelPosition = OzA.LabelPosition.After,
			After = "Simulate submit failures")]
		[System.Runtime.Serialization.DataMember]
		public bool IsSubmitFailureTesting { get; set; }

		/// <summary>
		/// A submit is rejected when CyneTraStrings.RandomInt(100) comes out below this value; a
		/// stored 0 is replaced by 40 at init.
		/// </summary>
		[OzA_Form(
			"SubmitFailRate",
			Type = typeof(OzGPC_NumberPickerInt),
			TabPage = "Advanced",
			GroupBox = "Submit failures",
			GroupBoxHidden = true,
			After = "%",
			LabelPosition = OzA.LabelPosition.After,
			Label = "Submit failure rate")]
		[System.Runtime.Serialization.DataMember]
		public int SubmitFailRate { get; set; }

		[OzA_Form(
			"ConnectionFailureTesting",
			TabPage = "Advanced",
			GroupBox = "Connection failures",
			GroupBoxHidden = true,
			Description = "Enable the following checkbox to simulate an unreliable connection",
			Label = "",
			LabelPosition = OzA.LabelPosition.After,
			After = "Simulate connection failures")]
		[System.Runtime.Serialization.DataMember]
		public bool IsConnectionFailureTesting { get; set; }


		/// <summary>
		/// Checked on every 5 second tick of the offline simulator. A draw below this value takes
		/// the connection offline; any other draw brings it back online.
		/// </summary>
		[OzA_Form(
			"ConnetionOffLinePercent",
			Type = typeof(OzGPC_NumberPickerInt),
			TabPage = "Advanced",
			GroupBox = "Connection failures",
			GroupBoxHidden = true,
			After = "%",
			LabelPosition = OzA.LabelPosition.After,
			Label = "The percent of time when the connetion offline")]
		[System.Runtime.Serialization.DataMember]
		public int ConnetionOffLinePercent { get; set; }


		[OzA_Form(
			"IsConnectionSlow",
			TabPage = "Advanced",
			GroupBox = "Connection speed",
			GroupBoxHidden = true,
			Description = "Enable the following checkbox to limit the connection speed",
			Label = "",
			LabelPosition = OzA.LabelPosition.After,
			After = "Simulate slow connection")]
		[System.Runtime.Serialization.DataMember]
		public bool IsConnectionSlow { get; set; }

		/// <summary>
		/// Gives a per-message delay of 60000 / value milliseconds. For example, 60 MPM gives 1000
		/// ms and the default 60000 gives 1 ms.
		/// </summary>
		[OzA_Form(
			"ConnetionSpeedinMPM",
			Type = typeof(OzGPC_NumberPickerInt),
			TabPage = "Advanced",
			GroupBox = "Connection speed",
			GroupBoxHidden = true,
			After = "MPM",
			LabelPosition = OzA.LabelPosition.After,
			Label = "Speed limit in Messages Per Minute (MPM)")]
		[System.Runtime.Serialization.DataMember]
		public int ConnetionSpeedinMPM { get; set; }

		protected override bool IsLogToFile()
		{
			return true;
		}

		public override OzPersistanceType IsPersistent()
		{
			return base.IsPersistent();
		}


		/// <summary>
		/// Both settings are read only at connect time, so changes made while connected take effect
		/// on the next connect. Slow mode narrows Msg.WindowSize to 1 instead of 20.
		/// </summary>
		protected override void PerformConnect()
		{
			if (IsDeliveryReportTesting)
				createDeliveryRepotTimer();

			if (IsConnectionSlow)
				Msg.WindowSize = 1;
			else
				Msg.WindowSize = 20;

			base.CallOnConnected();
			startConnectionOfflineSimulator();
		}

		/// <summary>
		/// The offline simulator is stopped first; otherwise a later tick could call
		/// CallOnConnected after the disconnect.
		/// </summary>
		protected override void PerformDisconnect()
		{
			stopConnectionOfflineSimulator();
			deleteDeliveryReportTimer();
			base.CallOnDisconnected();
		}

		/// <summary>
		/// Returns Rejected with a submit report attached when a random failure hits. Returns
		/// Accepted when delivery reports are off. Otherwise returns Ignored, because
		/// registerForDeliveryReport reports the submit itself through Msg.ReportSubmitAccepted.
		/// limitSpeed blocks the calling thread before either of the last two results.
		/// </summary>
		public override OzProcResult In(OzMessageDeliveryTask task)
		{
			if (IsSubmitFailureTesting) {
				if (CyneTraStrings.RandomInt(100) < SubmitFailRate) {
					OzSubmitReport Sr = new OzSubmitReport(task.ID, OzSubmitReport.SubmitStatusType.Rejected, "",
						"Simulated rejection at tester connection");
					task.Message.AddSubmitReport(Sr);
					return OzProcResult.Rejected;
				}
			}
			limitSpeed();
			if (!IsDeliveryReportTesting)
				return OzProcResult.Accepted;

			registerForDeliveryReport(task);
			return OzProcResult.Ignored;
		}

		private void limitSpeed()
		{
			if (!IsConnectionSlow)
				return;
			if (ConnetionSpeedinMPM <= 0)
				return;

			// (60.0 / MPM) * 1000 ms, truncated to int; 120 MPM sleeps 500 ms, and any value above
			// 60000 truncates to 0.
			System.Threading.Thread.Sleep((int)((60.0 / ConnetionSpeedinMPM) * 1000));
		}

		private void createDeliveryReportRegistry()
		{
			DeliveryReports = new ConcurrentDictionary<string, OzDeliveryReport>();
			rnd = new Random();
		}

		/// <summary>
		/// In calls this only when IsDeliveryReportTesting is true, so the inner check normally
		/// passes.
		/// </summary>
		private void registerForDeliveryReport(OzMessageDeliveryTask task)
		{
			string SubmitRef = CyneTraStrings.RandomString();
			OzSubmitReport Sr = new OzSubmitReport(ID, OzSubmitReport.SubmitStatusType.Submitted, SubmitRef);
			if (IsDeliveryReportTesting) {
				string PreferedReference = getPreferredReference(task);
				// The reference pair is recorded with OzRouterDeliveryReport before the report is
				// queued and before the submit is reported accepted.
				OzRouterDeliveryReport.Instance.CreateEntry(this, task, SubmitRef, PreferedReference);
				OzDeliveryReport.DeliveryStatusType DRStatus;
				// The report's final status is fixed here, when the report is created.
				if (rnd.Next(100) < DeliveryReportUndeliveredRate)
					DRStatus = OzDeliveryReport.DeliveryStatusType.NotDelivered;
				else
					DRStatus = OzDeliveryReport.DeliveryStatusType.Delivered;
				OzDeliveryReport DR = this.CreateDeliveryReport(task, SubmitRef, DRStatus);
				// A duplicate reference replaces the earlier pending report.
				DeliveryReports.AddOrUpdate(SubmitRef, DR, (sr, dt) => DR);
			}
			this.Msg.ReportSubmitAccepted(task, Sr);
		}

		/// <summary>
		/// Counts submits per message through the SubmitProgress tag. With no tag, the count
		/// becomes 1, so PduSubmitReference_1 is looked up and SubmitProgress is stored as "1". The
		/// next call on the same message uses _2. int.Parse throws if the tag is not a number. When
		/// the looked-up tag is empty, the message ID is used instead.
		/// </summary>
		private string getPreferredReference(OzMessageDeliveryTask task)
		{
			string SequenceStr = task.Message.Tags.GetTag("SubmitProgress");
			if (string.IsNullOrEmpty(SequenceStr))
				SequenceStr = "0";
			int SequenceVal = int.Parse(SequenceStr);
			SequenceVal++;
			string SubmitReferenceTagName = "PduSubmitReference_" + SequenceVal;
			string PreferedReference = task.Message.Tags.GetTag(SubmitReferenceTagName);
			task.Message.Tags.AddTag("SubmitProgress", SequenceVal.ToString());
			if (string.IsNullOrEmpty(PreferedReference))
				PreferedReference = task.Message.ID;

			return PreferedReference;
		}


		private void createDeliveryRepotTimer()
		{
			// Immediate mode polls every second; otherwise the heartbeat runs every 10 seconds.
			TimeSpan Interval = IsReturnImmediately
				? TimeSpan.FromSeconds(1)
				: TimeSpan.FromSeconds(10);
			hbeDeliveryReportReturn =
				OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule(
					"OzC_TesterConnection/createDeliveryRepotTimer/" + ID,
					returnDeliveryReports,
					Interval,
					true);
		}

		private void deleteDeliveryReportTimer()
		{
			if (hbeDeliveryReportReturn == null)
				return;
			OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(hbeDeliveryReportReturn);
			hbeDeliveryReportReturn = null;
		}

		/// <summary>
		/// Iterates over a ToDictionary snapshot, so entries can be removed during the loop. In
		/// immediate mode, a report is held until its SubmitDate is at least 3 seconds old: one
		/// created 2 s ago waits and one created 4 s ago is sent. Otherwise each entry is skipped
		/// when rnd.Next(3) returns 1, about one tick in three. TryRemove means each reference is
		/// reported only once.
		/// </summary>
		private void returnDeliveryReports()
		{
			DateTime LimitDate = OzDateTime.Now.AddSeconds(-3);

			foreach (var kvp in DeliveryReports.ToDictionary(kvp => kvp.Key, kvp => kvp.Value)) {
				if (IsReturnImmediately) {
					if (kvp.Value.SubmitDate > LimitDate)
						continue;
				}
				else if (rnd.Next(3) == 1)
					continue;
				if (DeliveryReports.TryRemove(kvp.Key, out OzDeliveryReport dr))
					ReportDelivered(dr);
			}
		}


		/// <summary>
		/// This method will be called eg. from UI thread, but DeliveryReports collection is modified on background thread.
		/// Concurrent collection just helps with reading from an unmodified collection.
		/// </summary>
		/// <param name="dr">The delivery report to return.</param>
		protected void ReportDelivered(OzDeliveryReport dr)
		{
			// DeliveryDate is overwritten with the return time, while SubmitDate keeps the
			// creation time set by CreateDeliveryReport.
			dr.DeliveryDate = OzDateTime.Now;
			if (Config.CanLogMessagingEvents)
				OzLogger.Log(LogSource, LogLevel.Debug, "Returning delivery report. " + dr.ToString());
			OzRouterDeliveryReport.Instance.ProcessDeliveryReport(this, dr);
		}

		/// <summary>
		/// Both addresses are copied from the task's message, and DeliveredToAddress repeats
		/// ToAddress. The status message includes the display name of the status.
		/// </summary>
		protected OzDeliveryReport CreateDeliveryReport(OzMessageDeliveryTask task,
			string submitRef,
			OzDeliveryReport.DeliveryStatusType status
			)
		{
			OzDeliveryReport DR = new OzDeliveryReport();
			DR.ToAddress = task.Message.ToAddress;
			DR.FromAddress = task.Message.FromAddress;
			DR.DeliveredToAddress = task.Message.ToAddress;
			DR.DeliveryStatus = status;
			DR.SubmitDate = OzDateTime.Now;
			DR.DeliveryDate = OzDateTime.Now;
			DR.SubmitReference = submitRef;
			DR.StatusMessage = "Virtual delivery report. Status: "+ OzA_NiceTypeName.Get(DR.DeliveryStatus);
			return DR;
		}


		/// <summary>
		/// Create detaul power object.
		/// </summary>
		protected override void CreatePowers()
		{
			base.CreatePowers();
			CreatePower(typeof(OzPowerFolderList));
			CreatePower(typeof(OzPowerUninstall));
		}

		/// <summary>
		/// Calls stop first so that reconnecting never leaves two simulators scheduled. Nothing is
		/// scheduled when failure testing is off.
		/// </summary>
		private void startConnectionOfflineSimulator()
		{
			stopConnectionOfflineSimulator();
			if (IsConnectionFailureTesting == false)
				return;
			OzLogger.Log(LogSource, LogLevel.Debug, "[Connection failure testing] Enabled.");
			OzLogger.Log(LogSource, LogLevel.Debug, "[Connection failure testing] The connection will be offline " + ConnetionOffLinePercent + "% of the time");
			hbeOfflineSimulation =
			OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule(
				"OzC_TesterConnection/startConnectionOfflineSimulator",
				simulateOffline,
				TimeSpan.FromSeconds(5),
				true);

		}

		private void stopConnectionOfflineSimulator()
		{
			if (this.hbeOfflineSimulation == null)
				return;
			OzLogger.Log(LogSource, LogLevel.Debug, "[Connection failure testing] Disabled.");

			OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(hbeOfflineSimulation);
			hbeOfflineSimulation = null;
		}

		/// <summary>
		/// The flag is checked again on every tick, so turning it off stops the toggling without
		/// unscheduling.
		/// </summary>
		private void simulateOffline()
		{
			if (IsConnectionFailureTesting == false)
				return;
			if (CyneTraStrings.RandomInt(100) < ConnetionOffLinePercent)
				goOffLine();
			else
				goOnLine();
		}

		/// <summary>
		/// goOffLine acts only when ConnectionState is 1 and goOnLine only when it is 0, so
		/// repeated draws of the same outcome raise no repeated events.
		/// </summary>
		private void goOffLine()
		{
			if (ConnectionState != 1)
				return;
			OzLogger.Log(LogSource, LogLevel.Debug, "[Connection failure testing] Simulating offline state.");
			CallOnDisconnected();
		}

		private void goOnLine()
		{
			if (ConnectionState != 0)
				return;
			OzLogger.Log(LogSource, LogLevel.Debug, "[Connection failure testing] Simulating online state.");
			CallOnConnected();
		}

		/// <summary>
		/// Initialize any kind of user defined structures and variables here. 
		/// </summary>
		/// <param name="createAction">Create action type.</param>
		protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
		{
			// Must run before In or the heartbeat touch DeliveryReports. A setting stored as 0 is
			// always replaced by its default (40, 60, 60000, 25), so 0 never persists after init.
			createDeliveryReportRegistry();

			if (SubmitFailRate == 0)
				SubmitFailRate = 40;

			if (ConnetionOffLinePercent == 0)
				ConnetionOffLinePercent = 60;

			if (ConnetionSpeedinMPM == 0)
				ConnetionSpeedinMPM = 60000;

			if (DeliveryReportUndeliveredRate == 0)
				DeliveryReportUndeliveredRate = 25;

			base.PerformInitLoadedOrCreated(createAction);
		}

	}
}
