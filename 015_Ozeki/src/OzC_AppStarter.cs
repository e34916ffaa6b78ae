/*
 * Runs a configured external program and turns its console output into outgoing messages. In
 * Message mode, In starts a fresh process for every non-system message and substitutes message
 * fields into the arguments. In Connect mode, PerformConnect starts one process and In writes
 * message text to its standard input. Standard output and error lines go through
 * appProcess_DataReceived, are optionally cut into chunks at the delimiter using _buffer, and each
 * chunk becomes a message sent through Msg.Out. Only one process is kept in _appProcess, and every
 * start, disconnect or stop first closes or kills the previous one.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Ozeki
{
    [Serializable]
    [OzA_Icon("OzC_AppStarter_TypeIcon.svg")]
    [OzA_NiceTypeName("Application Starter", ShortName = "App Starter")]
    [OzA_Description("Run exe commands and execute batch scripts from outside environments like SMS, chat messages, sensor connections or multiple other sources.",
        DescriptionTitle = "Incoming message processing and autoresponding services", Order = 80)]
    [OzA_FormHeader(DescriptionLabel = "The application starter can run exe commands and execute batch scripts on your computer. "
        + "The executed command can optionally return one or more response messages by writing to it's standard output.")]
    [DataContract(Name = "OzC_AppStarter", Namespace = "Ozeki")]
    public class OzC_AppStarter : OzC, IOzSMSApplication, IOzMonitored
    {

        /// <summary>
        /// _syncApp guards _appProcess and process start and exit handling. _syncBuffer serializes
        /// the handlers of both output streams so that _buffer appends do not interleave.
        /// </summary>
        object _syncApp;
        object _syncBuffer;

        Process _appProcess;
        /// <summary>
        /// Holds output received after the last delimiter while the rest of its chunk is still to
        /// come.
        /// </summary>
        private string _buffer;

        public OzC_AppStarter()
        {
        }


        public override string CreateName(Type t)
        {
            return OzManagedItem_NameMaker.CreateNameByType(t, this);
        }


        /// <summary>
        /// The lock objects and the buffer are set here rather than in field initializers, because
        /// DataContract deserialization does not run field initializers; this must run before any
        /// start or output handling.
        /// </summary>
        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            _syncApp = new object();
            _syncBuffer = new object();
            _buffer = "";
        }


        /// <summary>
        /// Replaces any running process with a new one. Arguments come from the config, and message
        /// fields are substituted only when a message is given.
        /// </summary>
        bool startApp(OzMessage message = null)
        {
            closeOrKillApp();
            lock (_syncApp)
            {
                string arguments = getArguments(message);

                Process p = createProcess(arguments);
                wireUpEvents(p);
                // On a failed start the handlers are detached and the process is disposed, so
                // nothing refers to it and _appProcess stays null.
                if (!p.Start())
                {
                    wireDownEvents(p);
                    p.Dispose();
                    return false;
                }
                // Asynchronous reading must begin here, or the DataReceived events never fire.
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();

                _appProcess = p;
                return true;
            }
        }


        /// <summary>
        /// Gives the current process up to one second to exit on its own before killing it. A null
        /// _appProcess makes this a no-op, so it can be called before every start and on every
        /// disconnect.
        /// </summary>
        void closeOrKillApp()
        {
            // The process is taken under the lock and waited for outside it: its Exited handler
            // takes this lock inside the process's own lock, which WaitForExit and Dispose take.
            Process appProcess;
            lock (_syncApp)
            {
                appProcess = _appProcess;
                if (appProcess == null)
                    return;
                _appProcess = null;
            }

            bool closed = appProcess.WaitForExit(1000);
            // The parameterless WaitForExit also waits for the redirected output to be read to the
            // end, so trailing lines are handled before the reads are cancelled.
            if (closed == true)
                appProcess.WaitForExit();
            if (closed == false)
                appProcess.Kill();

            // Handlers are removed before disposal so that late events from this process no longer
            // reach the component.
            wireDownEvents(appProcess);
            appProcess.CancelOutputRead();
            appProcess.CancelErrorRead();
            appProcess.Dispose();
        }


        /// <summary>
        /// Handles lines from both standard output and standard error, logging each line at Debug
        /// first. When ReadStandardOutput is off, the line is dropped with a warning. e.Data is
        /// null when a stream ends, and receiveData and sendOutData treat that as nothing to send.
        /// </summary>
        void appProcess_DataReceived(object sender, DataReceivedEventArgs e)
        {
            lock (_syncBuffer)
            {
                OzLogger.Log(LogSource, LogLevel.Debug, "Data: " + e.Data);
                if (Config != null && !Config.ReadStandardOutput)
                {
                    OzLogger.Log(LogSource, LogLevel.Warn, "Data is available on standard output but standard output reading is not enabled.");
                    return;
                }
                   

                receiveData(e.Data);
            }
        }


        void appProcess_Exited(object sender, EventArgs e)
        {
            lock (_syncApp)
            {
                // Ignores the exit of a process that is no longer current, for example one that
                // closeOrKillApp has already detached.
                if (!ReferenceEquals(sender, _appProcess))
                    return;

                if (Config != null && Config.KeepProcessAlive)
                {
                    // The restart passes no message, so placeholders in the arguments are left as
                    // written.
                    startApp();
                    return;
                }
                    

                closeOrKillApp();
            }
        }


        Process createProcess(string arguments)
        {
            return new Process
            {
                StartInfo = createStartInfo(arguments),
                EnableRaisingEvents = true
            };
        }


        /// <summary>
        /// The working directory is the program's own folder, so relative paths used by the program
        /// resolve there. Redirecting all three streams requires UseShellExecute to be false.
        /// </summary>
        ProcessStartInfo createStartInfo(string arguments)
        {
            string filePath = getFilePath();

            var startInfo = new ProcessStartInfo();
            startInfo.WorkingDirectory = Path.GetDirectoryName(filePath);
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            if (CyneTraWindows.IsRunningOnWindows())
            {
                startInfo.FileName = filePath;
                startInfo.Arguments = arguments;
            }
            else
            {
                // Off Windows the program runs through bash -c, with the path and the arguments
                // inside one double-quoted string; EscapeData escapes that string. Example: path
                // /opt/run.sh with arguments 'a b' gives -c "/opt/run.sh 'a b'".
                startInfo.FileName = "/bin/bash";
                startInfo.Arguments = "-c \"" + filePath + " " + EscapeData(arguments) + "\"";
            }

            return startInfo;
        }


        /// <summary>
        /// Returns the first token of AppPathWithArg with surrounding double quotes trimmed, or an
        /// empty string when there is no config or nothing parses. Example: "C:\my Dir\myApp.exe" x
        /// gives C:\my Dir\myApp.exe.
        /// </summary>
        string getFilePath()
        {
            if (Config == null)
            {
                return "";
            }
            string[] exeAndArgs = CyneTraStrings.ParseArguments(Config.AppPathWithArg, 1);
            if (exeAndArgs.Length < 1)
            {
                return "";
            }
            return exeAndArgs[0].Trim('"');
        }


        /// <summary>
        /// Returns every token after the first, rejoined with single spaces. An empty string comes
        /// back when there is no config.
        /// </summary>
        string getArguments(OzMessage message = null)
        {
            if (Config == null)
            {
                return "";
            }

            string[] exeAndArgs = CyneTraStrings.ParseArguments(Config.AppPathWithArg, int.MaxValue);
            if (exeAndArgs.Length < 1)
            {
                return "";
            }
            string arguments = string.Join(" ", exeAndArgs.Skip(1));

            if (message != null)
            {
                arguments = ReplaceVariables(arguments, message);
            }

            return arguments;
        }


        /// <summary>
        /// Each pattern matches case-insensitively, so $RECIPIENT and $recipient both work, and
        /// $messagetext, ${messagetext} and $messagedata all insert the message text. Every value
        /// is quoted by CreateArgument. Example on Windows: $ORIGINATOR $MESSAGEDATA with
        /// originator +3612345 and text hi becomes "+3612345" "hi".
        /// </summary>
        private static string ReplaceVariables(string data, OzMessage message)
        {
            return Regex.Replace(Regex.Replace(Regex.Replace(Regex.Replace(Regex.Replace(Regex.Replace(Regex.Replace(
                data,
                @"\$\{?messagetext\}?", m => CreateArgument(message.Text), RegexOptions.IgnoreCase),
                @"\$recipient", m => CreateArgument(message.ToAddress), RegexOptions.IgnoreCase),
                @"\$originator", m => CreateArgument(message.FromAddress), RegexOptions.IgnoreCase),
                @"\$messageid", m => CreateArgument(message.ID), RegexOptions.IgnoreCase),
                @"\$receivedtime", m => CreateArgument(message.ReceivedDateString), RegexOptions.IgnoreCase),
                @"\$senttime", m => CreateArgument(message.SubmittedOrFailedDateString), RegexOptions.IgnoreCase),
                @"\$messagedata", m => CreateArgument(message.Text), RegexOptions.IgnoreCase);
        }


        /// <summary>
        /// Quotes one substituted value as a single argument. A null or empty value becomes "", and
        /// on Windows inner double quotes are doubled. Elsewhere the value is single-quoted and
        /// each ' becomes '"'"', which closes, inserts and reopens the quote. Example: it's becomes
        /// 'it'"'"'s'.
        /// </summary>
        static string CreateArgument(string data)
        {
            if (string.IsNullOrEmpty(data))
                return "\"\"";

            if (!CyneTraWindows.IsRunningOnWindows())
                return "'" + data.Replace("'", "'\"'\"'") + "'";

            return "\"" + EscapeData(data) + "\"";
        }


        /// <summary>
        /// Off Windows, backslashes are doubled before double quotes get a backslash, so the
        /// backslashes added for quotes are not escaped again.
        /// </summary>
        static string EscapeData(string data)
        {
            if (CyneTraWindows.IsRunningOnWindows())
            {
                return data.Replace("\"", "\"\"");
            }

            return data.Replace("\\", "\\\\")
                       .Replace("\"", "\\\"");
        }


        /// <summary>
        /// Output and error share one handler, so both streams feed the same message path.
        /// </summary>
        void wireUpEvents(Process process)
        {
            process.OutputDataReceived += appProcess_DataReceived;
            process.ErrorDataReceived += appProcess_DataReceived;
            process.Exited += appProcess_Exited;
        }


        void wireDownEvents(Process process)
        {
            process.OutputDataReceived -= appProcess_DataReceived;
            process.ErrorDataReceived -= appProcess_DataReceived;
            process.Exited -= appProcess_Exited;
        }


        /// <summary>
        /// Hides the base Config behind a typed view. The cast expects base.Config to be an
        /// OzConfigOfCAppStarter or null.
        /// </summary>
        [OzA_Form("Config", TabPage = "General")]
        public new OzConfigOfCAppStarter Config
        {
            get
            {
                return (OzConfigOfCAppStarter)base.Config;
            }
            set
            {
                base.Config = value;
            }
        }


        /// <summary>
        /// New components start in Message mode with output reading on. KeepProcessAlive and
        /// DelimiterString keep their language defaults of false and null.
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            Config = new OzConfigOfCAppStarter();
            Config.OperationMode = OperationModeEnum.Message;
            Config.ReadStandardOutput = true;
        }


        /// <summary>
        /// Any old process and any partial output are cleared first, so nothing carries over from
        /// an earlier connection. A missing config reports disconnected. Message mode starts no
        /// process here, and in Connect mode a failed start reports disconnected instead of
        /// connected.
        /// </summary>
        protected override void PerformConnect()
        {
            closeOrKillApp();
            clearBuffer();

            if (Config == null)
            {
                CallOnDisconnected();
                return;
            }

            // OnMessage
            if (Config.OperationMode == OperationModeEnum.Message)
            {
                CallOnConnected();
                return;
            }


            // OnConnect
            if (startApp() == false)
            {
                CallOnDisconnected();
                return;
            }

            CallOnConnected();
        }


        protected override void PerformDisconnect()
        {
            closeOrKillApp();
            clearBuffer();
            CallOnDisconnected();
        }


        /// <summary>
        /// Same cleanup as PerformDisconnect, but without reporting a state change.
        /// </summary>
        protected override void StopImplementation()
        {
            closeOrKillApp();
            clearBuffer();
        }


        /// <summary>
        /// System messages and a missing config are answered Processed without touching the
        /// program. In Message mode each message replaces any running process, waiting up to one
        /// second for it to end. In Connect mode the content goes to the running process's input.
        /// Accepted is returned whether or not the start or the write succeeded.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask messageDeliveryTask)
        {
            if (messageDeliveryTask.Message.IsSystemMessage() == true)
                return OzProcResult.Processed;

            if (Config == null)
                return OzProcResult.Processed;

            if (Config.OperationMode == OperationModeEnum.Message)
            {
                startApp(messageDeliveryTask.Message);
            }
            else
            {
                writeDataToStandardOutput(messageDeliveryTask.ContentAsString);
            }

            return OzProcResult.Accepted;
        }


        /// <summary>
        /// Writes each line separately and flushes after each one, so the program can read it at
        /// once. Any exception is logged together with the data instead of being thrown.
        /// </summary>
        void writeDataToStandardOutput(string data)
        {
            try
            {
                string[] parts = data.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                foreach (string part in parts)
                {
                    _appProcess.StandardInput.WriteLine(part);
                    _appProcess.StandardInput.Flush();
                }
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Failed to wirte data to application standard ouput. " + ex.Message + " Data: " + data);
            }
        }


        /// <summary>
        /// Takes the recipient from a line that starts with an optional + and at least five digits
        /// followed by a space; otherwise the whole chunk goes to defaultAddress. Multiline lets ^
        /// and $ match at line breaks. Example: +3612345 Done gives +3612345 and Done, while OK
        /// gives the default recipient and OK.
        /// </summary>
        static void InterpretData(string data, out string toAddress, out string text, string defaultAddress)
        {
            Match m = Regex.Match(
                data,
                @"^(\+?[0-9]{5,}) (.*)$",
                RegexOptions.Compiled | RegexOptions.Multiline);

            if (m.Success == false)
            {
                toAddress = defaultAddress;
                text = data;

                return;
            }

            toAddress = m.Groups[1].Value;
            text = m.Groups[2].Value;
        }


        /// <summary>
        /// With no delimiter, each received line becomes its own message. Otherwise lines are
        /// appended to _buffer without their line breaks, and every complete chunk, delimiter
        /// included, is cut off and sent. Example with delimiter ; and buffer a;b;c: a; and b; are
        /// sent, and c stays in the buffer.
        /// </summary>
        void receiveData(string dataReceived)
        {
            string delimiter = Config?.DelimiterString ?? "";
            if (string.IsNullOrEmpty(delimiter))
            {
                sendOutData(dataReceived);
                return;
            }

            _buffer += dataReceived;

            int delemiterLength = delimiter.Length;
            while (true)
            {
                int index = _buffer.IndexOf(delimiter);
                if (index < 0)
                {
                    break;
                }

                string dataToBeSent = _buffer.Substring(0, index + delemiterLength);
                _buffer = _buffer.Substring(index + delemiterLength);

                sendOutData(dataToBeSent);
            }
        }


        /// <summary>
        /// Empty chunks and a missing config send nothing. Config.Recipient is the fallback
        /// address, and the component name is added as a From tag when it is set.
        /// </summary>
        void sendOutData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            if (Config == null)
            {
                return;
            }

            InterpretData(data, out string toAddress, out string text, Config.Recipient);
            OzMessage msg = new OzMessage(ID, toAddress, text);

            // After sending a message through the message router app starter is listed as the Originator which causes a loop. To avoid this the module should send messages with submit report and delivery report turned off. 
            msg.IsSubmitReportRequested = false;
            msg.IsDeliveryReportRequested = false;

            if (!string.IsNullOrEmpty(Name))
            {
                msg.Tags.AddTag("From", Name);
            }

            Msg.Out(msg);
        }


        /// <summary>
        /// Drops any partial chunk; it is called on every connect, disconnect and stop.
        /// </summary>
        void clearBuffer()
        {
            _buffer = "";
        }


        /// <summary>
        /// The base powers are created first, then the ones listed below are added.
        /// </summary>
        protected override void CreatePowers()
        {
            base.CreatePowers();
            CreatePower(typeof(OzPowerFolderList));
            CreatePower(typeof(OzPowerMessaging_MPM));
            CreatePower(typeof(OzPowerMessaging_Odometer));
            CreatePower(typeof(OzPowerMessaging_SourcesDestinations));
            CreatePower(typeof(OzPowerEventLog));
            CreatePower(typeof(OzPowerUninstall));
        }
    }
}
