/*
 * A tester user that runs load tests from two web tabs and measures them. A Batch button, or each
 * one-second tick of the Continuous timer, sends one '_OZ_TEST_SEND_<n>' command through Msg.Out.
 * The OzPowerTestIntercept power added in CreatePowers hands that command to OzTests, which turns
 * it into n generated messages framed by 'Started.' and 'Completed.' markers.
 * ProcessSubmitAccepted stamps ticks when those markers are accepted, and evaluteTest turns the
 * ticks into seconds and messages per second. The continuous state (_continuousTestRunning,
 * _timer, speed) is shared by the button handler, the timer callback and PerformDisconnect.
 */
using System;
using System.Text;

using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;
using OzA = Ozeki.OzAnnotation; 
namespace Ozeki
{
 
  [Serializable]
    [OzA_NiceTypeName("Tester user", ShortName = "TestUsr")]
    [OzA_Description("A tester user can be used to test the capacity of the system. You can send a set of test messages with one click and examine test results.", DescriptionTitle = "Testing", Order= 100000)]
    [OzA_TypeDescription(BaseType = true)]
    [OzA_Icon("OzIcon_postal_service/020-express.svg")]
    [DataContract(Name = "OzC_TesterUser", Namespace="Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "The tester user can be used to simulate traffic bursts or continuous traffic.", DisplayStyle = OzFormStyle.FullForm, ButtonType=OzButtonSet.None)] 
    public class OzC_TesterUser : OzC_Tester, IOzSMSApplication, IOzMonitored
    {
        public override String CreateName(Type t)
        {
            return OzManagedItem_NameMaker.CreateNameByType(t, this);
        }

        /// <summary>
        /// Serialized and bound to the Advanced tab checkbox; IsDeliveryReportRequested maps true
        /// to ReportOnly and false to None.
        /// </summary>
        [DataMember()]
        [OzA_Form("DeliveryReportRequest", TabPage= "Advanced", GroupBox = "Delivery reports", GroupBoxHidden = true, Description="Enable the following checkbox to request delivery reports", Label = "", LabelPosition= OzA.LabelPosition.After, After = "Request delivery reports")]
        public bool IsDeliveryReportRequest
        {
            get;
            set;
        }
 

        /// <summary>
        /// Unlike the base tester, this user writes its log to file.
        /// </summary>
        protected override bool IsLogToFile()
        {
            return true;
        }

        /// <summary>
        /// Kept in memory only, replacing whatever the base tester returns.
        /// </summary>
        public override OzPersistanceType IsPersistent()
        {
            return OzPersistanceType.Memory;
        }

        protected override void CreateDefaultConfig()
        {
            base.CreateDefaultConfig();

            Config.Cleanup.CleanupPolicy = OzCleanupModeType.CleanupAfter;
        }

        public override OzDeliveryReportMethod IsDeliveryReportRequested()
        {
            if (IsDeliveryReportRequest == true)
                return OzDeliveryReportMethod.ReportOnly;
            return OzDeliveryReportMethod.None;
        }

        protected override void PerformConnect()
        {            
            // The separator marks each connect in the log; the base then reports the connection as
            // connected at once.
            OzLogger.Log(LogSource, LogLevel.Normal, "----------------- Connect ----------------");



            base.PerformConnect();
        }

        protected override void PerformDisconnect()
        {
            // Clears the running flag and stops the timer before the base reports disconnection,
            // so a tick already in progress sees the flag and does not restart the timer.
            stopTestCont();

            base.PerformDisconnect();
        }

        #region IOzSMSApplicationEngine


        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            return OzProcResult.Accepted;
        }

        public override void ProcessSubmitAccepted(OzMessageDeliveryTask task)
        {
            // Marker checks are skipped while the continuous test runs. Each per-second command
            // produces its own Started and Completed markers, and those would overwrite the
            // timings of a batch test.
            if (!_continuousTestRunning)
            {
                // Any accepted text starting with 'St' (the 'Started. ' marker) stamps the submit
                // start. Any text starting with 'Co' (the 'Completed. ' marker) stamps completion
                // and publishes the result.
                if (task.Message.Text.StartsWith("St"))
                {
                    startSubmitTest();
                }

                if (task.Message.Text.StartsWith("Co"))
                {
                    evaluteTest();
                }
            }
            base.ProcessSubmitAccepted(task);
        }



        protected override void CreatePowers()
        {
            base.CreatePowers();
            this.CreatePower(typeof(OzPowerFolderListNice));

            // Registers the outgoing interceptor that recognizes the '_OZ_TEST_' commands sent by
            // both tabs; without it nothing expands those commands into test traffic.
            this.CreatePower(typeof(OzPowerTestIntercept));

            this.CreatePower(typeof(OzPowerDeliveryReports));

            this.CreatePower(typeof(OzPowerUninstall));
        }

        #endregion

        #region SMPP Test



        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            // Keeps the base tabs and appends Continuous and then Batch.
            List<OzProvidedTabPage> ret = base.GetTabs(r);
            ret.Add(createTab_TestCont());
            ret.Add(createTab_TestBatch());
            return ret;
        }

        #region Batch tab

        public OzProvidedTabPage createTab_TestBatch()
        {
            var test = getTest_OneClick_Send();

            var ret = new OzProvidedTabPage("Batch", test, "configure.svg", OzVisibility.VisibleOnCondition, "OzBlueControlButton OzControlButton", false);

            // Batch gets order -1000 and Continuous gets -900, so their relative position among
            // the pages is fixed.
            ret.Order = -1000;

            return ret;
        }

        #endregion

        #region cont test tab

        public OzProvidedTabPage createTab_TestCont()
        {
            var test = getTest_Continuous_Send();

            var ret = new OzProvidedTabPage("Continuous", test, "configure.svg", OzVisibility.VisibleOnCondition, "OzBlueControlButton OzControlButton", false);

            ret.Order = -900;

            return ret;
        }

        /// <summary>
        /// Builds the Continuous tab as a vertical list: a title and warning text, the speed form,
        /// and a footnote that defines MPS.
        /// </summary>
        private OzGPC getTest_Continuous_Send()
        {
            OzGPC_List ret = new OzGPC_List();
            ret.Orientation = OzListItemType.Vertical;
            ret.CSS.Box.Padding = "10px";
            ret.CSSUpdate();

            createTitleAndDescription_Continuous(ret);

            ret.Add(createContForm());

            OzGPC_Label label = new OzGPC_Label("*MPS = Messages per second");
            label.CSS.Box.PaddingLeft = "10px";
            label.CSSUpdate();
            ret.Add(label);

            return ret;
        }


        private void createTitleAndDescription_Continuous(OzGPC_List ret)
        {
            OzGPC_SectionTitle label = new OzGPC_SectionTitle("Simulate continuous traffic");
            ret.Add(label);

            OzGPC_Label dlabel = new OzGPC_Label("You may initiate a stream of continuous SMS traffic with the following form. " +
                                        "This feature is for performance testing. Make sure you don't send this traffice to a connection where you have to pay for messages. Making such an error can cause significant costs. " +
                                        "Please note that the selected speed is for outgoing traffic. If you have delivery reports coming in, the effective speed will be twice as the selected, since two messages are created for each request: the original message + the delivery report message." ); 
            dlabel.CSS.Box.PaddingLeft = "10px";
            dlabel.CSSUpdate();
            ret.Add(dlabel);
        }

        private OzGPC createContForm()
        {
            OzGPC_List ret = new OzGPC_List
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "10px",
                CSS = { Box = { PaddingTop = "25px", Padding = "10px", } }
            };

            ret.CSSUpdate();
            OzGPC_Label speedLabel = new OzGPC_Label("Speed:");
            speedLabel.CSS.Text.FontSize = "25px";
            speedLabel.CSSUpdate();
            ret.Add(speedLabel);

            OzGPC_ComboBox _comboRate = new OzGPC_ComboBox();
            // The options are messages per second; the chosen value becomes the count in each
            // one-second send command.
            _comboRate.AddOption("1");
            _comboRate.AddOption("5");
            _comboRate.AddOption("10");
            _comboRate.AddOption("25");
            _comboRate.AddOption("50");
            _comboRate.AddOption("75");
            _comboRate.AddOption("100");
            _comboRate.AddOption("150");
            _comboRate.AddOption("200");
            _comboRate.AddOption("250");
            _comboRate.AddOption("300");
            _comboRate.AddOption("400");
            _comboRate.AddOption("500");
            _comboRate.AddOption("1000");
            _comboRate.AddOption("1500");
            _comboRate.AddOption("2000");

            // Starts from the current speed (initially 1), so a rebuilt form shows the earlier
            // choice.
            _comboRate.Value = speed.ToString();
            _comboRate.OnInputValueChanged += _comboRate_OnInputValueChanged;

            ret.Add(_comboRate);

            OzGPC_Label speedLabelTail = new OzGPC_Label("MPS*");
            speedLabelTail.CSS.Text.FontSize = "25px";
            speedLabelTail.CSSUpdate();
            ret.Add(speedLabelTail);


            // The button is created once and reused on later builds. Its Start/Stop state
            // therefore survives a rebuild of the tab, and the click handler is attached only
            // once.
            if (_buttonCont == null)
            {
                _buttonCont = new OzGPC_Button("Start");
                displayStartButton();
                _buttonCont.JS.OnClick += continuousStartStop;
                _buttonCont.IsAutoDisposable = false;
            }

            ret.Add(_buttonCont);

            return ret;
        }

