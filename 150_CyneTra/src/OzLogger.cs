/*
 * Writes log lines to a rotating UTF-16 text file and keeps the newest lines in a small in-memory
 * cache. Public calls such as Log, PrintTable, SetHeader and Stop only post messages; OnMessage
 * later handles them by appending, closing, setting the rotation header or copying the cache into
 * a caller's StringBuilder. Init must run first, because it loads the settings, builds Filename
 * and opens the writer. Once more than LogLinesBeforeCheckSize lines have been written since the
 * last check, the file size is checked, and an oversized file is shifted into numbered backups,
 * optionally zipped, and reopened empty. Consecutive messages that match apart from their date
 * prefix are collapsed into one line with a repeat count.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using ozSupportedHttp;

namespace CyneTra
{
    public class OzLogger : OzThreadModule
    {
        /// <summary>
        /// Selects how ReadLogCache renders cached lines: Html replaces '&lt;' with "&amp;lt;",
        /// while Text copies each line unchanged.
        /// </summary>
        private enum LogFormat
        {
            Html = 1,
            Text
        }

        private const int WM_LOG_BASE = 4000;
        /// <summary>
        /// Message ids posted to this module and dispatched in OnMessage; any id without a case
        /// there goes to the base handler.
        /// </summary>
        public const int WM_LOG_ADD = 4195;
        public const int WM_LOG_LISTLATEST = 4196;
        public const int WM_LOG_CLOSE = 4197;
        public const int WM_LOG_READ_LOGCACHE_TOHTML = 4198;
        public const int WM_LOG_READ_LOGCACHE = 4199;

        public const int WM_LOG_SETHEADER = 4204;

        /// <summary>
        /// When true, Log prefixes every physical line with the current time and " - ". When false,
        /// the message is posted as prefix plus text, with no line-break normalisation.
        /// </summary>
        public bool LogDate { get; set; } = true;
        public bool LogToConsole;
        public OnLogWriteType OnLogWrite;

        /// <summary>
        /// Writer and size probe for the open log file; OpenLogFile sets both to null before
        /// opening, so after a failed open both stay null.
        /// </summary>
        private StreamWriter sw;
        private FileInfo fi;

        private readonly string productname = "";
        private readonly string productversion = "";
        private readonly string osversion = "";

        private readonly string fn = "";
        public string Filename { get; private set; } = "";
        /// <summary>
        /// Always fn plus ".txt", even when Init used fn unchanged as a full path.
        /// </summary>
        public string ShortFilename => this.fn + ".txt";

        public string LogDirectory;

        /// <summary>
        /// LogMaxFileSize is in kilobytes and is multiplied by 1024 before it is compared with the
        /// file length; LogHistoryCount is the number of numbered backups kept.
        /// </summary>
        public int LogMaxFileSize;
        public int LogHistoryCount;
        public int LogLinesBeforeCheckSize;
        public bool ZipRotatedFiles { get; private set; }

        public int DefaultLogMaxFileSize = 8000; // kB
        public int DefaultLogHistoryCount = 8;
        public int DefaultLogLinesBeforeCheckSize = 20;
        /// <summary>
        /// The large starting value makes the first LogToFile call exceed LogLinesBeforeCheckSize,
        /// unless the threshold is set higher. This forces a size check, and rotation if needed,
        /// before the first line is written.
        /// </summary>
        private int writtenLines = 2147473647;

        /// <summary>
        /// The last line handled by LogToFile and the count of later lines that matched it; a count
        /// above zero means those repeats are still waiting to be written.
        /// </summary>
        private string lastLogMsg = "";
        private int lastLogCount;
        private const int LogCacheSize = 100; //when modifing make sure that last logcahe entry is duplicated so it can be overwritten by the repeat count if neccesary
        /// <summary>
        /// Holds the newest log lines, at most LogCacheSize of them, each ending with
        /// CyneTraStrings.Eol. Old entries are dropped from the front, and an entry for a repeated
        /// line is replaced in place at the end.
        /// </summary>
        private readonly ArrayList logCache = new ArrayList();

        /// <summary>
        /// Extra text set through WM_LOG_SETHEADER and written by FlushHeader after each rotation.
        /// </summary>
        private string logFileHeader = "";


        public OzErrorLog Error;

        /// <summary>
        /// Reads the OS version string once here so that the start and rotation headers can reuse
        /// it.
        /// </summary>
        public OzLogger(string productName, string productVersion, string fn) : base("Logger: " + fn)
        {
            this.productname = productName;
            this.productversion = productVersion;
            this.osversion = CyneTraWindows.OzGetOsVersion(true);
            this.fn = fn;
            this.Error = new OzErrorLog(this);
        }

        public void Init(ozHashtable settings)
        {
            // Settings must be loaded first, because the path building below depends on
            // LogDirectory.
            Configure(settings);

            // Both slash styles become CyneTraStrings.FileSep, so a setting written with either
            // separator gives one consistent path.
            LogDirectory = LogDirectory.Replace("\\", CyneTraStrings.FileSep).Replace("/", CyneTraStrings.FileSep);
            // A letter followed by a colon anywhere in fn, as in "C:", marks fn as a full path. It
            // is then used as the file name unchanged, with no directory and no ".txt" added.
            Regex re = new Regex("[A-Za-z][:]");
            if (re.Match(this.fn).Success)
                Filename = this.fn;
            else
                Filename = LogDirectory + CyneTraStrings.FileSep + this.fn + ".txt";

            //
            // Step 2. create log directory if required
            //
            if (!CyneTraWindows.OzCreateDirIfNe(LogDirectory, out string outStr))
            {
                // A failure here stops the message loop, but the open below is still attempted.
                LogEvent("Unable to create directory '" + LogDirectory + "'. " + outStr, EventLogEntryType.Error, 11);
                Stopped = true;
            }

            //
            // Step 3. open log file
            //
            OpenLogFile(Filename, true);
            // This line is posted through the normal queue, so it is written only once the module
            // processes its messages.
            Log("Logging started. (" + productname + ") " + productversion + " - running on: " + osversion);
        }

        private void Configure(ozHashtable settings)
        {
            string paramMessage = string.Empty;
            // The message is supplied only to satisfy the ref parameter; its contents are not read
            // afterwards.
            Configure(settings, ref paramMessage);
        }

        private void Configure(ozHashtable settings, ref string errorStr)
        {
            if (errorStr == null)
                errorStr = "";

            OzValueProperties item;

            // Each setting is read from the table through OzValueValidator, with the
            // second-to-last argument giving the check to apply. The fifth argument is the
            // fallback: the exe's Logs folder here, and the Default fields below.
            item = OzValueValidator.CheckValue(this, "LogDirectory", settings, null, CyneTraWindows.OzExeDir() + "Logs", true, true, false, OzValueValidator.ValueCheckGeneral, false);
            LogDirectory = item.GetStringParamValue;

            // The single bound 0 is shared by the three integer checks. LogHistoryCount uses the
            // GreaterEqual check, while the other two use Greater.
            ArrayList limits = new ArrayList { 0 };
            item = OzValueValidator.CheckValue(this, "LogMaxFileSize", settings, limits, DefaultLogMaxFileSize, true, true, false, OzValueValidator.ValueCheckBypassInt32Greater, true);
            LogMaxFileSize = item.GetInt32ParamValue;

            item = OzValueValidator.CheckValue(this, "LogHistoryCount", settings, limits, DefaultLogHistoryCount, true, true, false, OzValueValidator.ValueCheckBypassInt32GreaterEqual, true);
            LogHistoryCount = item.GetInt32ParamValue;

            item = OzValueValidator.CheckValue(this, "LogLinesBeforeCheckSize", settings, limits, DefaultLogLinesBeforeCheckSize, true, true, false, OzValueValidator.ValueCheckBypassInt32Greater, true);
            LogLinesBeforeCheckSize = item.GetInt32ParamValue;

            item = OzValueValidator.CheckValueOnOffOn(this, "ZipRotatedFiles", settings, null);
            ZipRotatedFiles = item.GetBoolParamValue;
        }

        public void Log(string logmessage)
        {
            Log("", logmessage);
        }

        public void Log(string prefix, string logmessage)
        {
            // NUL characters become spaces before posting, so they never reach the file or the
            // cache.
            if (LogDate)
                PostMessage(this, OzLogger.WM_LOG_ADD, AddDateFormat(prefix, logmessage.Replace('\0', ' ')), null, false);
            else
                PostMessage(this, OzLogger.WM_LOG_ADD, prefix + logmessage.Replace('\0', ' '), null, false);
        }

        private static string AddDateFormat(string prefix, string logmessage)
        {
            // Every line of a multi-line message gets the same timestamp, taken once here.
            string date = CyneTra.OzDateTimeLazy.NowString;
            // Every kind of line break is first turned into a placeholder and then into
            // Environment.NewLine. This keeps a CRLF pair from being counted as two breaks; for
            // example, "a\r\nb\nc" becomes three lines.
            logmessage = logmessage.Replace(Environment.NewLine, "__NL__");
            logmessage = logmessage.Replace('\r'.ToString(), "__NL__");
            logmessage = logmessage.Replace('\n'.ToString(), "__NL__");
            logmessage = logmessage.Replace("__NL__", Environment.NewLine);
            // Trailing break characters are trimmed, and each remaining break is followed by a new
            // date and prefix. With date D and prefix "<- ", the text "a\nb\n" becomes "D - <- a",
            // a newline, then "D - <- b".
            logmessage = logmessage.TrimEnd(Environment.NewLine.ToCharArray()).Replace(Environment.NewLine, Environment.NewLine + date + " - " + prefix);

            return date + " - " + prefix + logmessage;
        }

        public void LogReadLogCacheToHtml(StringBuilder messageParam1, int? messageParam2 = -1)
        {
            // A null or negative limit returns the whole cache; otherwise only the last
            // messageParam2 entries are appended.
            if (messageParam2 == null || messageParam2 < 0)
            {
                //no limit specified
                ReadLogCache(OzLogger.LogFormat.Html, messageParam1);
                return;
            }

            ReadLogCache(OzLogger.LogFormat.Html, messageParam1, (int)messageParam2);
        }

        //*****************************************************
        //
        // Messages
        //
        protected override void OnMessage(OzThreadMessage threadMessage)
        {
            switch (threadMessage.MessageId)
            {
                case OzLogger.WM_LOG_ADD:
                    // All file and cache changes happen inside these handlers, so the writer and
                    // the cache are touched only where posted messages are processed.
                    LogToFile((string)threadMessage.MessageParam1);
                    break;

                case OzLogger.WM_LOG_CLOSE:
                    Close();
                    break;

                case OzLogger.WM_LOG_SETHEADER:
                    logFileHeader = (string)threadMessage.MessageParam1;
                    break;
                case OzLogger.WM_LOG_READ_LOGCACHE_TOHTML:
                    // MessageParam2 must be a boxed int here; null or another type makes the
                    // unboxing cast throw.
                    LogReadLogCacheToHtml((StringBuilder)threadMessage.MessageParam1, (int)threadMessage.MessageParam2);
                    break;
                case OzLogger.WM_LOG_READ_LOGCACHE:
                    StringBuilder tmp = (StringBuilder)threadMessage.MessageParam1;
                    int maxlines = (int)threadMessage.MessageParam2;
                    LogReadLogCache(tmp, maxlines);
                    break;
                default:
                    base.OnMessage(threadMessage);
                    break;
            }
        }

        private void LogToFile(String msg)
        {
            try
            {
                // The size is checked before the line is written, so a file can grow past the
                // limit by up to LogLinesBeforeCheckSize lines before it is rotated.
                if (this.writtenLines > LogLinesBeforeCheckSize)
                {
                    CheckFileSizeAndRotate();
                    this.writtenLines = 0;
                }

                // Lines are compared without their date prefix, so the same text logged at
                // different times counts as a repeat.
                int msgResult = CompareWoDate(this.lastLogMsg, msg);
                if (msgResult == 0)
                {
                    // A repeat is not written to the file yet. The newest copy, with its own date,
                    // replaces lastLogMsg. The first repeat adds a cache entry, and later repeats
                    // overwrite that entry with the running count. For example, A, A, A leaves "A"
                    // and then "A(Repeated 2 times)" in the cache, while the file holds only the
                    // first A.
                    this.lastLogCount++;
                    this.lastLogMsg = msg;
                    if (this.lastLogCount > 1)
                        UpdateLogCache(this.lastLogMsg + "(Repeated " + this.lastLogCount + " times)" + CyneTraStrings.Eol, true);
                    if (this.lastLogCount == 1)
                        UpdateLogCache(this.lastLogMsg + CyneTraStrings.Eol);
                }
                else
                {
                    // When a different line arrives, pending repeats are flushed first. One repeat
                    // is written as the plain line, and more are written once as "line(Repeated n
                    // times)", which also replaces the running-count cache entry.
                    if (this.lastLogCount > 1)
                    {
                        string repeatedMsg = "" + this.lastLogMsg + "(Repeated " + this.lastLogCount + " times)";
                        if (this.LogToConsole)
                            Console.WriteLine(repeatedMsg);
                        if (this.OnLogWrite != null)
                            this.OnLogWrite(repeatedMsg);

                        this.sw.WriteLine(repeatedMsg);
                        this.sw.Flush();
                        this.writtenLines++;
                        UpdateLogCache(repeatedMsg + CyneTraStrings.Eol, true);
                    }
                    else if (this.lastLogCount == 1)
                    {
                        if (this.LogToConsole)
                            Console.WriteLine(this.lastLogMsg);
                        if (this.OnLogWrite != null)
                            this.OnLogWrite(this.lastLogMsg);

                        this.sw.WriteLine(this.lastLogMsg);
                        this.sw.Flush();
                        this.writtenLines++;
                        UpdateLogCache(this.lastLogMsg + CyneTraStrings.Eol, true);
                    }

                    if (this.LogToConsole)
                        Console.WriteLine(msg);
                    if (this.OnLogWrite != null)
                        this.OnLogWrite(msg);
                    // After a successful write the repeat state is reset, so the line just written
                    // becomes the reference for the next comparison.
                    if (this.sw != null)
                    {
                        this.sw.WriteLine(msg);
                        UpdateLogCache(msg + CyneTraStrings.Eol);
                        this.sw.Flush();
                        this.writtenLines++;
                        this.lastLogCount = 0;
                        this.lastLogMsg = msg;
                        return;
                    }
                    // Reached only when no writer is open: the loop is stopped and Close is
                    // called.
                    LogEvent("Cannot write file: " + this.Filename + Environment.NewLine + "File is not opened.", EventLogEntryType.Error, 20);
                    base.Stopped = true;
                    Close();
                }
            }
            catch (Exception ex)
            {
                // Any I/O exception during a write stops the message loop and closes the writer,
                // so later posted lines are not written.
                LogEvent("Cannot write file: " + this.Filename + Environment.NewLine + ex, EventLogEntryType.Error, 20);
                base.Stopped = true;
                Close();
            }
        }

        private static int CompareWoDate(string s1, string s2)
        {
            // Each string is cut after its first " - ", which is where AddDateFormat ends the
            // date. For example, "10:00 - <- x" and "10:05 - <- x" both reduce to "<- x" and
            // compare as 0. A string without " - " is compared whole.
            var s1_date_pos = s1.IndexOf(" - ");
            var s2_date_pos = s2.IndexOf(" - ");
            if (s1_date_pos != -1 && s2_date_pos != -1)
                return s1.Substring(s1.IndexOf(" - ") + 3).CompareTo(s2.Substring(s2.IndexOf(" - ") + 3));
            else if (s2_date_pos != -1)
                return s1.CompareTo(s2.Substring(s2.IndexOf(" - ") + 3));
            else if (s1_date_pos != -1)
                return s1.Substring(s1.IndexOf(" - ") + 3).CompareTo(s2);
            return s1.CompareTo(s2);
        }

        //
        // Helper functions
        //
        //
        // Check the file size of the current log file and rotate the logs if necessary
        //
        private void CheckFileSizeAndRotate()
        {
            // With no open file, Init runs again with an empty settings table, which means default
            // settings, a new path and a fresh open. If the file still cannot be opened, the check
            // is skipped.
            if (this.fi == null)
                Init(new ozHashtable());

            if (this.fi == null)
                return; // something gone wrong with the file

            this.fi.Refresh();
            // The default of 8000 kB allows up to 8,192,000 bytes before rotation.
            if (this.fi.Length <= LogMaxFileSize * 1024) return; // no need to rotate the file

            // The writer is closed first to release its handle on the file, so that RotateLogs can
            // zip and move it.
            Close();
            RotateLogs(ZipRotatedFiles);
            FlushHeader();
        }

        private void FlushHeader()
        {
            String logheader;
            // The rotation header always starts with the product and OS line, followed by any text
            // set through SetHeader. It is dated like a normal line when LogDate is set.
            logheader = "Rotated log file. (" + this.productname + " " + this.productversion
                + " - running on: " + this.osversion + ")" + Environment.NewLine + this.logFileHeader;
            if (string.IsNullOrEmpty(logheader))
                return;
            // Write errors are ignored here, for example when the reopen after rotation failed and
            // sw is null.
            try
            {
                this.sw.WriteLine(LogDate ? AddDateFormat("", logheader) : logheader);
                this.sw.Flush();
            }
            catch (Exception)
            {
            }
        }

        //
        // Rotate the logs.
        // For example, assume we have: logname = LogXX.txt (XX the language and txt the extension)
        //                              logs = LogXX.txt, LogXX.txt.1

        // then rotateLogs will create: LogXX.txt, LogXX.txt.1, LogXX.txt.2
        //
        private void RotateLogs(bool useZip)
        {
            // Trace with LogHistoryCount 3 and no zip. Filename.3 is deleted, .2 moves to .3, .1
            // moves to .2, and the live file moves to .1 before it is reopened empty. With zip,
            // each plain backup is first packed into a .zip and the plain copy deleted, so the
            // backups end up as .zip files.
            var zip = useZip ? ".zip" : "";
            var file = this.Filename + "." + LogHistoryCount + zip;
            if (File.Exists(file))
                DeleteFile(file); // delete the last log if it exists
            // The loop runs from the oldest slot down to 1, so every target slot is cleared before
            // the next older file moves into it, and no backup is overwritten by a move.
            for (int i = LogHistoryCount - 1; i > 0; i--)
            {
                var source = this.Filename + "." + i;
                if (useZip && File.Exists(source))
                {
                    try
                    {
                        Zip(source);
                        DeleteFile(source);
                    }
                    catch (Exception)
                    {
                    }
                }
                var target = this.Filename + "." + (i + 1);
                if (File.Exists(target))
                    DeleteFile(target); // delete the target if it exists
                if (File.Exists(target + ".zip"))
                    DeleteFile(target + ".zip"); // delete the target if it exists
                if (File.Exists(source))
                    MoveFile(source, target); //move the current log to a backup
                if (File.Exists(source + ".zip"))
                    MoveFile(source + ".zip", target + ".zip"); //move the current log to a backup
            }
            // If zipping the live file fails, zip becomes empty and the plain file is moved
            // instead. Zip has already removed the partial archive.
            if (useZip)
            {
                try
                {
                    Zip(this.Filename);
                }
                catch (Exception)
                {
                    zip = ""; // keep the plain file as the backup
                }
            }
            // With LogHistoryCount 0 nothing is moved. When zipping, the plain live file also
            // stays in place. The reopen below uses append false, so the live file is truncated in
            // either case.
            if (LogHistoryCount > 0)
                MoveFile(this.Filename + zip, this.Filename + ".1" + zip); //move the current log to a backup
            // The new writer starts an empty file, and CheckFileSizeAndRotate then writes the
            // rotation header into it.
            OpenLogFile(this.Filename, false);
        }

        /// <summary>
        /// On failure the partial archive is removed and the error is passed to the caller, which
        /// then keeps the plain file.
        /// </summary>
        private static void Zip(string fileName)
        {
            try
            {
                // The archive holds one Deflate entry named after the file, without its directory,
                // for example "Log.txt.1" in "Log.txt.1.zip".
                using (ZipStorer zipFile = ZipStorer.Create(fileName + ".zip", ""))
                {
                    var fi = new FileInfo(fileName);
                    zipFile.AddFile(ZipStorer.Compression.Deflate, fileName, fi.Name, string.Empty);
                }
            }
            catch (Exception)
            {
                File.Delete(fileName + ".zip");
                throw;
            }
        }

        //*****************************************************
        //
        // Log file handling and other helper functions
        //
        //


        //
        // Close the logfile
        //
        public override void Stop()
        {
            // The final line is posted before the close request, so, with messages handled in
            // posting order, it reaches the file before the writer is closed.
            Log("Logging stopped.");
            PostMessage(this, OzLogger.WM_LOG_CLOSE, null, null, false);
            base.Stop();
        }

        //
        // Open the log file.
        //
        private void OpenLogFile(string newFilename, bool append)
        {
            this.sw = null;
            this.fi = null;
            try
            {
                // The file is written as UTF-16 (Encoding.Unicode). append is true at start-up, to
                // continue an existing log, and false after rotation, to start a new one.
                this.sw = new StreamWriter(newFilename, append, Encoding.Unicode);
                this.fi = new FileInfo(newFilename);
            }
            catch (Exception e)
            {
                // On failure both sw and fi stay null, which the next size check and write detect.
                LogEvent("Cannot open file: " + newFilename + Environment.NewLine + e, EventLogEntryType.Error, 10);
                base.Stopped = true;
            }
        }

        // Close() *****************************************************
        //
        // parameters :
        // returns    : void
        //
        // close log file
        //
        public void Close()
        {
            try
            {
                // Closing does not reset sw to null, so a later write to the closed writer throws,
                // and LogToFile handles that by stopping the loop.
                if (this.sw != null)
                {
                    this.sw.Close();
                    return;
                }
                LogEvent("Cannot close file: " + this.Filename + Environment.NewLine + "File is not opened.", EventLogEntryType.Error, 30);
            }
            catch (Exception e)
            {
                LogEvent("Cannot close file: " + this.Filename + Environment.NewLine + e, EventLogEntryType.Error, 30);
                base.Stopped = true;
            }
        }

        private void DeleteFile(string filename)
        {
            try
            {
                File.Delete(filename);
            }
            catch (Exception e)
            {
                LogEvent("Cannot delete file: " + filename + Environment.NewLine + e, EventLogEntryType.Error, 40);
                base.Stopped = true;
            }
        }

        private void MoveFile(string filename1, string filename2)
        {
            try
            {
                File.Move(filename1, filename2);
            }
            catch (Exception e)
            {
                LogEvent(string.Concat("Cannot move file: ", filename1, " to ", filename2, Environment.NewLine, e), EventLogEntryType.Error, 50);
                base.Stopped = true;
            }
        }

        //*****************************************************
        //
        // Thread implementation
        //
        //


        //
        // Process that handle the WM_LOG_ADDENTRY events
        //
        protected override void Execute()
        {
            // The loop keeps calling GetMessages until a handler or a failure sets Stopped.
            // ModuleStarted and ModuleStopped are signalled around the loop for the base module's
            // start and stop logic.
            Stopped = false;

            try
            {
                ModuleStarted.Set();
            }
            catch (Exception e)
            {
                LogEvent("Logger/execute/moduleStarted.Set : FAILURE" + Environment.NewLine + e, EventLogEntryType.Error, 58);
                base.Stopped = true;
            }

            while (!Stopped)
            {
                try
                {
                    GetMessages();
                }
                catch (Exception e)
                {
                    LogEvent("Logger/execute/getMessage : FAILURE" + Environment.NewLine + e, EventLogEntryType.Error, 60);
                    base.Stopped = true;
                }
            }

            try
            {
                ModuleStopped.Set();
            }
            catch (Exception e)
            {
                LogEvent("Logger/execute/moduleStopped.Set : FAILURE" + Environment.NewLine + e, EventLogEntryType.Error, 59);
                base.Stopped = true;
            }
        }

        public void LogEvent(string msg, EventLogEntryType eletype, int id)
        {
        }


        /// <summary>
        /// The table text is dated with DateTime.Now, not with AddDateFormat, and is posted
        /// straight as WM_LOG_ADD, so the date is added even when LogDate is false. The title and
        /// each table line get their own date prefix.
        /// </summary>
        public void PrintTableDiff(string title, ozHashtable newtable, ozHashtable oldtable)
        {
            try
            {
                OzDisplayTable target = new OzDisplayTable();
                target.FromHashtableDiffWithoutLoc(newtable, oldtable);
                StringBuilder sb = new StringBuilder("");
                target.Print(sb);
                PostMessage(this, OzLogger.WM_LOG_ADD, DateTime.Now + " - " + title + Environment.NewLine + DateTime.Now + " - " + sb.ToString().TrimEnd(CyneTraStrings.Eol.ToCharArray()).Replace(CyneTraStrings.Eol, Environment.NewLine + DateTime.Now + " - "), null, false);
            }
            catch (Exception e)
            {
                LogEvent("Logger/printTable : FAILURE" + Environment.NewLine + e, EventLogEntryType.Error, 57);
                base.Stopped = true;
            }
        }

        public void PrintTable(string title, ozHashtable table, bool locationinfo)
        {
            try
            {
                OzDisplayTable target = new OzDisplayTable();
                // locationinfo selects whether the hashtable's location details are included in
                // the printed table.
                if (locationinfo)
                    target.FromHashtable(table);
                else
                    target.FromHashtableWithoutLoc(table);
                StringBuilder sb = new StringBuilder("");
                target.Print(sb);
                PostMessage(this, OzLogger.WM_LOG_ADD, DateTime.Now + " - " + title + Environment.NewLine + DateTime.Now + " - " + sb.ToString().TrimEnd(CyneTraStrings.Eol.ToCharArray()).Replace(CyneTraStrings.Eol, Environment.NewLine + DateTime.Now + " - "), null, false);
            }
            catch (Exception e)
            {
                LogEvent("Logger/printTable : FAILURE" + Environment.NewLine + e, EventLogEntryType.Error, 57);
                base.Stopped = true;
            }
        }

        public void Reconfigure(ozHashtable preferences)
        {
            // The settings are reloaded, but the file path and the open writer stay unchanged; a
            // new LogMaxFileSize or LogHistoryCount takes effect at the next size check.
            Configure(preferences);
        }

        public void LogHttpRequest(ozSupportedHttpListenerContext context)
        {
            StringBuilder stringBuilder = new StringBuilder();
            LogHttpRequest(context, stringBuilder);
        }

        public void LogHttpRequest(ozSupportedHttpListenerContext context, StringBuilder log)
        {
            string text = "";
            // The body is read to the end and, if not empty, written back with the position reset
            // to 0. Setting Position requires a seekable stream; otherwise it throws.
            if (context.Request.InputStream != Stream.Null)
            {
                text = new StreamReader(context.Request.InputStream).ReadToEnd();
                if (text.Length > 0)
                {
                    context.Request.InputStream.Position = 0L;
                    new StreamWriter(context.Request.InputStream).Write(text);
                    context.Request.InputStream.Position = 0L;
                }
            }
            LogHttpRequest(context, log, text);
        }

        public void LogHttpRequest(ozSupportedHttpListenerContext context, StringBuilder log, string postQueryString)
        {
            // The caller's builder is cleared and reused for each entry. "<- " marks traffic
            // received and "-> " marks traffic sent.
            log.Remove(0, log.Length);
            log.Append("HTTP request received from " + ((context.Request.RemoteEndPoint != null) ? context.Request.RemoteEndPoint.ToString() : null) + Environment.NewLine);
            Log(log.ToString());
            log.Append(context.Request.HttpMethod + " " + context.Request.RawUrl + " HTTP/" + ((context.Request.ProtocolVersion != null) ? context.Request.ProtocolVersion.ToString() : null) + Environment.NewLine);
            log.Append(context.Request.Headers.ToString());
            if (log.Length > 0)
                Log("<- ", log.ToString());
            log.Remove(0, log.Length);
            // User-Agent and the posted body go in a separate entry, which is skipped when both
            // are empty.
            if (!string.IsNullOrEmpty(context.Request.UserAgent))
                log.Append("User-Agent: " + context.Request.UserAgent + Environment.NewLine);
            if (postQueryString != "")
                log.Append(Environment.NewLine + postQueryString);
            if (log.Length > 0)
                Log("<- ", log.ToString());
        }

        public void LogHttpResponse(ozSupportedHttpListenerContext context, StringBuilder log, string responsemsg)
        {
            log.Remove(0, log.Length);
            log.Append("Returning HTTP response to " + ((context.Request.RemoteEndPoint != null) ? context.Request.RemoteEndPoint.ToString() : null) + Environment.NewLine);
            Log(log.ToString());
            log.Append("HTTP/" + ((context.Response.ProtocolVersion != null) ? context.Response.ProtocolVersion.ToString() : null) + " " + context.Response.StatusCode + " " + context.Response.StatusDescription + Environment.NewLine);
            log.Append(context.Response.Headers.ToString());
            Log("-> ", log.ToString());
            log.Remove(0, log.Length);
            // The Date line is generated here from the current time in RFC 1123 format ("R"), not
            // read from the response headers.
            log.Append("Date: " + DateTime.Now.ToUniversalTime().ToString("R") + Environment.NewLine);
            log.Append(responsemsg);
            Log("-> ", log.ToString());
        }

        public void LogHttpRequest(HttpWebRequest request, StringBuilder log, string postData, string postQueryString)
        {
            log.Remove(0, log.Length);
            // For an outgoing request only the path and query of the URI are logged; postData is
            // appended directly after the headers.
            log.Append(request.Method + " " + request.RequestUri.PathAndQuery + " HTTP/" + ((request.ProtocolVersion != null) ? request.ProtocolVersion.ToString() : null) + Environment.NewLine);
            log.Append(request.Headers.ToString());
            log.Append(postData);
            Log("-> ", log.ToString());
            log.Remove(0, log.Length);
            if (postQueryString != "")
                log.Append(Environment.NewLine + postQueryString);
            if (log.Length > 0)
                Log("-> ", log.ToString());
        }

        public void LogHttpResponse(HttpWebResponse response, StringBuilder log, string resultmsg)
        {
            log.Remove(0, log.Length);
            // The status code is cast to int so the numeric code is logged, for example 404, not
            // the enum name.
            log.Append("HTTP/" + ((response.ProtocolVersion != null) ? response.ProtocolVersion.ToString() : null) + " " + (int)response.StatusCode + " " + response.StatusDescription + Environment.NewLine);
            log.Append(response.Headers.ToString());
            Log("<- ", log.ToString());
            log.Remove(0, log.Length);
            if (string.IsNullOrEmpty(resultmsg))
                return;
            log.Append(resultmsg);
            Log("<- ", log.ToString());
        }

        public void SetHeader(string headerString)
        {
            // The header is posted rather than set directly, so it changes in the same place that
            // FlushHeader reads it.
            PostMessage(this, OzLogger.WM_LOG_SETHEADER, headerString, null, false);
        }

        // following methods are intended to be used when log is handled in single thread (osmpsh only)

        private void UpdateLogCache(string logCacheEntry, bool overwriteLastLine = false)
        {
            // Replacing the last entry instead of appending is what lets a repeat-count line
            // update the same cache slot.
            if (overwriteLastLine && this.logCache.Count > 0)
                this.logCache.RemoveAt(this.logCache.Count - 1);
            this.logCache.Add(logCacheEntry);

            // The oldest entries are trimmed until at most LogCacheSize (100) remain.
            while (this.logCache.Count > LogCacheSize)
                this.logCache.RemoveAt(0);
        }

        private void ReadLogCache(OzLogger.LogFormat logFormat, StringBuilder sb)
        {
            ReadLogCache(logFormat, sb, logCache.Count);
        }

        private void ReadLogCache(OzLogger.LogFormat logFormat, StringBuilder sb, int maxlines)
        {
            // Example: with 100 cached lines and maxlines 10, entries 90 to 99 are appended. With
            // maxlines 0 nothing is appended, and a larger limit is capped at the cache size.
            if (maxlines > this.logCache.Count)
                maxlines = this.logCache.Count;

            for (var i = this.logCache.Count - maxlines; i < this.logCache.Count; i++)
            {
                var line = this.logCache[i].ToString();
                // Only '<' is escaped, which keeps cached text from opening HTML tags.
                if (logFormat == OzLogger.LogFormat.Html)
                    line = line.Replace("<", "&lt;");
                sb.Append(line);
            }
        }

        // following methods are intended to be used when log is handled in seperate thread

        public void LogReadLogCache(StringBuilder messageParam1, int? messageParam2 = -1)
        {
            // Works like LogReadLogCacheToHtml but appends the lines as plain text.
            if (messageParam2 == null || messageParam2 < 0)
            {
                //no limit specified
                ReadLogCache(OzLogger.LogFormat.Text, messageParam1);
                return;
            }

            ReadLogCache(OzLogger.LogFormat.Text, messageParam1, (int)messageParam2);
        }
    }
}
