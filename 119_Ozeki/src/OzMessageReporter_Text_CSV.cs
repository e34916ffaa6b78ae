using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
 
namespace Ozeki
{
    /// <summary>
    /// CSV reporting for message list
    /// </summary>
    /// <seealso cref="OzMessageReporter" />
    [OzA_NiceTypeName("CSV Reporting", ShortName = "Csv")]
    [OzA_Icon("Floppy_TypeIcon.svg",Mini16x16 = "Floppy_TypeIcon.svg")]
    [OzA_Description("The Message List reporting can be used to save a copy of each message that goes through the system into a csv file.")]
    [OzA_FormHeader(DescriptionLabel = "Please setup your file location")]
    [DataContract(Name = "OzMessageReporter_Text_CSV", Namespace = "Ozeki")]
    public class OzMessageReporter_Text_CSV : OzMessageReporter
    {
        /// <summary>
        /// The configuration object for the CSV reporter connection
        /// </summary>
        [DataMember]
        public OzConfig_Reporter_Text_CSV _config;
        
        /// <summary>
        /// The item counter
        /// </summary>
        int counter;

        /// <summary>
        /// The file access locking object
        /// </summary>
        private Object fileAccessLock;

        /// <summary>
        /// The name of the currently opened file
        /// </summary>
        private string _fileName;

        /// <summary>
        /// The writer of the currently opened file
        /// </summary>
        private StreamWriter _writer;

        /// <summary>
        /// Whether a file is opened for writing
        /// </summary>
        private bool opened;

        /// <summary>
        /// The tick count of the last write
        /// </summary>
        private int lastActivity;

        #region Message Reporting Dispatchers
        /// <inheritdoc />
        protected override void PerformMessageCreated(OzMessageDeliveryTask task, OzC source)
        {
            
        }

        /// <inheritdoc />
        protected override void PerformMessageForwardedByEngine(OzMessageDeliveryTask task, OzC source, OzC destination)
        {
        }

        /// <inheritdoc />
        protected override void PerformMessageSubmitted( OzMessageDeliveryTask task, OzSubmitReport submitReport, OzC creatorConnection, OzC throughConnection )
        {
            // Submitted and submit-failed events write the same row layout; the status column
            // tells them apart.
            string reportRow = createEntry(task, submitReport, creatorConnection, throughConnection);
            writeMessage(reportRow);
        }

        /// <inheritdoc />
        protected override void PerformMessageSubmitFailed( OzMessageDeliveryTask task, OzSubmitReport submitReport, OzC creatorConnection, OzC throughConnection )
        {
            string reportRow = createEntry(task, submitReport, creatorConnection, throughConnection);
            writeMessage(reportRow);
        }

        /// <summary>
        /// Connection has delivered the message
        /// </summary>
        /// <param name="taskID">ID of the Task</param>
        /// <param name="deliveryReport">Delivery report</param>
        /// <param name="creatorConnection">Connection that created the task</param>
        /// <param name="throughConnection">Connection that submitted the report</param>
        /// <seealso cref="Ozeki.OzMessageReporter"/>
        protected override void PerformMessageDelivered( string taskID, OzDeliveryReport deliveryReport, OzC creatorConnection, OzC throughConnection )
        {
        }
        
        /// <summary>
        /// Connection has failed delivering the message
        /// </summary>
        /// <param name="taskID">ID of the task</param>
        /// <param name="deliveryReport">Delivery report</param>
        /// <param name="creatorConnection">Connection that created the task</param>
        /// <param name="throughConnection">Connection that submitted the report</param>
        /// <seealso cref="Ozeki.OzMessageReporter"/>
        protected override void PerformMessageDeliveryFailed( string taskID, OzDeliveryReport deliveryReport, OzC creatorConnection, OzC throughConnection )
        {
        }
        #endregion