        private void _comboRate_OnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<string> e)
        {
            // Input that is not an integer is ignored and the previous speed stays in effect.
            if (!int.TryParse(e.Item, out var selSpeed))
            {
                return;
            }

            speed = selSpeed;
        }

        private void displayStartButton()
        {
            // Shows Stop in red while the test runs and Start in green otherwise; it is called
            // when the button is first made and after each toggle.
            if (_continuousTestRunning)
            {
                _buttonCont.Label = "Stop";
                _buttonCont.Class = "OzRedControlButton OzControlButton";
                _buttonCont.Refresh();
            }
            else
            {
                _buttonCont.Label = "Start";
                _buttonCont.Class = "OzGreenControlButton OzControlButton";
                _buttonCont.Refresh();
            }
        }

        private void continuousStartStop(object sender, OzAjaxUpdateArgs e)
        {
            if (!_continuousTestRunning)
            {
                startTestCont();
            }
            else
            {
                stopTestCont();
            }

            displayStartButton();
        }

        private void startTestCont()
        {
            // Guards against a double start: a running test is stopped first, so its timer is not
            // left ticking beside the new one.
            if (_continuousTestRunning)
            {
                stopTestCont();
            }
            _continuousTestRunning = true;
            startTimer();

        }

        private void stopTestCont()
        {
            // Calling stop when nothing runs does nothing.
            if (!_continuousTestRunning)
                return;
            _continuousTestRunning = false;
            stopTimer();
        }

        private void startTimer()
        {
            // A new timer is created on each start. Older timers find they are no longer _timer in
            // their callback and do not restart.
            _timer = new System.Timers.Timer(1000);

            _timer.Elapsed += _timer_Elapsed;

            _timer.Start();
        }


        private OzGPC_Button _buttonCont;
        private System.Timers.Timer _timer;
        private bool _continuousTestRunning;
        /// <summary>
        /// Messages per second for the continuous test; each timer tick reads it anew, so a change
        /// takes effect on the next second.
        /// </summary>
        int speed = 1;
        /// <summary>
        /// Set once the queue-full warning has been logged. It is never reset in this class, so the
        /// warning appears only once per instance.
        /// </summary>
        private bool _notified;
        private OzGPC_Label _testStarted;
        private OzGPC_Label _testCompleted;
        private OzGPC_Label _testResult;
        private int _testCount;
        /// <summary>
        /// Environment.TickCount stamps: startQueuing sets this, the Started marker sets the submit
        /// stamp, and the Completed marker sets the completion stamp.
        /// </summary>
        private int _startQueuingTick;
        private int _startSubmitTick;
        private int _completedTick;

        private void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            var timer = (System.Timers.Timer)sender;
            // The timer is stopped while the second's command is sent, so ticks cannot overlap
            // even when sending takes longer than a second.
            timer.Stop();
            sendBatchForSecond();
            if (_continuousTestRunning && timer == _timer)
            {
                timer.Start();
                // Rechecked after Start to catch a stop, or a new timer, that happened between the
                // first check and the restart.
                if (!_continuousTestRunning || timer != _timer)
                    timer.Stop();
            }
        }

        private void stopTimer()
        {
            // No timer exists until the first start.
            if (_timer == null)
                return;

            _timer.Stop();
        }

        private void sendBatchForSecond()
        {
            // Backpressure: with more than 100 items in the outgoing queue, this second's command
            // is skipped, so the real rate falls below the chosen speed. For example, at 2000 MPS
            // a tick that finds 150 queued items sends nothing.
            if (Msg.Qm.Out.Count > 100)
            {
                if (!_notified)
                {
                    OzLogger.Log(LogSource, LogLevel.Warning, "The requested speed is not handled by your system for the continuous test. The speed is reduced.");
                    _notified = true;
                }

                return;
            }

            // One command per second, with the speed as its suffix; OzTests expands
            // '_OZ_TEST_SEND_50' into 50 messages plus the two markers.
            string message = "_OZ_TEST_SEND_" + speed.ToString();

            // OzTests copies this from address and connection into every generated message, but
            // gives each one a random to address.
            OzMessage msg = new OzMessage("1111111", "2222222", message);
            msg.FromConnection = this.ID;

            var task = new OzMessageDeliveryTask(msg);
            Msg.Out(task);
        }

        #endregion

        #region SMPP_BatchSend


        /// <summary>
        /// Builds the Batch tab: a title and warning, then a horizontal block with the count
        /// buttons on the left and the result labels on the right.
        /// </summary>
        private OzGPC getTest_OneClick_Send()
        {
            OzGPC_List ret = new OzGPC_List();
            ret.Orientation = OzListItemType.Vertical;
            ret.CSS.Box.Padding = "10px";
            ret.CSSUpdate();

            createTitleAndDescription_Burst(ret);

            OzGPC_List block = new OzGPC_List();
            block.Orientation = OzListItemType.Horizontal;
            block.CSS.Box.PaddingLeft = "10px";
            block.CSSUpdate();

            // Buttons
            block.Add(createTestButtons());

            // Start /Complete
            block.Add(createTestLabels());

            ret.Add(block);

            return ret;
        }
        #endregion

        private void createTitleAndDescription_Burst(OzGPC_List ret)
        {
            OzGPC_SectionTitle label = new OzGPC_SectionTitle("Simulate one time traffic burst");
            ret.Add(label);

            OzGPC_Label dlabel = new OzGPC_Label("You may initiate a one time burst of SMS traffic with the following form. " +
                                                  "This feature is for performance testing. Make sure you don't send this traffice to a connection where you have to pay for messages. Making such an error can cause significant costs. " +
                                                  "Please note that for large amount of messages queuing can take a significant amount of time, so please be patient.");
            dlabel.CSS.Box.PaddingLeft = "10px";
            dlabel.CSS.Box.PaddingBottom = "20px";
            dlabel.CSSUpdate();
            ret.Add(dlabel);
        }

        private OzGPC createTestLabels()
        {
            // New labels replace the fields on every build, so the socket updates from
            // startQueuing and evaluteTest go to the most recently built tab.
            _testStarted = new OzGPC_Label() ;
            _testStarted.SocketLinkEnabled = true;
            _testCompleted = new OzGPC_Label() ;
            _testCompleted.SocketLinkEnabled = true;
            _testResult = new OzGPC_Label() ;
            _testResult.SocketLinkEnabled = true;

            OzGPC_List timers = new OzGPC_List();
            timers.Add(_testStarted);
            timers.Add(_testCompleted);
            timers.Add(_testResult);



            return timers;
        }

        private OzGPC createTestButtons()
        {
            OzGPC_List lstButtons = new OzGPC_List();
            lstButtons.ItemDistance = "5px";

            // Counts run from 0 to 2,000,000; 0 sends one identified test message instead of a
            // batch.
            lstButtons.Add(this.getTestButton(0));
            lstButtons.Add(this.getTestButton(1));
            lstButtons.Add(this.getTestButton(10));
            lstButtons.Add(this.getTestButton(20));
            lstButtons.Add(this.getTestButton(100));
            lstButtons.Add(this.getTestButton(500));
            lstButtons.Add(this.getTestButton(1000));
            lstButtons.Add(this.getTestButton(10000));
            lstButtons.Add(this.getTestButton(50000));
            lstButtons.Add(this.getTestButton(100000));
            lstButtons.Add(this.getTestButton(200000));
            lstButtons.Add(this.getTestButton(500000));
            lstButtons.Add(this.getTestButton(1000000));
            lstButtons.Add(this.getTestButton(2000000));
            return lstButtons;
        }



        private OzGPC_Button getTestButton(int messageCount)
        {
            // '{0:#,0}' adds digit grouping, so 10000 is shown as '10,000' under a culture that
            // uses commas.
            OzGPC_Button button = new OzGPC_Button("Send test (" + String.Format("{0:#,0}", messageCount) + ")");
            // Below 10,000 is green, 10,000 through 100,000 is orange, and anything larger is red;
            // for example, 100000 is orange and 200000 is red.
            if (messageCount < 10000)
                button.Class = "OzGreenControlButton OzControlButton";
            else if (messageCount <= 100000)
                button.Class = "OzOrangeControlButton OzControlButton";
            else
                button.Class = "OzRedControlButton OzControlButton";

            // The count travels with the button and is read back in JS_OnClick, so one handler
            // serves every button.
            button.Tags.TryAdd("Count", messageCount);
            button.JS.OnClick += JS_OnClick;
            return button;
        }

        private void JS_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            var sbutton = sender as OzGPC_Button;
            sbutton.Tags.TryGetValue("Count", out var otype); //It must exist
            // The tag always holds the boxed int set by getTestButton, so the unboxing cast
            // matches.
            int count = (int)otype;
            runTest(count);
        }

        private void runTest(int count)
        {
            OzMessage msg;
            if (count == 0)
            {
                // Sends a single 'Test_<n>' message numbered by GetTestID. The labels and ticks
                // are left alone, and PerformTest does not treat this text as a command.
                string tURL = OzTests.GetTestID(this);

                msg = new OzMessage("1111111", "2222222", "Test_" + tURL);
            }
            else
            {
                // The labels are reset and the queuing tick stamped before the command goes out,
                // so the measured total includes creating and queuing the messages.
                startQueuing(count);
                msg = new OzMessage("1111111", "2222222", "_OZ_TEST_SEND_" + count.ToString());
            }

            Msg.Out(msg);
        }

        private void startQueuing(int testCount)
        {
            string tstarted = "Testing started with " + String.Format("{0:#,0}", testCount) + " messages at " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            OzLogger.Log(LogSource, LogLevel.Normal, "* ", tstarted);

            _testStarted.Text = tstarted;
            _testStarted.Socket.Refresh();

            _testCompleted.Text = "";
            _testCompleted.Socket.Refresh();

            _testResult.DangerousHtml = "";
            _testResult.Socket.Refresh();

            // This start tick is the baseline for both the total time and the queuing time in
            // calculateResult.
            _startQueuingTick = Environment.TickCount;
            _testCount = testCount;
        }

        private void startSubmitTest()
        {
            // Called for each accepted marker starting with 'St'. In a run of several batches,
            // each batch's Started marker moves this stamp again.
            _startSubmitTick = Environment.TickCount;

        }

        private void evaluteTest()
        {
            // The completion is stamped first. The method then returns early if the Batch tab was
            // never built, because the result labels exist only after createTestLabels.
            _completedTick = Environment.TickCount;

            if (_testCompleted == null)
                return;

            _testCompleted.Text = "Finished at " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            _testCompleted.Socket.Refresh();

            string result = calculateResult();
            // The text is HTML-encoded before each CRLF becomes <BR>, so the inserted line breaks
            // are the only markup that reaches the label.
            string htmlResult = System.Web.HttpUtility.HtmlEncode( result);
            htmlResult = htmlResult.Replace("\r\n", "<BR>\r\n");

            _testResult.DangerousHtml = htmlResult;
            _testResult.Socket.Refresh();

            StringBuilder output = new StringBuilder();
            output.AppendLine("**********************************");
            output.AppendLine("Test result at " + OzDateTime.NowMySQLString);
            output.AppendLine("**********************************");
            output.Append(result);

            OzLogger.Log(LogSource, LogLevel.Normal, "* ", output.ToString());


        }

        private string calculateResult()
        {
            // The total span runs from the queuing stamp and the submit span from the Started
            // marker; their difference is the time spent before submission began. For example,
            // ticks 1000, 3000 and 8000 with 10,000 messages give a total of 7 s (1,428.57 MPS),
            // queuing of 2 s (5,000.00) and submit of 5 s (2,000.00).
            int queuingTicks = _completedTick - _startQueuingTick;
            int submiTicks = _completedTick - _startSubmitTick;
            int acceptQueuingTicks = queuingTicks - submiTicks;

            double totalSecs = queuingTicks / 1000.0;
            // Double division means a zero span gives Infinity instead of throwing.
            double totalMessagesPerSecs = _testCount / totalSecs;

            double queuingSecs = acceptQueuingTicks / 1000.0;
            double queuingMessagesPerSecs = _testCount / queuingSecs;

            double submitSecs = submiTicks / 1000.0;
            double submitMessagesPerSecs = _testCount / submitSecs;

            StringBuilder output = new StringBuilder();
            output.AppendLine("Sent: " + _testCount.ToString());
            output.AppendLine("----------------------");
            output.AppendLine("Started Queueing Tick: " + _startQueuingTick.ToString());
            output.AppendLine("Started Submit Tick: " + _startSubmitTick.ToString());
            output.AppendLine("Completed Tick: " + _completedTick.ToString());
            output.AppendLine("----------------------");
            output.AppendLine("Queuing Seconds: " + queuingSecs.ToString());
            output.AppendLine("Queuing MPS: " + cleanUP(queuingMessagesPerSecs));
            output.AppendLine("----------------------");
            output.AppendLine("Submit Seconds: " + submitSecs.ToString());
            output.AppendLine("Submit MPS: " + cleanUP(submitMessagesPerSecs));
            output.AppendLine("----------------------");
            output.AppendLine("Total Seconds: " + totalSecs.ToString());
            output.AppendLine("Total MPS: " + cleanUP(totalMessagesPerSecs));
            return output.ToString();
        }

        private string cleanUP(double number)
        {
            // Two decimals with digit grouping, for example '1,428.57'.
            return String.Format("{0:#,0.00}", number);
        }

        #endregion
    }
}
