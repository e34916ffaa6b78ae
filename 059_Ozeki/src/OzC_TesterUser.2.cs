/*
 * Generates test traffic from two tabs and measures throughput. The Continuous tab starts a
 * one-second System.Timers.Timer. Each tick sends one message whose text carries the chosen speed,
 * unless the outbound queue holds more than 100 messages. The Batch tab has buttons that send one
 * message whose text carries a message count, and it records a start tick. ProcessSubmitAccepted
 * watches accepted messages whose text starts with "St" or "Co", which mark the submit start and
 * the completion. evaluteTest then turns the three Environment.TickCount values into seconds and
 * messages per second, shows them in socket-linked labels and writes them to the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Collections.Concurrent;
using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
	[OzA_NiceTypeName("Tester user", ShortName = "TestUsr")]
	[OzA_Description(
		"A tester user can be used to test the capacity of the system. You can send a set of test messages with one click and examine test results.",
		DescriptionTitle ="Testing",
		Order = 100000
	)]
	[Serializable]
	[DataContract(Namespace = "Ozeki", Name = "OzC_TesterUser")]
	[OzA_FormHeader(
		DescriptionLabel = "The tester user can be used to simulate traffic bursts or continuous traffic.",
		DisplayStyle = OzFormStyle.FullForm,
		ButtonType = OzButtonSet.OkCancel)]
	[OzA_Icon("OzIcon_postal_service/020-express.svg")]
	[OzA_TypeDescription(BaseType = true)]
	public class OzC_TesterUser : OzC_Tester, IOzSMSApplication, IOzMonitored
	{
        #region Delivery reports
        /// <summary>
        /// When set, IsDeliveryReportRequested returns ReportOnly; otherwise it returns None.
        /// </summary>
        [OzA_Form("DeliveryReportRequest", TabPage = "Advanced", GroupBox = "Delivery reports", GroupBoxHidden = true, Description = "Enable the following checkbox to request delivery reports", Label = "", LabelPosition = OzA.LabelPosition.After, After = "Request delivery reports")]
        [DataMember]
        public bool IsDeliveryReportRequest { get; set; }
        #endregion

        #region Test coding
        protected override bool IsLogToFile()
        {
            return true;
        }

        public override OzPersistanceType IsPersistent()
        {
            return OzPersistanceType.Memory;
        }

        protected override void CreateDefaultConfig()
        {
            base.CreateDefaultConfig();
            // Same cleanup policy as the base tester, so messages are cleaned up once their submit
            // report arrives.
            this.Config.Cleanup.CleanupPolicy = OzCleanupModeType.CleanupOnSubmitReport;
        }

        #region Delivery request
        public override OzDeliveryReportMethod IsDeliveryReportRequested()
        {
            if (IsDeliveryReportRequest)
                return OzDeliveryReportMethod.ReportOnly;
            else
                return OzDeliveryReportMethod.None;
        }
        #endregion

		public override string CreateName(Type t)
		{
			return OzManagedItem_NameMaker.CreateNameByType(t, this);
		}

        protected override void PerformConnect()
        {
			OzLogger.Log(this.LogSource, LogLevel.Information, "----------------- Connect ----------------");
			base.PerformConnect();
        }

        protected override void PerformDisconnect()
        {
			// Stops the continuous timer before the base disconnect, so no further timed messages
			// are queued while disconnected.
			stopTestCont();
			base.PerformDisconnect();
        }
		#endregion

		#region GUI / Powers
		protected override void CreatePowers()
		{
			base.CreatePowers();

			this.CreatePower(typeof(OzPowerFolderListNice));
			this.CreatePower(typeof(OzPowerTestIntercept));
            this.CreatePower(typeof(OzPowerDeliveryReports));
			this.CreatePower(typeof(OzPowerUninstall));
		}

		#region Cont test
		/// <summary>
		/// Continuous tab content: a title, a description, the speed form and a footnote explaining
		/// the MPS unit.
		/// </summary>
		private OzGPC getTest_Continuous_Send()
		{
			OzGPC_List ret = new OzGPC_List();
			ret.Orientation = OzListItemType.Vertical;
			ret.CSS.Box.Padding =  "10px";
			ret.CSSUpdate();

			createTitleAndDescription_Continuous(ret);
			ret.Add(createContForm());

			OzGPC_Label lmps = new OzGPC_Label("*MPS = Messages per second");
			lmps.CSS.Box.PaddingLeft = "10px";
			lmps.CSSUpdate();
			ret.Add(lmps);
			return ret;
		}

		private void createTitleAndDescription_Continuous(OzGPC_List ret)
		{
			OzGPC_SectionTitle title = new OzGPC_SectionTitle("Simulate continuous traffic");
			ret.Add(title);

			OzGPC_Label desc = new OzGPC_Label("You may initiate a stream of continuous SMS traffic with the following form. This feature is for performance testing. Make sure you don't send this traffice to a connection where you have to pay for messages. Making such an error can cause significant costs. Please note that the selected speed is for outgoing traffic. If you have delivery reports coming in, the effective speed will be twice as the selected, since two messages are created for each request: the original message + the delivery report message.");
			desc.CSS.Box.PaddingLeft = "10px";
			desc.CSSUpdate();
			ret.Add(desc);
		}

		private OzGPC createContForm()
		{
			// One horizontal row holding the speed label, the speed combo box, the unit label and
			// the shared start/stop button.
			OzGPC_List ret = new OzGPC_List { Orientation = OzListItemType.Horizontal, ItemDistance = "10px", CSS = { Box = { PaddingTop = "25px", Padding = "10px" } } };
			ret.CSSUpdate();
			OzGPC_Label speedLabel = new OzGPC_Label("Speed:");
			speedLabel.CSS.Text.FontSize = "25px";
			speedLabel.CSSUpdate();
			ret.Add(speedLabel);
			OzGPC_ComboBox c = new OzGPC_ComboBox();
			c.AddOption("1");
			c.AddOption("5");
			c.AddOption("10");
			c.AddOption("25");
			c.AddOption("50");
			c.AddOption("75");
			c.AddOption("100");
			c.AddOption("150");
			c.AddOption("200");
			c.AddOption("250");
			c.AddOption("300");
			c.AddOption("400");
			c.AddOption("500");
			c.AddOption("1000");
			c.AddOption("1500");
			c.AddOption("2000");
			// Preselects the current speed. The options are strings and are parsed back to an int
			// in the change handler.
			c.Value = this.speed.ToString();
			c.OnInputValueChanged += _comboRate_OnInputValueChanged;
			ret.Add(c);
			OzGPC_Label unitLabel = new OzGPC_Label("MPS*");
			unitLabel.CSS.Text.FontSize = "25px";
			unitLabel.CSSUpdate();
			ret.Add(unitLabel);

			// The button is built only once and is not auto-disposed, so each rebuild of the form
			// reuses the same instance and keeps one click handler.
			if (this._buttonCont == null)
			{
				this._buttonCont = new OzGPC_Button("Start");
                // Sets the label and colour from _continuousTestRunning, so a rebuilt form shows
                // Stop while a test is still running.
                displayStartButton();
				_buttonCont.JS.OnClick += continuousStartStop;
				_buttonCont.IsAutoDisposable = false;
			}
			ret.Add(this._buttonCont);
			return ret;
		}

		private void _comboRate_OnInputValueChanged(object sender,OzAjaxUpdateArgs_WithItemT<string> e)
		{
			int speed;
			// Text that does not parse is ignored, and the previous speed is kept.
			if (!int.TryParse(e.Item, out speed)) return;
			this.speed = speed;
		}

		private void displayStartButton()
		{
			// While running, the button offers Stop in red; otherwise it offers Start in green.
			if (_continuousTestRunning)
			{
				this._buttonCont.Label = "Stop";
                _buttonCont.Class = "OzRedControlButton OzControlButton";
                _buttonCont.Refresh();
			}
			else
			{
				this._buttonCont.Label = "Start";
				this._buttonCont.Class = "OzGreenControlButton OzControlButton";
                this._buttonCont.Refresh();
			}
		}

		private void continuousStartStop(object sender, OzAjaxUpdateArgs e)
		{
			if (!_continuousTestRunning)
				startTestCont();
			else
				stopTestCont();
			// Refreshes the button after the state change, so its label matches the new state.
			displayStartButton();
		}

		private void startTestCont()
		{
			// Stops any running timer before a new one is created. The old timer then sees that it
			// is no longer _timer and stays stopped.
			if (_continuousTestRunning) stopTestCont();
			_continuousTestRunning = true;
			startTimer();
		}

		private void stopTestCont()
		{
			if (!_continuousTestRunning) return;
			_continuousTestRunning = false;
			stopTimer();
		}

		/// <summary>
		/// Messages per second chosen in the combo box, default 1. It only appears in the text of
		/// each timed message.
		/// </summary>
		int speed = 1;
		OzGPC_Button _buttonCont;
		System.Timers.Timer _timer;
		bool _continuousTestRunning = false;
		/// <summary>
		/// Makes sure the slowdown warning is logged once, not once per skipped tick.
		/// </summary>
		bool _notified = false;

		private void startTimer()
		{
			// A new timer is created on each start with a 1000 ms interval, and _timer is pointed
			// at it.
			_timer = new System.Timers.Timer(1000);
			_timer.Elapsed += _timer_Elapsed;
			_timer.Start();
		}

		private void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			System.Timers.Timer timer = (System.Timers.Timer)sender;
			// The timer stops itself before sending, so a slow send cannot overlap with the next
			// elapsed event.
			timer.Stop();
			sendBatchForSecond();
			// The restart check runs under the same lock as stopTimer. Either the stop happens
			// after the restart, or the flag is already false and there is no restart. A timer
			// replaced by startTimer no longer equals _timer and is not restarted.
			lock (timer)
			{
				if (_continuousTestRunning && timer == _timer) timer.Start();
			}
		}

		private void stopTimer()
		{
			if (_timer == null) return;
			lock (_timer)
			{
				_timer.Stop();
			}
		}

		private void sendBatchForSecond()
		{
			// Backpressure: while more than 100 messages wait in the outbound queue, this tick
			// sends nothing, so the real rate drops below the chosen one.
			if (Msg.Qm.Out.Count > 100)
			{
				if (!this._notified)
				{
					OzLogger.Log(this.LogSource, LogLevel.Warning, "The requested speed is not handled by your system for the continuous test. The speed is reduced.");
					this._notified = true;
				}
				return;
			}
			// Fixed sender and recipient numbers; the text carries the chosen speed, for example
			// "_OZ_TEST_SEND_50".
			OzMessageDeliveryTask task = new OzMessageDeliveryTask(new OzMessage("1111111", "2222222", "_OZ_TEST_SEND_" + speed) { FromConnection = this.ID});
			Msg.Out(task, false);
		}
		#endregion

		#region Burst test
		/// <summary>
		/// Batch tab content: a title, a description, then the send buttons beside the three result
		/// labels.
		/// </summary>
		private OzGPC getTest_OneClick_Send()
		{
			OzGPC_List ret = new OzGPC_List();
			ret.Orientation = OzListItemType.Vertical;
			ret.CSS.Box.Padding = "10px";
			ret.CSSUpdate();

			createTitleAndDescription_Burst(ret);

			OzGPC_List root = new OzGPC_List();
			root.Orientation = OzListItemType.Horizontal;
			root.CSS.Box.PaddingLeft = "10px";
			root.CSSUpdate();
			root.Add(createTestButtons());
			root.Add(createTestLabels());
			ret.Add(root);
			return ret;
		}

		private void createTitleAndDescription_Burst(OzGPC_List ret)
		{
			OzGPC_SectionTitle title = new OzGPC_SectionTitle("Simulate one time traffic burst");
			ret.Add(title);

			OzGPC_Label desc = new OzGPC_Label("You may initiate a one time burst of SMS traffic with the following form. This feature is for performance testing. Make sure you don't send this traffice to a connection where you have to pay for messages. Making such an error can cause significant costs. Please note that for large amount of messages queuing can take a significant amount of time, so please be patient.");
			desc.CSS.Box.PaddingLeft = "10px";
			desc.CSS.Box.PaddingBottom = "20px";
			desc.CSSUpdate();
			ret.Add(desc);
		}

		private OzGPC createTestLabels()
		{
			// The labels are socket-linked, so their Socket.Refresh calls push new text to the
			// open page. They are recreated on each build, and the timing code writes to the
			// latest ones.
			_testStarted = new OzGPC_Label();
			_testStarted.SocketLinkEnabled = true;
			_testCompleted = new OzGPC_Label();
			_testCompleted.SocketLinkEnabled = true;
			_testResult = new OzGPC_Label();
			_testResult.SocketLinkEnabled = true;


			OzGPC_List ret = new OzGPC_List();
			ret.Add(_testStarted);
			ret.Add(_testCompleted);
			ret.Add(_testResult);
			return ret;
		}

		/// <summary>
		/// One button per message count, from 0 up to 2,000,000.
		/// </summary>
		private OzGPC createTestButtons()
		{
			OzGPC_List ret = new OzGPC_List { ItemDistance = "5px" };
			ret.Add(getTestButton(0));
			ret.Add(getTestButton(1));
			ret.Add(getTestButton(10));
			ret.Add(getTestButton(20));
			ret.Add(getTestButton(100));
			ret.Add(getTestButton(500));
			ret.Add(getTestButton(1000));
			ret.Add(getTestButton(10000));
			ret.Add(getTestButton(50000));
			ret.Add(getTestButton(100000));
			ret.Add(getTestButton(200000));
			ret.Add(getTestButton(500000));
			ret.Add(getTestButton(1000000));
			ret.Add(getTestButton(2000000));
			return ret;
		}

		private OzGPC getTestButton(int messageCount)
		{
			// The count is formatted with group separators, so 10000 gives "Send test (10,000)" in
			// the current culture. Counts below 10,000 are green, 10,000 to 100,000 are orange and
			// larger counts are red.
			OzGPC_Button ret = new OzGPC_Button("Send test (" + String.Format("{0:#,0}", messageCount) + ")");
			if (messageCount < 10000) ret.Class = "OzGreenControlButton OzControlButton";
			else if (messageCount <= 100000) ret.Class = "OzOrangeControlButton OzControlButton";
			else ret.Class = "OzRedControlButton OzControlButton";
			// Stores the count on the button, so the single shared JS_OnClick handler can tell
			// which button was clicked.
			ret.Tags.TryAdd("Count", messageCount);
			ret.JS.OnClick += JS_OnClick;
			return ret;
		}

		private void JS_OnClick(object sender, OzAjaxUpdateArgs e)
		{
			object oCount;
			(sender as OzGPC_Button).Tags.TryGetValue("Count", out oCount);
			// Unboxes the int stored under "Count" by getTestButton.
			int count = (int)oCount;
			runTest(count);
		}

		private void runTest(int count)
		{
			OzMessage m;
			// Count 0 sends one message whose text includes this tester's test ID, without
			// starting any timing.
			if (count == 0)
			{
				string testID = OzTests.GetTestID(this);
				m = new OzMessage("1111111", "2222222", "Test_" + testID);
			}
			else
			{
				// startQueuing runs before Msg.Out, so the queuing tick is recorded before any
				// submit marker can arrive.
				startQueuing(count);
				m = new OzMessage("1111111", "2222222", "_OZ_TEST_SEND_" + count);
			}
			Msg.Out(m);
		}

		int _testCount = 0;
		int _startQueuingTick;
		int _startSubmitTick;
		int _completedTick;
		OzGPC_Label _testStarted;
		OzGPC_Label _testCompleted;
		OzGPC_Label _testResult;

		private void startQueuing(int testCount)
		{
			// Timestamp with milliseconds, for example "Testing started with 1,000 messages at
			// 2000-01-01 12:00:00.000".
			string msg_started = "Testing started with " + String.Format("{0:#,0}", testCount) + " messages at " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
			OzLogger.Log(this.LogSource, LogLevel.Information, "* ", msg_started, false, false);
			_testStarted.Text = msg_started;
			_testStarted.Socket.Refresh();
			_testCompleted.Text = "";
			_testCompleted.Socket.Refresh();
			_testResult.Text = "";
			_testResult.Socket.Refresh();
			// Environment.TickCount is in milliseconds. All three ticks come from the same
			// counter, so their differences are elapsed milliseconds.
			_startQueuingTick = Environment.TickCount;
			_testCount = testCount;
		}

		/// <summary>
		/// Called when an accepted message text starts with "St", outside continuous mode.
		/// </summary>
		private void startSubmitTest()
		{
			_startSubmitTick = Environment.TickCount;
		}

		private string d(double number)
		{
			// Two decimals with group separators, for example 1234.5 gives "1,234.50".
			return String.Format("{0:#,0.00}", number);
		}

		private void evaluteTest()
		{
			// The completion tick is recorded even when no batch tab was built and the labels are
			// still null.
			_completedTick = Environment.TickCount;
			if (_testCompleted == null) return;
			_testCompleted.Text = "Finished at " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
			_testCompleted.Socket.Refresh();

			string result = calculateResult();
			// Converts the CRLF line breaks to HTML breaks for display in the label; the log gets
			// the plain text.
			_testResult.Text = result.Replace("\r\n", "<BR>\r\n");
			_testResult.Socket.Refresh();

			StringBuilder ret = new StringBuilder();
			ret.AppendLine("**********************************");
			ret.AppendLine("Test result at " + OzDateTime.NowMySQLString);
			ret.AppendLine("**********************************");
			ret.Append(result);
			OzLogger.Log(this.LogSource, LogLevel.Information, "* ", ret.ToString(), false, false);
        }

		private string calculateResult()
		{
			// Example: queuing starts at tick 0, submitting at 2000 and completion at 12000, with
			// 10000 messages. That gives queuing 2 s at 5,000.00 MPS, submit 10 s at 1,000.00 MPS
			// and total 12 s at 833.33 MPS. If two ticks are equal, the double division gives
			// Infinity or NaN instead of throwing.
			int ticksQueuing = _completedTick - _startQueuingTick;
			int ticksSubmitting = _completedTick - _startSubmitTick;
			int ticksQueue = ticksQueuing - ticksSubmitting;

			double sFull = ticksQueuing / 1000.0;
			double msFull = _testCount / sFull;

			double sQueue = ticksQueue / 1000.0;
			double msQueue = _testCount / sQueue;

			double sSubmit = ticksSubmitting / 1000.0;
			double msSubmit = _testCount / sSubmit;

			StringBuilder ret = new StringBuilder();
			ret.AppendLine("Sent: " + _testCount);
			ret.AppendLine("----------------------");
			ret.AppendLine("Started Queueing Tick: " + _startQueuingTick);
			ret.AppendLine("Started Submit Tick: " + _startSubmitTick);
			ret.AppendLine("Completed Tick: " + _completedTick);
			ret.AppendLine("----------------------");
			ret.AppendLine("Queuing Seconds: " + sQueue);
			ret.AppendLine("Queuing MPS: " + d(msQueue));
			ret.AppendLine("----------------------");
			ret.AppendLine("Submit Seconds: " + sSubmit);
			ret.AppendLine("Submit MPS: " + d(msSubmit));
			ret.AppendLine("----------------------");
			ret.AppendLine("Total Seconds: " + sFull);
			ret.AppendLine("Total MPS: " + d(msFull));
			return ret.ToString();
		}

		#endregion

		public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
		{
			// The two test tabs are appended after the tabs provided by the base class.
			List<OzProvidedTabPage> ret = base.GetTabs(r);
			ret.Add(createTab_TestCont());
			ret.Add(createTab_TestBatch());
			return ret;
		}

		public OzProvidedTabPage createTab_TestBatch()
		{
			OzGPC controls = getTest_OneClick_Send();
			OzProvidedTabPage ret = new OzProvidedTabPage("Batch", controls, "configure.svg", OzVisibility.VisibleOnCondition, "OzBlueControlButton OzControlButton", false);
			// Batch gets a lower Order value than Continuous, which uses -900.
			ret.Order = -1000;
			return ret;
		}

		public OzProvidedTabPage createTab_TestCont()
		{
			OzGPC controls = getTest_Continuous_Send();
			OzProvidedTabPage ret = new OzProvidedTabPage("Continuous", controls, "configure.svg", OzVisibility.VisibleOnCondition, "OzBlueControlButton OzControlButton", false);
			ret.Order = -900;
			return ret;
		}
		#endregion

		#region Task processing
		/// <summary>
		/// Incoming messages are consumed with no further action.
		/// </summary>
		public override OzProcResult In(OzMessageDeliveryTask task)
		{
			return OzProcResult.Processed;
        }

        public override void ProcessSubmitAccepted(OzMessageDeliveryTask task)
		{
			// Timing markers are only checked while no continuous test runs, so continuous traffic
			// cannot move the batch ticks. The base handler runs in both cases.
			if (!this._continuousTestRunning)
			{
				if (task.Message.Text.StartsWith("St"))
					startSubmitTest();
				if (task.Message.Text.StartsWith("Co"))
					evaluteTest();
			}
			base.ProcessSubmitAccepted(task);
		}
		#endregion
	} //end of class
} //end of namespace