        #region Data Insertion
        /// <summary>
        /// Creates a CSV row from the task.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="submitReport">The <see cref="OzSubmitReport"/> recevied.</param>
        /// <param name="creatorConnection">The creator connection.</param>
        /// <param name="throughConnection">The through connection.</param>
        private string createEntry( OzMessageDeliveryTask task, OzSubmitReport submitReport, OzC creatorConnection, OzC throughConnection )
        {
            // The field separator comes from the configured ItemSeparator; the current culture's
            // list separator is used only when none is configured.
            string listSeparator = string.IsNullOrEmpty(Config.ItemSeparator) ? CultureInfo.CurrentCulture.TextInfo.ListSeparator : Config.ItemSeparator;
            string sep = "\"" + listSeparator + "\"";
            var res = new StringBuilder();
            res.Append('"');
            // Row number within the current file. It restarts at 1 every time a file is opened,
            // including a reopen after an idle close, and it is incremented outside the file lock.
            res.Append(counter++); // Counter -- must have counter 
            res.Append(sep);
            // Millisecond timestamp with a fixed pattern, for example 2024-03-05 14:07:09.123.
            res.Append(task.Message.CreateDate.ToString("yyyy-MM-dd HH:mm:ss.fff")); // Date + time
            res.Append(sep);
            res.Append(addSlashes(task.Message.FromAddress)); // From
            res.Append(sep);
            res.Append(addSlashes(task.Message.ToAddress)); // To
            res.Append(sep);
            res.Append(addSlashes(task.Message.Text)); // Content
            res.Append(sep);
            // Throws if either connection is null; the exception is logged by the dispatcher and
            // the row is dropped.
            res.Append(addSlashes(creatorConnection.ID)); // CreatorConnection ID
            res.Append(sep);
            res.Append(addSlashes(throughConnection.ID)); // Submitted through this Connection ID
            res.Append(sep);
            res.Append(addSlashes(OzSubmitReport.ToStringSubmitStatus( submitReport.SubmitStatus )));
            res.Append(sep);
            res.Append(getPduCount(task)); // Pdu Count
            res.Append('"');

            return res.ToString();
        }

        /// <summary>
        /// Escapes the slashes.
        /// </summary>
        /// <param name="s">The string.</param>
        private string addSlashes(string s)
        {
            // Doubles quotes, so a"b becomes a""b. A null input throws.
            return s.Replace("\"","\"\"");
        }

        /// <summary>
        /// Gets the count of the PDu. If the tag is empty then by default, try to place 1.
        /// </summary>
        /// <param name="task">The task.</param>
        private string getPduCount(OzMessageDeliveryTask task)
        {
            string s = task.Message.Tags.GetTag("PduCount");
            if (string.IsNullOrEmpty(s))
            {
                // A missing PduCount tag is written as 1.
                return "1";
            }
            return s;
        }
        #endregion

        #region General
        /// <summary>
        /// Gets the directory of the CSV file
        /// If the directory property is empty return an
        /// empty string.
        /// </summary>
        /// <value>
        /// The directory.
        /// </value>
        private string Dir
        {
            get
            {
                // The Config getter creates a default when it is null, so this branch does not
                // run.
                if (Config == null) return "";

                return Config.Directory;
            }
        }

        /// <summary>
        /// Determines whether this CSV reporting instance is configured.
        /// </summary>
        /// <returns>True if the configuration settings are all valid.</returns>
        protected override bool IsConfigured()
        {
            if (Config == null) return false;
            if (String.IsNullOrEmpty(Dir)) return false;
            // If the folder does not exist, try to create it before returning the result
            ZenbeNex.CreateDirIfNe(Dir);
            return Directory.Exists(Dir);
        }
        #endregion

        #region CSV CreatorConnection Member
        
        /// <summary>
        /// Gets the connection mode.
        /// </summary>
        public OzConnectionMode ConnectionMode { get { return OzConnectionMode.Client; } }

