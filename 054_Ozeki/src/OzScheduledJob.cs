/*
 * Represents one scheduled send job and carries it through its stages. DownloadJob posts to JobUrl
 * and turns the JSON answer into messages kept in a persistent per-job list. executeJob queues
 * each message on the creating user's connection and waits for its submit result. reportJob then
 * posts a JSON summary to ReportUrl. With SendImmediately set, each stage starts the next on a
 * background thread, while the GUI buttons run a single stage. Every stage change goes through
 * updateState, which stamps StateUpdated and saves through OzScheduledJobManager, whose cleanup
 * reads both. InitLoadedOrCreated must run first, because it creates the job folder, the log
 * sources and the message list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;

namespace Ozeki
{
	[OzA_NiceTypeName("Scheduled job")]
	[OzA_Icon("OzTimerTypeIcon.png")]
	[OzA_Description("A scheduled job is a list of messages that will be sent on a specific date")]
	[DataContract(Name = "OzScheduledJob", Namespace = "Ozeki")]
	public class OzScheduledJob : OzManagedItemWithDetails, IOzTabpageProvider, IOzLogSource, IOzConfigProvider, IOzUpdateNotification
	{

		/// <summary>
		/// Connection of the creating user. identifyConnection resolves it once and every later
		/// execution reuses it.
		/// </summary>
		private OzC C = null;
		/// <summary>
		/// Guards executeJobInBackground against overlapping runs; it is set and cleared only under
		/// lock(this).
		/// </summary>
		private bool executionInProgress = false;
		/// <summary>
		/// Shared with the task event handlers. executeSynchronized resets it for each message and
		/// the submit handlers set it, so messages go out one at a time.
		/// </summary>
		private ManualResetEvent mr = null;
		/// <summary>
		/// File consumers for the job's logs.txt and logs_http.txt, kept so destroyLogging can
		/// unregister and close them.
		/// </summary>
		private OzLogConsumer lc, lchttp;
		private OzLogSource LogSourceHttp;
		/// <summary>
		/// The manager's shared log source. log writes every job line here too, prefixed with
		/// ShortID.
		/// </summary>
		private OzLogSource LogSourceScheduled;
		/// <summary>
		/// Messages of this job, persisted under the job's Details path and replaced on every
		/// successful download.
		/// </summary>
		private OzItemManager<OzMessage> _messageList;

		/// <summary>
		/// First eight characters of the md5 text of ID, set in setupLogging and unset until then.
		/// </summary>
		[OzA_List("ShortID", Order = 15)]
		public string ShortID { get; set; }

		public OzScheduledMode ScheduleMode;
		private OzScheduledJobState _state;

		#region cleanup

		/// <summary>
		/// Deletes the job folder and the log files inside it; the manager calls this when the job
		/// is deleted.
		/// </summary>
		public void Cleanup()
		{
			ZenbeNex.DeleteDirIfE(JobDir());
		}

		#endregion

		#region report job

		/// <summary>
		/// Uploads the delivery report. The state goes to Done first. It then moves to ReportFailed
		/// if building or posting fails, or to Reported once the POST succeeds.
		/// </summary>
		void reportJob()
		{
			// temporarily mark job as completed. if upload fails, mark job as "report failed".
			updateState(OzScheduledJobState.Done);

			log(LogLevel.Info, "Uploading report to: " + ReportUrl);

			// add to http log
			OzLogger.Log(LogSourceHttp, LogLevel.Info, "Uploading report to " + ReportUrl);

			// build report
			string reportText, error;
			if (!buildMessageReport(out reportText, out error))
			{
				log(LogLevel.Warning, error);

				// add to http log
				OzLogger.Log(LogSourceHttp, LogLevel.Warning, error);

				// delivery failed
				updateState(OzScheduledJobState.ReportFailed);
				return;
			}

			//
			// prepare request message
			//

			OzHttpDownloadParams P = new OzHttpDownloadParams();
			P.Url = ReportUrl;
			P.RequestMethod = HTTPRequestMethod.POST;
			// The whole JSON report is sent as the POST body.
			P.PostData = reportText;

			// Only the success of the HTTP call decides between ReportFailed and Reported; the
			// response body is not examined here.
			if (!OzHttpClient.HttpDownload(P))
			{
				// http failed. very bad indeed, although it is logged through P. bye.
				log(LogLevel.Error, "Http upload failed. " + P.Error);
				OzLogger.Log(LogSourceHttp, LogLevel.Error, "Http upload failed. " + P.Error);
				updateState(OzScheduledJobState.ReportFailed);
				return;
			}

			// add to http log
			OzLogger.Log(LogSourceHttp, LogLevel.Info, "-->", P.LogRequest, true, false);
			OzLogger.Log(LogSourceHttp, LogLevel.Info, "<--", P.LogResponse, true, false);

			// finalize report
			updateState(OzScheduledJobState.Reported);
		}

		/// <summary>
		/// Builds the report: one dictionary per stored message, wrapped in an envelope with status
		/// OK, the full ID as reportid, shortid and reportdate. Dates use the yyyy-MM-dd HH:mm:ss
		/// form, for example 2023-03-15 10:40:00. Only serialization sits inside the try. A failure
		/// while reading the message list therefore propagates to the caller instead of returning
		/// false.
		/// </summary>
		bool buildMessageReport(out string reportText, out string error)
		{
			reportText = null;
			List<Dictionary<string, string>> messageList = new List<Dictionary<string, string>>();

			foreach (OzMessage m in _messageList.Select().Query())
			{
				Dictionary<string, string> message = new Dictionary<string, string>();
				message.Add("messageid", m.ID);
				message.Add("createdate", m.CreateDate.ToString("yyyy-MM-dd HH:mm:ss"));
				message.Add("sender", m.FromAddress);
				message.Add("recipient", m.ToAddress);
				message.Add("messagedata", m.Text);
				message.Add("state", m.DeliveryStatus.Get());

				// submitdate and submitreferrence are added only for messages with a submit
				// report, so entries in one report can have different keys.
				if (m.SubmitReport != null)
				{
					message.Add("submitdate", m.SubmitReport.SubmitResultDate.ToString("yyyy-MM-dd HH:mm:ss"));
					message.Add("submitreferrence", m.SubmitReport.SubmitReference);
				}

				messageList.Add(message);
			}

			try
			{
				Dictionary<string, object> report = new Dictionary<string, object>();
				report.Add("status", "OK");
				report.Add("errormessage", "");
				report.Add("action", "report");
				report.Add("reportid", ID);
				report.Add("shortid", ShortID);
				report.Add("reportdate", OzDateTime.NowMySQLString);
				report.Add("messages", messageList);

				reportText = OzSerialize.SerializeNJSON(report);
			}
			catch (Exception ex)
			{
				reportText = null;
				error = "Could not build report. " + ex.Message;
				return false;
			}

			error = null;
			return true;
		}

		#endregion

		#region execute job

		void identifyConnection()
		{
			if (C != null)
				return; // already is

			string user = CreateUser + "@localhost";
			if (!OzConnectionManager.Instance.ContainsKey(user))
			{
				log(LogLevel.Warning, "Cannot execute job. User not found: " + CreateUser);
				return;
			}

			// identified
			C = OzConnectionManager.Instance[user];
		}

		/// <summary>
		/// The state becomes Executing before the user lookup, so a job whose user is missing stays
		/// in Executing. The send loop runs on a background thread, so this returns at once, also
		/// when called from the Execute button.
		/// </summary>
		void executeJob()
		{
			updateState(OzScheduledJobState.Executing);

			identifyConnection();
			if (C == null)
				return;

			OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzScheduledJob/executeJob",
				new Action(executeJobInBackground));
		}

		void executeJobInBackground()
		{
			// The unlocked check lets a repeated request return early. The check is repeated under
			// the lock because two callers can both pass this one. A caller that was already
			// waiting on the lock finds the flag cleared afterwards and runs again.
			if (executionInProgress)
			{
				// cannot execute duplicate calls
				log(LogLevel.Warning, "Job execution is already in progress. Execution not started again.");
				return;
			}

			lock (this)
			{
				if (executionInProgress)
				{
					// cannot execute duplicate calls
					log(LogLevel.Warning, "Job execution is already in progress. Execution not started again.");
					return;
				}

				executionInProgress = true;

				try
				{
					executeSynchronized();
				}
				finally
				{
					// Cleared in finally, so an exception in executeSynchronized still lets later
					// runs start.
					executionInProgress = false;
				}
			}
		}

		/// <summary>
		/// Sends the stored messages one by one. Each send waits up to 20000 ms, that is 20
		/// seconds, for Task_OnSubmitted or Task_OnSubmitFailed. On a timeout it logs an error and
		/// moves on, so five silent messages take about 100 seconds. Delivery reports are not
		/// awaited.
		/// </summary>
		void executeSynchronized()
		{
			OzLogger.Log(M.LogSource, LogLevel.Info, "Job execution started");

			List<OzMessage> messageList = _messageList.Select().Query();
			// An empty list ends the run here without a report, leaving the state at Executing.
			if (messageList.Count == 0)
			{
				log(LogLevel.Warning, "Cannot execute job. No valid messages found in the job.");
				return;
			}

			// A fresh event per run. The Reset before each message ensures an earlier signal
			// cannot release the next wait.
			mr = new ManualResetEvent(false);

			foreach (OzMessage m in messageList)
			{
				mr.Reset();
				OzMessageDeliveryTask T = executeMessage(m);
				if (!mr.WaitOne(20000))
				{
					log(LogLevel.Error, "Job execution error: Message delivery timed out. " + T.ToString());
				}
			}

			// The report upload is started from here only in immediate mode.
			if (SendImmediately)
			{
				OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzScheduledJob/executeSynchronized",
					new Action(reportJob));
			}
		}

		/// <summary>
		/// The three task events are wired before the task goes to the user's outgoing queue, so a
		/// submit event raised right away still reaches this job.
		/// </summary>
		OzMessageDeliveryTask executeMessage(OzMessage msg)
		{
			// create message delivery task
			OzMessageDeliveryTask T = new OzMessageDeliveryTask(msg);
			T.RaiseEvents = true;
			T.OnTaskSubmitted += Task_OnSubmitted;
			T.OnTaskSubmitFailed += Task_OnSubmitFailed;
			T.OnTaskDelivered += Task_OnDelivered;

			// add task to out queue
			C.Msg.Out(T, false);

			return T;
		}

		void Task_OnSubmitted(object sender, EventArgs e)
		{
			OzMessageDeliveryTask T = (OzMessageDeliveryTask)sender;

			log(LogLevel.Info, "Message submitted. " + T.ToString());
			mr.Set();
		}

		void Task_OnSubmitFailed(object sender, EventArgs e)
		{
			OzMessageDeliveryTask T = (OzMessageDeliveryTask)sender;

			log(LogLevel.Warning, "Message submit failed. " + T.ToString());
			mr.Set();
		}

		/// <summary>
		/// Only logged; it does not set mr, so the send loop waits for submission only.
		/// </summary>
		void Task_OnDelivered(object sender, EventArgs e)
		{
			OzMessageDeliveryTask T = (OzMessageDeliveryTask)sender;

			log(LogLevel.Warning, "Message delivered. " + T.ToString());
		}

		#endregion

		#region download job

		/// <summary>
		/// Posts to JobUrl without a body and reads the answer as JSON for OzScheduledMessageList.
		/// The state becomes DownloadFailed on an HTTP failure, unparsable JSON, a null result,
		/// null messages, or a messagecount of exactly "0". Otherwise the state becomes Downloaded
		/// and the stored messages are replaced; in immediate mode, execution then starts in the
		/// background. The Download button calls this directly, so its download runs inside the
		/// button handler.
		/// </summary>
		public void DownloadJob()
		{
			log(LogLevel.Info, "Job download request: " + JobUrl);

			// add to http log
			OzLogger.Log(LogSourceHttp, LogLevel.Info, "Downloading messages from " + JobUrl);

			// download file
			OzHttpDownloadParams P = new OzHttpDownloadParams();
			P.Url = JobUrl;
			P.RequestMethod = HTTPRequestMethod.POST;

			if (!OzHttpClient.HttpDownload(P))
			{
				// http failed. bye.
				log(LogLevel.Error, "Http download failed. " + P.Error);

				// add to http log
				OzLogger.Log(LogSourceHttp, LogLevel.Error, "Http download failed. " + P.Error);

				// delivery failed
				updateState(OzScheduledJobState.DownloadFailed);
				return;
			}

			// add to http log
			OzLogger.Log(LogSourceHttp, LogLevel.Info, "-->", P.LogRequest, true, false);
			OzLogger.Log(LogSourceHttp, LogLevel.Info, "<--", P.LogResponse, true, false);

			string jsontext = P.ResponseString;

			// parse response
			OzScheduledMessageList messageList = null;
			try
			{
				messageList = OzSerialize.DeserializeNJSON<OzScheduledMessageList>(jsontext);
			}
			catch (Exception ex)
			{
				log(LogLevel.Error, "Could not parse json response. " + ex.Message);

				// delivery failed
				updateState(OzScheduledJobState.DownloadFailed);
				return;
			}

			// messagecount is compared as text. An empty messages array with messagecount absent
			// or "00" therefore passes and is stored as a job of zero messages.
			if (messageList == null || messageList.messages == null || messageList.messagecount == "0")
			{
				log(LogLevel.Error, "No messages found in scheduled job.");

				// delivery failed
				updateState(OzScheduledJobState.DownloadFailed);
				return;
			}

			log(LogLevel.Info, "Job download result: " + messageList.messages.Count.ToString() + " messages downloaded.");

			// mark job as downloaded
			updateState(OzScheduledJobState.Downloaded);

			// copy
			parseMessageList(messageList.messages);

			// run
			if (SendImmediately)
			{
				OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzScheduledJob/DownloadJob",
					new Action(executeJob));
			}
		}

		/// <summary>
		/// Clears the list first, so a second download replaces the messages instead of appending.
		/// Only sender, recipient and messagedata are taken from each entry.
		/// </summary>
		void parseMessageList(List<OzScheduledMessage> messageList)
		{
			// remove old messages
			_messageList.Clear();

			foreach (OzScheduledMessage m in messageList)
			{
				OzMessage msg = new OzMessage();
				msg.FromAddress = m.sender;
				msg.ToAddress = m.recipient;
				msg.Text = m.messagedata;

				_messageList.Add(msg);
			}
		}

		#endregion

		#region logging

		/// <summary>
		/// Both log files live in JobDir, so the folder must already exist; InitLoadedOrCreated
		/// creates it first. The job's two sources are excluded from the syslog, and log also
		/// mirrors lines to the manager's source.
		/// </summary>
		private void setupLogging()
		{
			ShortID = shortID(ID);
			M.LogSource = OzLogSource.Create("SendJob " + ShortID);
			OzSystemLogger.ExcludeFromSyslog(M.LogSource);
			lc = OzLogConsumerFile.CreateLogFile(M.LogSource, Path.Combine(JobDir(), "logs.txt"));

			LogSourceHttp = OzLogSource.Create("SendJob HTTP " + ShortID);
			OzSystemLogger.ExcludeFromSyslog(LogSourceHttp);
			lchttp = OzLogConsumerFile.CreateLogFile(LogSourceHttp, Path.Combine(JobDir(), "logs_http.txt"));

			LogSourceScheduled = OzScheduledJobManager.Instance.LogSource;
		}

		/// <summary>
		/// Undoes setupLogging for both sources in the same order: unexclude, unregister the
		/// consumer, unregister the source, then close the file.
		/// </summary>
		private void destroyLogging()
		{
			OzSystemLogger.UnexcludeFromSyslog(M.LogSource);
			OzSystemLogger.UnRegisterLogConsumer(lc);
			OzSystemLogger.UnregisterLogSource(M.LogSource);
			lc.Close();

			OzSystemLogger.UnexcludeFromSyslog(LogSourceHttp);
			OzSystemLogger.UnRegisterLogConsumer(lchttp);
			OzSystemLogger.UnregisterLogSource(LogSourceHttp);
			lchttp.Close();
		}

		private string shortID(string longid)
		{
			return CyneTraStrings.md5(longid).Substring(0, 8);
		}

		/// <summary>
		/// Every job line is written twice: once to the manager's shared log with a "[ShortID] "
		/// prefix, and once unprefixed to the job's own logs.txt source.
		/// </summary>
		private void log(LogLevel loglevel, string logmessage)
		{
			OzLogger.Log(LogSourceScheduled, loglevel, "[" + ShortID + "] " + logmessage);
			OzLogger.Log(M.LogSource, loglevel, logmessage);
		}

		#endregion

		#region message list

		private void createMessageListManager()
		{
			_messageList = new OzItemManager<OzMessage>();
			// Message records are stored under AppData/SMSGateway/ScheduledJobs/Details, then the
			// raw ID, then Messages, with the M_ prefix.
			_messageList.MakePersistent("AppData", "SMSGateway", "ScheduledJobs", "Details", ID, "Messages", "M_");
		}

		private void destroyMessageListManager()
		{
			_messageList = null;
		}

		#endregion

		#region lifecycle

		/// <summary>
		/// Runs for both new and reloaded jobs. The folder comes before logging because the log
		/// files are created inside it, and logging comes before the first log call. Only new jobs
		/// get StateUpdated stamped and a creation entry logged.
		/// </summary>
		protected override void InitLoadedOrCreated(OzCreateAction createAction)
		{
			createJobDir();

			setupLogging();

			if (createAction == OzCreateAction.Created)
			{
				// first log for new jobs
				StateUpdated = OzDateTime.Now;
				log(LogLevel.Info, "----- Job created: [" + ShortID + "] -----");
				log(LogLevel.Info, "State: " + State.Get());
			}

			// init other managers
			createMessageListManager();
		}

		/// <summary>
		/// On deletion the logging, job folder and message list are torn down before the base class
		/// handles the event. After that, _messageList is null.
		/// </summary>
		protected override bool HandleOnUpdated(OzUpdateEventType type)
		{
			if (type == OzUpdateEventType.Deleted)
			{
				destroyLogging();
				removeJobDir();
				destroyMessageListManager();
			}

			return base.HandleOnUpdated(type);
		}

		/// <summary>
		/// ID goes through ToFileName to form the folder name that holds logs.txt and
		/// logs_http.txt.
		/// </summary>
		public string JobDir()
		{
			return Path.Combine(ZenbeNex.DataDir,
				"AppData", "SMSGateway", "ScheduledJobs", "Details", CyneTraStrings.ToFileName(ID));
		}

		private void createJobDir()
		{
			ZenbeNex.CreateDirIfNe(JobDir());
		}

		private void removeJobDir()
		{
			ZenbeNex.DeleteDirIfE(JobDir());
		}

		#endregion

		#region tabpage provider

		public OzLogSource LogSource
		{
			get { return M.LogSource; }
		}

		public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
		{
			List<OzProvidedTabPage> tabpage = base.GetTabs(r);

			// provide log tab
			tabpage.Add(OzGPC_EntityDetails.createTab_Events(this));

			// provide http log tab
			tabpage.Add(createTabHttpLog());

			// provide configuration tab
			tabpage.Add(OzGPC_EntityDetails.createTab_Configure(this));

			// provide additional tabs
			tabpage.Add(createTabMessages());

			// provide buttons
			tabpage.Add(createButtonDownload());
			tabpage.Add(createButtonExecute());
			tabpage.Add(createButtonReport());

			return tabpage;
		}

		public OzProvidedTabPage createTabHttpLog()
		{
			// Same events view as the Events tab, but over the HTTP log source and with its button
			// hidden.
			OzProvidedTabPage tab_events = OzGPC_EntityDetails.createTab_Events("Http", LogSourceHttp);
			tab_events.ButtonVisible = OzVisibility.Hidden;
			return tab_events;
		}

		public OzProvidedTabPage createTabMessages()
		{
			OzGPC admin = _messageList.Admin();
			return new OzProvidedTabPage("Messages", admin, "OzIcon_business_and_people/058-message-2.svg",
				OzVisibility.Hidden, "OzBlueControlButton OzControlButton", false);
		}

		/// <summary>
		/// The three stage buttons share Order 1000 and hide their tab content. Each runs its stage
		/// directly, without checking the current State.
		/// </summary>
		public OzProvidedTabPage createButtonDownload()
		{
			OzGPC_Null whoCares = new OzGPC_Null();

			OzProvidedTabPage button = new OzProvidedTabPage("Download", whoCares, "OzIcon_Essentials/download.svg",
				OzVisibility.Visible, "OzOrangeControlButton OzControlButton", false);

			button.RaiseButtonEvent = true;
			button.Order = 1000;
			button.TabVisible = OzVisibility.Hidden;

			button.OnButtonClick += buttonDownload_OnButtonClick;

			return button;
		}

		void buttonDownload_OnButtonClick(object sender, OzAjaxUpdateArgs e)
		{
			OzLogger.Log(M.LogSource, LogLevel.Info, "Job download requested on GUI");
			DownloadJob();
		}

		public OzProvidedTabPage createButtonExecute()
		{
			OzGPC_Null whoCares = new OzGPC_Null();

			OzProvidedTabPage button = new OzProvidedTabPage("Execute", whoCares, "OzIcon_Essentials/radar.svg",
				OzVisibility.Visible, "OzGreenControlButton OzControlButton", false);

			button.RaiseButtonEvent = true;
			button.Order = 1000;
			button.TabVisible = OzVisibility.Hidden;

			button.OnButtonClick += buttonExecute_OnButtonClick;

			return button;
		}

		/// <summary>
		/// Starts execution in any state. With no stored messages, the background run logs a
		/// warning and stops.
		/// </summary>
		void buttonExecute_OnButtonClick(object sender, OzAjaxUpdateArgs e)
		{
			OzLogger.Log(M.LogSource, LogLevel.Info, "Job execution requested on GUI");
			executeJob();
		}

		public OzProvidedTabPage createButtonReport()
		{
			OzGPC_Null whoCares = new OzGPC_Null();

			OzProvidedTabPage button = new OzProvidedTabPage("Report", whoCares, "OzIcon_Essentials/upload.svg",
				OzVisibility.Visible, "OzPurpleControlButton OzControlButton", false);

			button.RaiseButtonEvent = true;
			button.Order = 1000;
			button.TabVisible = OzVisibility.Hidden;

			button.OnButtonClick += buttonReport_OnButtonClick;

			return button;
		}

		/// <summary>
		/// Runs reportJob synchronously in the handler, which also allows uploading again after
		/// ReportFailed.
		/// </summary>
		void buttonReport_OnButtonClick(object sender, OzAjaxUpdateArgs e)
		{
			OzLogger.Log(M.LogSource, LogLevel.Info, "Report upload requested on GUI");
			reportJob();
		}

		#endregion

		#region the job details

		[DataMember]
		[OzA_ComboOption]
		[OzA_NiceTypeName("Name")]
		[OzA_List("Name", Order = -1000)]
		[OzA_Details_ControlTable("Name", Section = "Basic details")]
		[OzA_Form("name",
			Label = "Name",
			Type = typeof(OzGPC_Label),
			Order = 10,
			Description = "This is a scheduled send job with the following details",
			TabPage = "General",
			GroupBox = "Basic details")]
		public override string Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				base.Name = value;
			}
		}

		[DataMember]
		[OzA_List("Messages", Order = 20)]
		[OzA_Form("messages",
			Label = "Messages",
			Type = typeof(OzGPC_Label),
			Order = 20,
			TabPage = "General",
			GroupBox = "Basic details")]
		[OzA_Details_ControlTable("Messages", Section = "Basic details")]
		public int MessageCount { get; set; }

		[DataMember]
		[OzA_Form("joburl",
			Label = "Download URL",
			Type = typeof(OzGPC_TextArea_3Lines),
			Order = 30,
			LabelPosition = OzA.LabelPosition.Above,
			Description = "When due, the list of phone numbers and messages will be downloaded from the following URl",
			TabPage = "General",
			GroupBox = "Download URL")]
		public string JobUrl { get; set; }

		[DataMember]
		[OzA_Form("reporturl",
			Label = "Report URL",
			Type = typeof(OzGPC_TextArea_3Lines),
			Order = 30,
			LabelPosition = OzA.LabelPosition.Above,
			Description = "When the job is complete a report is uploaded to the following URl",
			TabPage = "General",
			GroupBox = "Report URL")]
		public string ReportUrl { get; set; }

		[DataMember]
		[OzA_Form("sendondate",
			Label = "Start on",
			Type = typeof(OzGPC_DateTimePicker),
			Order = 40,
			Description = "Job execution date",
			TabPage = "General",
			GroupBox = "Send")]
		public DateTime SendOnDate { get; set; }

		[DataMember]
		[OzA_Form("sendimmediately",
			Label = "Immediate",
			Type = typeof(OzGPC_CheckBox),
			Order = 42,
			After = "Job execution without delay",
			TabPage = "General",
			GroupBox = "Send")]
		public bool SendImmediately { get; set; }

		/// <summary>
		/// Shown by ScheduleInfo for modes other than Once; nothing in this class sets it.
		/// </summary>
		[DataMember]
		public string DownloadPeriodInMinutes { get; set; }

		[DataMember]
		public string CreateIP { get; set; }

		[DataMember]
		public DateTime CreateDate { get; set; }

		[DataMember]
		[OzA_List("Account", Order = 40)]
		public string CreateUser { get; set; }

		/// <summary>
		/// Text for the Start column: SendOnDate as yyyy-MM-dd HH:mm:ss for once-only jobs,
		/// otherwise the period value as stored.
		/// </summary>
		[OzA_List("Start", Order = 50)]
		[OzA_Details_ControlTable("Scheduled", Section = "Basic details")]
		[OzA_Order(Direction = OzOrderDirection.Descending)]
		public string ScheduleInfo
		{
			get
			{
				if (ScheduleMode == OzScheduledMode.Once)
					return SendOnDate.ToString("yyyy-MM-dd HH:mm:ss");
				else
					return DownloadPeriodInMinutes;
			}
		}

		[DataMember]
		[OzA_List("State", Order = 60)]
		[OzA_Form("state",
			Label = "State",
			Type = typeof(OzGPC_ComboBox_Enum<OzScheduledJobState>),
			Order = 50,
			TabPage = "General",
			GroupBox = "Send")]
		public OzScheduledJobState State
		{
			// The setter raises a State property change; updateState is the path that also stamps
			// the time and saves the job.
			get { return _state; }
			set
			{
				_state = value;
				CallOnPropertyChanged("State");
			}
		}
		/// <summary>
		/// StateUpdated is set before State and the save, so the saved record carries the time of
		/// this change. The manager's cleanup measures a job's age from that time.
		/// </summary>
		void updateState(OzScheduledJobState state)
		{
			StateUpdated = OzDateTime.Now;
			State = state;

			// update item
			OzScheduledJobManager.Instance.UpdateItem(this);

			// report for log
			log(LogLevel.Info, "State: " + state.Get());
		}

		[DataMember]
		public DateTime StateUpdated { get; set; }

		#endregion

		#region constructor

		/// <summary>
		/// New jobs start as Scheduled, once-only and immediate. The API command then overwrites
		/// SendImmediately with the request's value.
		/// </summary>
		public OzScheduledJob()
		{
			ScheduleMode = OzScheduledMode.Once;
			State = OzScheduledJobState.Scheduled;
			
			// default behavior
			SendImmediately = true;
		}

		#endregion

		#region to string

		/// <summary>
		/// One-line summary used in the creation and cleanup log lines.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Job ID: " + ID);
			sb.Append("; Short ID: " + ShortID);
			sb.Append("; Name: " + Name);
			sb.Append("; Message: " + MessageCount);
			sb.Append("; Account: " + CreateUser);
			sb.Append("; Scheduled: " + SendOnDate.ToString());

			return sb.ToString();
		}

		#endregion
	}
}
