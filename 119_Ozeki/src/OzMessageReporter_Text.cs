/*
 * Writes report SQL to text files instead of running it on a server. executeOnDatabase appends
 * each command as one line to report_<period>.sql in the configured directory. The period part
 * comes from the ReportingPeriod setting, so a new file starts when the period rolls over. One
 * StreamWriter is kept open between writes, with a ".lock" file beside it while it is open. A
 * timer started in Connect checks every 5 seconds and closes the file after 10 seconds without
 * writes. Disconnect closes the file and stops the timer. fileAccessLock guards the writer, file
 * name and open flag, and it must exist before any write.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Threading;
using System.Runtime.Serialization;
using System.IO;

using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// Reporting connection which saves a message copy into an SQL txt file. The SQL script can be later imported in a mysql database.
    /// </summary>
    [OzA_NiceTypeName("SQL Txt Reporting", ShortName = "SQL Txt")]
    [OzA_Icon("Floppy_TypeIcon.svg", Mini16x16 = "Floppy_TypeIcon.svg")]
    [OzA_Description("The Text SQL reporting connection can be used to save a copy of each SMS message that goes through the system into an sql txt database file. This txt file can be later imported into MySQL databases.")]
    [OzA_FormHeader(DescriptionLabel = "Please setup your SQL Txt connection for reporting")]
    [DataContract(Name = "OzMessageReporter_Text", Namespace = "Ozeki")]
    public class OzMessageReporter_Text : OzMessageReporter_Database
    {
        #region Members specific to this class

        /// <summary>
        /// Idle check timer. It exists only between Connect and Disconnect.
        /// </summary>
        Timer t;
        object fileAccessLock;
        /// <summary>
        /// Path of the currently open report file; write compares it with the wanted name to detect
        /// a period change.
        /// </summary>
        string _fileName;
        StreamWriter w;
        /// <summary>
        /// True only while w is open on _fileName. A failed open or close leaves it false.
        /// </summary>
        bool opened;
        /// <summary>
        /// Environment.TickCount in milliseconds at the last write, read by checkFile.
        /// </summary>
        int lastActivity;

        #endregion Members specific to this class

        #region Configuration

        /// <summary>
        /// Initializes a new instance of the OzMessageReporter_Text class.
        /// </summary>
        public OzMessageReporter_Text()
        {
            Config.DB.ConnectionType = OzDatabaseConnectionType.Text;
            Config.DB.ConnectionDetails = new OzDatabaseConnStringGen_Text();
        }

        #endregion Configuration

        #region Session management

        /// <summary>
        /// Initializes this object.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            // The lock is created here rather than in the constructor so that it exists even when
            // the object comes from deserialization, which skips constructors.
            this.fileAccessLock = new object();

            // DBType is set to null because commands go to files, not to a database driver.
            Config.DBType = null;

            base.InitLoadedOrCreated(createAction);
        }

        void startTimer()
        {
            // The first check runs 5000 ms after start and then every 5000 ms. The instance is
            // passed as the state object.
            this.t = new System.Threading.Timer(checkFile, this, 5000, 5000);
        }

        void stopTimer()
        {
            // Disposes the timer and clears the field, so Connect can later create a new one.
            t.Dispose();
            t = null;
        }

        void checkFile(object stateInfo)
        {
            if (!opened)
            {
                return;
            }

            // Milliseconds since the last write. Example: a write at tick 1,000,000 and a check at
            // 1,007,000 gives 7000, so the file stays open; at 1,012,000 it closes. With a 5
            // second period, the file closes 10 to 15 seconds after the last write.
            if (Math.Abs(Environment.TickCount - this.lastActivity) < 10000)
            {
                //Recently active
                return;
            }

            closeFile();
        }

        #endregion Session management

        #region Items that help YourBase build web views

        /// <summary>
        /// Web view providing method.
        /// </summary>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            // The Configure and Events tabs are always shown. The help and keyword tabs are added
            // only when their builders return a page.
            List<OzProvidedTabPage> l = new List<OzProvidedTabPage>();

            l.Add(OzGPC_EntityDetails.createTab_Configure(this));
            l.Add(OzGPC_EntityDetails.createTab_Events(this));

            OzProvidedTabPage tabDoc = createHelp();
            if (tabDoc != null)
            {
                l.Add(tabDoc);
            }

            OzProvidedTabPage tabKeywords = createTabpage_HelpKeywords();
            if (tabKeywords != null)
            {
                l.Add(tabKeywords);
            }

            return l;
        }

        #endregion Items that help YourBase build web views

        #region Message Reporter features specific to this reporter

        /// <summary>
        /// Records an SQL command into an SQL txt file.
        /// </summary>
        protected override void executeOnDatabase(string SQLCommand)
        {
            // The whole write runs under fileAccessLock, so it cannot interleave with the timer
            // closing the file.
            lock (this.fileAccessLock)
            {
                try
                {
                    // Activity is stamped before writing, so the idle check does not close a file
                    // that is being written.
                    lastActivity = Environment.TickCount;

                    // Example: with ReportingPeriod Hour the name is report_yyMMddHH.sql, so each
                    // hour gets its own file in Dir.
                    string fileName = Path.Combine(this.Dir, "report_" + getDatePart() + ".sql");
                    // A trailing ';' is added so each line is a complete statement when the script
                    // is imported. A command that already ends with ';' is left as is.
                    if (!SQLCommand.EndsWith(";"))
                    {
                        SQLCommand = SQLCommand + ";";
                    }

                    write(fileName, SQLCommand);
                }
                catch (Exception e1)
                {
                    // Errors are logged with the directory and the SQL text and are not rethrown,
                    // so the caller continues.
                    OzLogger.Log(LogSource, LogLevel.Error, "Cannot save SQL into " + this.Dir + ". " + e1.Message + ". SQL:" + SQLCommand);
                }
            }
        }

        void write(string fileName, string SQLCommand)
        {
            // The file is reopened when the period has changed the name, or when the idle timer
            // has closed it.
            if (this._fileName != fileName || !opened)
            {
                closeFile();
                openFile(fileName);
            }

            // If openFile failed, it has already logged the error and this command is not written.
            if (!opened)
            {
                return;
            }

            w.WriteLine(SQLCommand);
        }

        void openFile(string fileName)
        {
            // Monitor locks are re-entrant, so this lock is also taken safely when called from
            // executeOnDatabase, which already holds it.
            lock (this.fileAccessLock)
            {
                if (opened)
                {
                    closeFile();
                }
                OzLogger.Log(LogSource, LogLevel.Trace, "Opening: " + fileName);
                try
                {
                    ZenbeNex.CreateDirIfNe(this.Dir);
                    // The ".lock" file marks the report as in use while it is open. closeFile
                    // deletes it.
                    File.WriteAllText(fileName + ".lock", "Lock");
                    // AppendText keeps existing content, so reopening within the same period
                    // continues the same file.
                    w = File.AppendText(fileName);
                    _fileName = fileName;
                    opened = true;
                }
                catch (Exception e1)
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "Could not open file for append: " + e1.Message);
                    opened = false;
                }
            }
        }

        void closeFile()
        {
            lock (this.fileAccessLock)
            {
                if (!opened)
                {
                    return;
                }
                // The flag is cleared first, so the reporter counts as closed even if closing or
                // deleting below throws.
                opened = false;
                if (w == null)
                {
                    return;
                }

                try
                {
                    // Closing flushes buffered lines to disk. The lock file is deleted after that.
                    w.Close();
                    File.Delete(this._fileName + ".lock");
                    _fileName = null;
                    w = null;
                }
                catch (Exception e1)
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "Could not open file for append: " + e1.Message);
                    opened = false;
                }
            }
        }

        string getDatePart()
        {
            DateTime now = OzDateTime.Now;
            // Without a Text config, a daily part in yyMMdd format is used.
            if (ConfigOfImpl == null)
            {
                return now.ToString("yyMMdd");
            }

            switch (ConfigOfImpl.ReportingPeriod)
            {
                case OzReportingPeriod.Minute:
                    return now.ToString("yyMMddHHmm");

                case OzReportingPeriod.FiveMinutes:
                    // Minutes are rounded down to the slot start. Example: minute 37 gives 37 / 5
                    // * 5 = 35, and minute 3 gives 0, padded to "00".
                    return now.ToString("yyMMddHH") + (now.Minute / 5 * 5).ToString().PadLeft(2, '0');

                case OzReportingPeriod.TenMinutes:
                    return now.ToString("yyMMddHH") + (now.Minute / 10 * 10).ToString().PadLeft(2, '0');

                case OzReportingPeriod.TwentyMinutes:
                    // Twenty minute slots start at minute 00, 20 or 40.
                    return now.ToString("yyMMddHH") + (now.Minute / 20 * 20).ToString().PadLeft(2, '0');

                case OzReportingPeriod.Hour:
                    return now.ToString("yyMMddHH");

                case OzReportingPeriod.TwoHours:
                    // Hours are rounded down in the same way. Example: hour 13 gives 13 / 2 * 2 =
                    // 12.
                    return now.ToString("yyMMdd") + (now.Hour / 2 * 2).ToString().PadLeft(2, '0');

                case OzReportingPeriod.FourHours:
                    return now.ToString("yyMMdd") + (now.Hour / 4 * 4).ToString().PadLeft(2, '0');

                case OzReportingPeriod.TwelveHours:
                    // Twelve hour slots give only 00 or 12.
                    return now.ToString("yyMMdd") + (now.Hour / 12 * 12).ToString().PadLeft(2, '0');

                case OzReportingPeriod.Day:
                    return now.ToString("yyMMdd");

                case OzReportingPeriod.Week:
                    // A two digit year followed by the unpadded week number, so week 7 adds "7"
                    // while week 23 adds "23".
                    return now.ToString("yy") + getWeekNumber();

                case OzReportingPeriod.Month:
                    return now.ToString("yyMM");

                default:
                    return now.ToString("yyMMdd");
            }
        }

        string getWeekNumber()
        {
            // Weeks start on Monday, and week 1 is the first week with at least four days in the
            // new year, counted by the current culture's calendar.
            return System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(DateTime.Now, System.Globalization.CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday).ToString();
        }

        #endregion Message Reporter features specific to this reporter

        #region Supporting connectivity

        /// <summary>
        /// Called when the account starts. Prepares the directory and starts the idle file check.
        /// </summary>
        public override void Connect()
        {
            OzLogger.Log(LogSource, LogLevel.Trace, "Using directory: " + Dir + ".");
            // The report directory is created up front so the first write does not have to create
            // it.
            ZenbeNex.CreateDirIfNe(this.Dir);
            startTimer();
        }

        /// <summary>
        /// Called when the account stops, to stop the database connection gracefully
        /// </summary>
        /// <param name="reason">The reason for disconnecting</param>
        public override void Disconnect(string reason = "")
        {
            // The open file is closed first, flushing it and removing its lock file, and then the
            // idle timer is stopped.
            closeFile();
            stopTimer();
        }

        #endregion Supporting connectivity

        #region Methods to modify when creating custom connection

        /// <summary>
        /// Not used in this connection.
        /// </summary>
        protected override void createDatabaseConnection()
        {
        }

        /// <summary>
        /// Not used in this connection.
        /// </summary>
        protected override void disposeDatabaseConnection()
        {
        }

        /// <summary>
        /// Overriden when the database connection can be completely customerized.
        /// </summary>
        public override OzConnectionState ConnectionState
        {
            get
            {
                // There is no server link, so the reporter counts as connected whenever
                // IsConfigured succeeds. That check also creates the directory.
                if (IsConfigured())
                {
                    return OzConnectionState.Connected;
                }
                else
                {
                    return OzConnectionState.Disconnected;
                }
            }
        }

        /// <summary>
        /// Overriden when the database connection can be completely customized.
        /// </summary>
        public override string ConnectionStateInfo
        {
            get
            {
                // No extra state text, since there is no server connection to describe.
                return "";
            }
        }

        #endregion Methods to modify when creating custom connection

        #region Supporting Properties

        OzDatabaseConnStringGen_Text ConfigOfImpl
        {
            get
            {
                // Gives null if any link in Config.DB.ConnectionDetails is missing or the
                // generator is not the Text one. Callers fall back to defaults in that case.
                if (Config == null || Config.DB == null || Config.DB.ConnectionDetails == null)
                {
                    return null;
                }
                return Config.DB.ConnectionDetails as OzDatabaseConnStringGen_Text;
            }
        }

        string Dir
        {
            get
            {
                // Gives an empty string when no Text config is present, which IsConfigured treats
                // as not configured.
                if (ConfigOfImpl == null)
                {
                    return "";
                }
                return ConfigOfImpl.Directory;
            }
        }

        #endregion Supporting Properties

        #region Supporting UI

        /// <summary>
        /// Checks if this connection type is properly configured
        /// </summary>
        protected override bool IsConfigured()
        {
            if (ConfigOfImpl == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(this.Dir))
            {
                return false;
            }
            // Creating the directory is a side effect of the check. The result reports whether the
            // directory exists afterwards.
            ZenbeNex.CreateDirIfNe(this.Dir);
            return System.IO.Directory.Exists(this.Dir);
        }

        #endregion Supporting UI

        #region Samples to help the client

        /// <summary>
        /// Returns a string that contains a sample database table to be used by this database connection.
        /// </summary>
        protected override string GetSampleTable()
        {
            string line;

            // Returns the same MySQL script as the ODBC reporter, since the text files are meant
            // to be imported into such a table.
            line = Environment.NewLine;
            line += "CREATE TABLE messagereport" + Environment.NewLine;
            line += "(" + Environment.NewLine;
            line += "    logid int not null auto_increment primary key," + Environment.NewLine;
            line += "    messageid varchar(64)," + Environment.NewLine;
            line += "    fromconnection varchar(64)," + Environment.NewLine;
            line += "    fromaddress varchar(64)," + Environment.NewLine;
            line += "    requestedconnection varchar(64)," + Environment.NewLine;
            line += "    toconnection varchar(64)," + Environment.NewLine;
            line += "    toaddress varchar(64)," + Environment.NewLine;
            line += "    messagetext varchar(1024)," + Environment.NewLine;
            line += "    route varchar(64)," + Environment.NewLine;
            line += "    datecreated datetime," + Environment.NewLine;
            line += "    datedeliverytoconnectionsuccess datetime," + Environment.NewLine;
            line += "    datedeliverytoconnectionfailed datetime," + Environment.NewLine;
            line += "    deliverytoconnectionreference varchar(256)," + Environment.NewLine;
            line += "    deliverytoconnectionstatusmessage varchar(1024)," + Environment.NewLine;
            line += "    datedeliverytorecipientsuccess datetime," + Environment.NewLine;
            line += "    datedeliverytorecipientfailed datetime," + Environment.NewLine;
            line += "    deliverytorecipientstatusmessage varchar(1024)," + Environment.NewLine;
            line += "    status varchar(64)," + Environment.NewLine;
            line += "    pducount int," + Environment.NewLine;
            line += "    INDEX(messageid)" + Environment.NewLine;
            line += ") charset = utf8;" + Environment.NewLine;

            return line;
        }

        #endregion Samples to help the client
    }
}