        /// <summary>
        /// The configuration object
        /// </summary>
        [OzA_Form("MessageReporterConfig")]
        public OzConfig_Reporter_Text_CSV Config
        {
            get
            {
                if (_config == null )
                {
                    _config = new OzConfig_Reporter_Text_CSV();
                } 
                return _config;
            }
            set
            {
                _config = value;
            }
        }

        #endregion

        #region Update, Init and Construct
        /// <summary>
        /// Restarts the reporting when the settings are updated,
        /// so a modified setting is applied automatically.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        /// <c>true</c> if the update event is handled, <c>false</c> otherwise.
        /// </returns>
        protected override bool HandleOnUpdated(OzUpdateEventType type)
        {
            if (type == OzUpdateEventType.Updated)
            {
                // Calls Connect and Disconnect directly, bypassing the connected flag. The base
                // method that runs afterwards disconnects and connects again through that flag.
                Disconnect();
                Connect();
            }

            return base.HandleOnUpdated(type);
        }

        /// <summary>
        /// Starts reporting into the configured directory.
        /// </summary>
        public override void Connect()
        {
            OzLogger.Log( LogSource, LogLevel.Info, "Using directory: " + Dir + "." );
            ZenbeNex.CreateDirIfNe(Dir);
            // Each Connect call creates a new timer and overwrites the previous reference.
            startTimer();
        }

        /// <summary>
        /// Stops reporting and closes the open file.
        /// </summary>
        public override void Disconnect(string reason = "")
        {
            closeFile();
            stopTimer();
        }
        #endregion

        #region Writing to files

        /// <summary>
        /// Writes the message row into the correct file.
        /// </summary>
        /// <param name="message">The message.</param>
        protected void writeMessage(string message)
        {
            lock(fileAccessLock)
            {
                try
                {
                    // Records the time of the write for the idle check in checkFile.
                    lastActivity = Environment.TickCount;
                    // The file name changes when the period changes, for example report_240305.csv
                    // for daily files; write reopens the file when this name differs from the open
                    // one.
                    string fileName = Path.Combine(Dir, "report_" + getDatePart() + ".csv");
                    write(fileName, message);
                }
                catch(Exception e)
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "Cannot save SQL into " + Dir + ". " + e.Message + ". Msg:" + message);
                }
            }
        }

        private void write(String fileName, String msg)
        {
            // The file is reopened when the period rolls over or after an idle close.
            if (_fileName != fileName || !opened)
            {
                closeFile();
                openFile(fileName);
            }

            // If the open failed, the row is dropped here; the error has already been logged by
            // openFile.
            if (!opened) return;
            _writer.WriteLine(msg);
        }

        /// <summary>
        /// Opens the SMSMessage stream for writing. It open stream for the given file name.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        private void openFile(String fileName)
        {
            lock(fileAccessLock)
            {
                if (opened)
                {
                    closeFile();
                }

                OzLogger.Log(LogSource, LogLevel.Info, "Opening: " + fileName);

                try
                {
                    ZenbeNex.CreateDirIfNe(Dir);
                    // Make a lock file
                    System.IO.File.WriteAllText(fileName + ".lock", "Lock");
                    // Appends to the file, so reopening it in the same period keeps the earlier
                    // rows.
                    _writer = File.AppendText(fileName);
                    _fileName = fileName;
                    opened = true;
                    counter = 1;
                }
                catch(Exception e)
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "Could not open file for append: " + e.Message);
                    opened = false;
                }
            }
        }

        /// <summary>
        /// Closes the SMSMessage streams.
        /// </summary>
        private void closeFile()
        {
            lock(fileAccessLock)
            {
                if (!opened) return;

                // The flag is cleared before closing. If the close fails, the writer and file name
                // are kept, so the next write reopens the file.
                opened = false;

                if( _writer != null )
                {
                    try
                    {
                        _writer.Close();
                        System.IO.File.Delete(_fileName + ".lock");
                        _fileName = null;
                        _writer = null;
                    }
                    catch(Exception e)
                    {
                        OzLogger.Log(LogSource, LogLevel.Error, "Could not open file for append: " + e.Message);
                        opened = false;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the date part used to create new files.
        /// </summary>
        /// <returns></returns>
        private string getDatePart()
        {
            DateTime now = OzDateTime.Now;

            if( Config == null )
            {
                return now.ToString("yyMMdd");
            }

            switch( Config.ReportingPeriod )
            {
                case OzReportingPeriod.Minute:
                    return now.ToString("yyMMddHHmm");
                case OzReportingPeriod.FiveMinutes:
                    // Rounds down to the period start and pads to two digits, for example minute
                    // 37 gives 35 and the name 2403051435.
                    return now.ToString("yyMMddHH") + (now.Minute / 5 * 5).ToString().PadLeft(2, '0');
                case OzReportingPeriod.TenMinutes:
                    return now.ToString("yyMMddHH") + (now.Minute / 10 * 10).ToString().PadLeft(2, '0');
                case OzReportingPeriod.TwentyMinutes:
                    return now.ToString("yyMMddHH") + (now.Minute / 20 * 20).ToString().PadLeft(2, '0');
                case OzReportingPeriod.Hour:
                    return now.ToString("yyMMddHH");
                case OzReportingPeriod.TwoHours:
                    // Hour 13 gives 12, so the name is 24030512.
                    return now.ToString("yyMMdd") + (now.Hour / 2 * 2).ToString().PadLeft(2, '0');
                case OzReportingPeriod.FourHours:
                    return now.ToString("yyMMdd") + (now.Hour / 4 * 4).ToString().PadLeft(2, '0');
                case OzReportingPeriod.TwelveHours:
                    return now.ToString("yyMMdd") + (now.Hour / 12 * 12).ToString().PadLeft(2, '0');
                case OzReportingPeriod.Day:
                    return now.ToString("yyMMdd");
                case OzReportingPeriod.Week:
                    // Without padding, week 5 gives 245 and week 12 gives 2412. The year comes
                    // from yy, while the week number comes from the current culture's calendar
                    // using ISO-like rules.
                    return now.ToString("yy") + getWeekNumber();
                case OzReportingPeriod.Month:
                    return now.ToString("yyMM");
                default:
                    return now.ToString("yyMMdd");
            }
        }

        /// <summary>
        /// Gets the week number for the agiven or current year.
        /// </summary>
        /// <returns>The week number</returns>
        private string getWeekNumber()
        {
            return CultureInfo.CurrentCulture.Calendar.GetWeekOfYear( DateTime.Now, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday ).ToString();
        }
        #endregion

        #region GetTabs
        /// <summary>
        /// Gets the tabbed pages.
        /// </summary>
        /// <param name="r">The request.</param>
        /// <returns></returns>
        /// <seealso cref="Ozeki.OzMessageReporter"/>
        public override List<OzProvidedTabPage> GetTabs( OzHttpRequestParams r ){
            
	        return new List<OzProvidedTabPage>{
                    OzGPC_EntityDetails.createTab_Configure( this ),
                    OzGPC_EntityDetails.createTab_Events( this ),
		        };
		}
        #endregion

        #region For Writing to the Database
        /// <summary>
        /// Initializes a new instance of the <see cref="OzMessageReporter_Text_CSV"/> class.
        /// </summary>
        public OzMessageReporter_Text_CSV()
        {
        }

        #region Init
        /// <inheritdoc />
        protected override void InitLoadedOrCreated( OzCreateAction createAction )
        {
            // The lock object is created here rather than at declaration, presumably because
            // deserialized objects skip field initializers; writeMessage would fail on a null lock
            // if this did not run.
            fileAccessLock = new Object();

            base.InitLoadedOrCreated( createAction );
        }
        #endregion

        private Timer _checkTimer;
        #region Table Check
        /// <summary>
        /// Starts the timer 
        /// </summary>
        private void startTimer()
        {
            // Checks for idleness every 5 seconds, starting 5 seconds after Connect.
            _checkTimer = new Timer(checkFile, this, 5000, 5000);
        }

        private void stopTimer()
        {
            _checkTimer?.Dispose();
            _checkTimer = null;
        }

        private void checkFile(object stateInfo)
        {
            if (!opened)
            {
                return;
            }

            // The file is closed after 10 seconds without a write. Math.Abs keeps the check
            // working when TickCount wraps past its maximum and turns negative.
            if (Math.Abs(Environment.TickCount - lastActivity) < 10000)
            {
                return;
            }
            
            closeFile();
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Type selector for the message reporting engines.
    /// </summary>
    /// <seealso cref="Ozeki.OzTypeSelector_Reg{Ozeki.OzMessageReporter}" />
    [OzA_FormHeader( DescriptionLabel = "Please select the reporting engine to use" )]
    public class OzGPC_TypeSelector_MessageReporter : OzTypeSelector_Reg<OzMessageReporter>
    {
    }

    [DataContract]
    public class OzConfig_Reporter_Text_CSV : OzDatabaseConnectionStringGenerator
    {
        /// <summary>
        /// Gets or sets the directory where the .csv files are created.
        /// </summary>
        /// <value>
        /// The directory.
        /// </value>
        [DataMember]
        [OzA_Form("Directory", GroupBox = "Directory", TabPage = "General", Description = "Please specify the directory where the .csv files should be created", Popup = "Select the directory where you wish to save your txt files", Label = "Directory")]
        public string Directory { get; set; }

        /// <summary>
        /// Gets or sets the period after which a new file is created.
        /// </summary>
        /// <value>
        /// The reporting period.
        /// </value>
        [DataMember]
        [OzA_Form("NewFile", GroupBox = "Directory", TabPage = "General", Popup = "An independent .csv file will be created for the selected period", Label = "Period")]
        public OzReportingPeriod ReportingPeriod { get; set; }

        [DataMember]
        [OzA_Form("ItemSeparator", GroupBox = "Directory", TabPage = "General", Type = typeof(OzGPC_TextBox), CSSStyle = "width:20px", Popup = "The separator character used to separate items in the list", Label = "Separator")]
        public string ItemSeparator { get; set; }

        public OzConfig_Reporter_Text_CSV()
        {
            // Default folder, daily files and a semicolon separator for a new configuration.
            Directory = @"C:\Ozeki\Reporting_CSV";
            ReportingPeriod = OzReportingPeriod.Day;
            ItemSeparator = ";";
        }

        public override string MakeConnectionString()
        {
            ZenbeNex.CreateDirIfNe(Directory);
            return Directory;
        }
    }

    /// <summary>
    /// Database connection string generator for .Net Text Data Provider
    /// </summary>
    /// <seealso cref="Ozeki.OzDatabaseConnectionStringGenerator" />
    [DataContract]
    public class OzDatabaseConnStringGen_Text : OzDatabaseConnectionStringGenerator
    {
        /// <summary>
        /// Gets or sets the directory for the reporter .txt files
        /// </summary>
        /// <value>
        /// The directory.
        /// </value>
        [DataMember]
        [OzA_Form("Directory", Popup = "Select the directory where you wish to save your SQL txt files", Label = "Directory")]
        public string Directory { get; set; }

        [DataMember]
        [OzA_Form("NewFile", Popup = "An independent .sql file will be created for the selected period", Label = "Period")]
        public OzReportingPeriod ReportingPeriod { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OzDatabaseConnStringGen_Text"/> class.
        /// Default connection string for text reporter
        /// </summary>
        public OzDatabaseConnStringGen_Text()
        {
            Directory = @"C:\Ozeki\Reporting_SQL";
            ReportingPeriod = OzReportingPeriod.Day;
        }

        /// <inheritdoc />
        public override string MakeConnectionString()
        {
            ZenbeNex.CreateDirIfNe(Directory);
            return Directory;
        }
    }
}
