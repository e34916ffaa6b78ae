using System;
using System.Text;
using System.Runtime.Serialization;

using Ozeki.Common;
using Ozeki.Base.Common;
using Ozeki.Ext.Database;

using Ozeki.VoIP;

using Ozeki.PBX;
using Ozeki.OzML;

namespace Ozeki
{
    /// <summary>
    /// A database-backed call extension. It registers itself with the PBX extension manager under
    /// its phone number, serves incoming calls from a receive table and places outgoing calls from
    /// messages polled by the database messaging base class.
    /// </summary>
    [OzA_NiceTypeName("SQL calls", ShortName = "SQL call", LCFrist = "SQL calls")]
    [OzA_Icon("SQL_SMS_TypeIcon.svg")]
    [DataContract(Name = "OzC_DatabaseCalls", Namespace = "OzekiNG.User")]
    [OzA_Description(Description = "Use any database server such as MS SQL, Oracle, MySQL  to send and receive messages. Ozeki will connect  to your database server and it will use to database tables: one for sending messages, and one for receiving messages",
                     Description100 = "With the help of this option you can use a database server such as MS SQL, Oracle or MySQL, to send and receive SMS messages.",
                     DescriptionTitle = "Application interfaces", Order = 11)]
    [OzA_FormHeader(DescriptionLabel = "Setup SQL queries to use for sending and receiving messages")]

    public class OzC_DatabaseCalls : OzC_DatabaseMessaging, IExtension, IExtensionBase, IOzPbxExtension, IOzPbxExtensionWithNumber
    {
        /// <summary>
        /// Incoming call handlers that are still running. Each is added in executeOZML and removed
        /// by requestHandlerCompletedIncoming.
        /// </summary>
        private ConcurrentList<OzIVRCallHandler> _inHandlers;
        /// <summary>
        /// Outgoing request handlers that are still running. Each is added in RunRequestScript and
        /// removed by requestHandlerCompleted.
        /// </summary>
        private ConcurrentList<OzIVRRequestHandler> _outHandlers;
        /// <summary>
        /// The object registered with the PBX in PerformConnect2 and removed again in
        /// PerformDisconnect2. By default it is this instance.
        /// </summary>
        private IExtensionBase _extension;
        /// <summary>
        /// Set to true after each connect so that logLookupQuery writes the first script lookup
        /// even when the polling log is switched off, and then cleared.
        /// </summary>
        private bool firstLookupAfterConnect;


        /// <summary>
        /// Log source passed to new handlers and used by IsValidOzML. It is refreshed from
        /// M.LogSource whenever a handler is created.
        /// </summary>
        private OzLogSource logger;

        #region Register as Extension

        /// <summary>
        /// Created and cleared together with the other handler lists. Entries are removed by
        /// CallHandlerCompleted.
        /// </summary>
        private ConcurrentList<OzIVRCallHandler> _callHandlers;

        /// <summary>
        /// Matches the form field id used on ExtensionID below.
        /// </summary>
        public const string PropNamePhoneNumber = "ExtensionPhoneNumber";

        /// <summary>
        /// New instances are named with the next free phone number from the extension manager,
        /// because the name doubles as the extension's dialable number (see ExtensionID).
        /// </summary>
        public override string CreateName(Type t)
        {
            return OzPbxExtensionManager.CreateNextPhoneNumber();
        }

        /// <summary>
        /// Entry point for a call dialled to this extension. A row keyed by the caller's ID takes
        /// precedence, a row keyed by the literal "default" is the fallback, and with neither the
        /// call is hung up so that it does not stay unanswered.
        /// </summary>
        public void OnCalled(IPBXCall call, IncomingCallParams callParams)
        {
            var callerID = callParams.SourceInitialDialInfo.CallerID;
        
            if (findAndExecuteScriptWithNumber(call, callParams, callerID))
            {
                OzLogger.Log(LogSource, LogLevel.Information, "Call received from callerID: " + callerID + ". Serving call with dedicated script for this number.");
                return;
            }
            if (findAndExecuteScriptWithNumber(call, callParams, "default"))
            {
                OzLogger.Log(LogSource, LogLevel.Information, "Call received from callerID: " + callerID + ". Serving call with default script.");
                return;
            }


            OzLogger.Log(LogSource, LogLevel.Error, "Call received from callerID: " + callerID + ". Disconnecting call. Could not find a valid script.");
            ((IOzPhoneCall)call).HangUp();

        }

        /// <summary>
        /// Runs the configured receive SELECT with "$caller" replaced by the escaped number. In the
        /// first row, column 0 is taken as the database id and column 1 as the script or a script
        /// file path. A failed query or an empty result returns false, which lets OnCalled try the
        /// next key. Only the first row is used when several match.
        /// </summary>
        private bool findAndExecuteScriptWithNumber(IPBXCall call, IncomingCallParams callParams, string number)
        {
            var command = OzC_Database.CreateSQLCommand(ConfigOfDBCalls.SQLSelectReceiveStatement.Replace("$caller", escapeSQLValue(number)));
            command.LogSource = this.M.LogSource;
            OzSQLCommand res = DbConn.ExecuteAndWait(command);
            if (res.IsSuccess == true && res.Results.Length != 0)
            {
                string dbid = res.Results[0][0];
                string scriptinfo = res.Results[0][1];
                executeOZML(dbid, scriptinfo, call, callParams);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The return value of prepareRequestAsFile is not checked. When the value is a readable
        /// file that starts with "&lt;", its content becomes the script; otherwise the value from
        /// the database is passed on unchanged as script text. The handler is tagged with the
        /// database id before Start, so that its state change events can find the row.
        /// </summary>
        private void executeOZML(string dbid, string ozml, IPBXCall call, IncomingCallParams callParams)
        {
            string errorMessage;
            prepareRequestAsFile(ref ozml, out errorMessage);

            logger = M.LogSource;
            OzIVRCallHandler rh = new OzIVRCallHandler(this, call, ozml, logger);
            _inHandlers.Add(rh);
            rh.Tag = dbid;
            rh.Completed += requestHandlerCompletedIncoming;
            rh.CallStateChanged += requestHandlerCallStateChangedIncoming;
            rh.Start();
        }
        /// <summary>
        /// Accepts the value only if its directory and the file both exist and the trimmed content
        /// begins with "&lt;". On success the path in ozml is replaced by the file text; on any
        /// failure ozml keeps its original value and the reason goes to errorMessage. Exceptions
        /// from the path or IO calls (for example an invalid path) are turned into that error
        /// message instead of being thrown.
        /// </summary>
        private bool prepareRequestAsFile(ref string ozml, out string errorMessage)
        {
            try
            {
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(ozml)) || !System.IO.File.Exists(ozml))
                {
                    errorMessage = "This is not a path that points to an ozml";
                    return false;
                }
                string file = System.IO.File.ReadAllText(ozml).Trim();
                if (!file.StartsWith("<"))
                {
                    errorMessage = "The file exists, but it does not seem like an ozml file";
                    return false;
                }
                ozml = file;
                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }


        /// <summary>
        /// Unsubscribes both events so the finished handler is no longer referenced from this
        /// extension and can be collected.
        /// </summary>
        private void requestHandlerCompletedIncoming(object sender, EventArgs e)
        {
            OzIVRCallHandler rh = (OzIVRCallHandler)sender;
            _inHandlers.TryRemove(rh);
            rh.Completed -= requestHandlerCompletedIncoming;
            rh.CallStateChanged -= requestHandlerCallStateChangedIncoming;
        }
        /// <summary>
        /// The database is only updated when the handler still has a call and a non-empty database
        /// id. The log line is written for every state change, with a "caller-&gt;dialed: " prefix
        /// when the call is known.
        /// </summary>
        private void requestHandlerCallStateChangedIncoming(object sender, CallStateChangedArgs e)
        {
            string logprestring = "";
            OzIVRCallHandler rh = sender as OzIVRCallHandler;
            if (rh != null)
            {
                string dbid = rh.Tag;
                PBXLocalCall call = rh.Call;
                if (call != null)
                {
                    if (!String.IsNullOrEmpty(dbid))
                    {
                        updateStateInDBIncoming(dbid, rh, call, e);
                    }
                    logprestring = call.CallerIDAsCaller + "->" + call.DialInfo.DialedString + ": ";
                }
            }
            OzLogger.Log(LogSource, LogLevel.Information, logprestring + "Call state changed from " + OzA_NiceTypeName.Get(e.PrevState) + " to " + OzA_NiceTypeName.Get(e.State));
        }
        /// <summary>
        /// Only terminal states (Completed, Cancelled, DuplexNoMedia, Rejected, Error) write to the
        /// database. States in between are only logged by the caller.
        /// </summary>
        private void updateStateInDBIncoming(string dbid, OzIVRCallHandler rh, PBXLocalCall call, CallStateChangedArgs e)
        {
            if (e.State == CallState.Completed || e.State == CallState.Cancelled || e.State == CallState.DuplexNoMedia || e.State == CallState.Rejected || e.State == CallState.Error)
            {
                updateIncomingCall(dbid, rh, call, e);
                return;
            }
        }
        /// <summary>
        /// Writes one row per finished incoming call through the configured insert statement. The
        /// database id is also passed as $msg, and the creation and completion times are formatted
        /// as "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        private void updateIncomingCall(string dbid, OzIVRCallHandler rh, PBXLocalCall call, CallStateChangedArgs e)
        {
            string talkDuration, ringDuration;
            getDuration(rh, out ringDuration, out talkDuration);

            string error = OzA_NiceTypeName.Get(e.Error);
            string callerID = call.CallerIDAsCaller;
            string dialed = call.DialInfo.DialedString;
            string msg = dbid;

            convertTaskIntoSQLCallStatusAndExecute(dbid, callerID, dialed, msg, e, error, rh.DateCreated.ToString("yyyy-MM-dd HH:mm:ss"), rh.DateCompleted.ToString("yyyy-MM-dd HH:mm:ss"), ringDuration, talkDuration, call.CallID, ConfigOfDBCalls.SQLInsertStatement);
        }
        /// <summary>
        /// Ring time runs from the start of ringing to the answer, and talk time from the answer to
        /// completion. For example, ringing at 10:00:00, answered at 10:00:05 and completed at
        /// 10:01:05 gives "00:00:05" and "00:01:00" in the default TimeSpan format.
        /// </summary>
        private void getDuration(OzIVRCallHandler rh, out string ringDuration, out string talkDuration)
        {
            TimeSpan start2edt = rh.DateAnswered - rh.DateRingStarted;
            ringDuration = start2edt.ToString();
            TimeSpan start2ann = rh.DateCompleted - rh.DateAnswered;
            talkDuration = start2ann.ToString();
        }
        #endregion

        #region pick and execute OZML script for outgoing calls ########################

        /// <summary>
        /// The message text is the script source (script, id, path or plain text depending on
        /// configuration), ToAddress is the number to dial, and the "ID" tag carries the database
        /// row id that the state updates are keyed by. Failures are only logged.
        /// </summary>
        protected override void Out_UpdatedMessage(OzMessage msg)
        {
            String OzML = msg.Text;
            String dialed = msg.ToAddress;
            String dbid = msg.Tags.GetTag("ID");
            string error;
            if (!RunRequestScript(OzML, dialed, dbid, out error))
            {
                OzLogger.Log(this.M.LogSource, LogLevel.Error, "Could not handle outgoing OzML script. " + error);
            }

        }

        /// <summary>
        /// The order of steps matters: the source is prepared first, which may read a file or the
        /// database, then the dial address is required, and finally the prepared document must pass
        /// request syntax validation. The handler is added to _outHandlers and subscribed before
        /// Start, so no events are missed and the completion handler can remove it.
        /// </summary>
        public bool RunRequestScript(string requestOzML, string dialAddress, string dbid, out string error)
        {
            OzLogger.Log(LogSource, LogLevel.Information, "Call request found in database with ID: " + dbid +". Dialstring included: " + dialAddress);

            requestOzML = requestOzML.Trim();

            if (!prepareRequest(ref requestOzML, dialAddress, out error))
            {
                return false;
            }

            if (String.IsNullOrEmpty(dialAddress))
            {
                error = "Dial address is required.";
                return false;
            }

            string errorMessage;
            if (!isValidRequestSyntax(requestOzML, out errorMessage))
            {
                error = "Request OzML syntax is invalid. " + errorMessage;
                return false;
            }

            logger = M.LogSource;
            OzIVRRequestHandler rh = new OzIVRRequestHandler(this, dialAddress, requestOzML, logger);
            _outHandlers.Add(rh);
            rh.Tag = dbid;
            rh.Completed += requestHandlerCompleted;
            rh.CallStateChanged += requestHandlerCallStateChanged;
            rh.Start();
            error = string.Empty;
            return true;
        }
        /// <summary>
        /// The engine is created without a context just to check the syntax. When it gives no
        /// result object, the error is an empty string and the boolean from the engine is returned
        /// as it is.
        /// </summary>
        private bool isValidRequestSyntax(string query, out string error)
        {

            OzApi_CommandResultStandard commandResult;
            bool result = new OzMLEngine(null).IsValidRequestSyntax(query, out commandResult);
            if (commandResult == null)
            {
                error = "";
                return result;
            }
            error = commandResult.Message;
            return result;
        }

        /// <summary>
        /// Mirror of requestHandlerCompletedIncoming for outgoing handlers.
        /// </summary>
        private void requestHandlerCompleted(object sender, EventArgs e)
        {
            OzIVRRequestHandler rh = (OzIVRRequestHandler)sender;
            _outHandlers.TryRemove(rh);
            rh.Completed -= requestHandlerCompleted;
            rh.CallStateChanged -= requestHandlerCallStateChanged;
        }
        /// <summary>
        /// Same flow as the incoming handler, but routes to updateStateInDB, which also records the
        /// Setup state and uses the update templates instead of the insert template.
        /// </summary>
        private void requestHandlerCallStateChanged(object sender, CallStateChangedArgs e)
        {
            string logprestring = "";
            OzIVRRequestHandler rh = sender as OzIVRRequestHandler;
            if (rh != null)
            {
                string dbid = rh.Tag;
                PBXLocalCall call = rh.Call;
                if (call != null)
                {
                    if (!String.IsNullOrEmpty(dbid))
                    {
                        updateStateInDB(dbid, rh, call, e);
                    }
                    logprestring = call.CallerIDAsCaller + "->" + call.DialInfo.DialedString + ": ";
                }
            }
            OzLogger.Log(LogSource, LogLevel.Information, logprestring + "Call state changed from " + OzA_NiceTypeName.Get(e.PrevState) + " to " + OzA_NiceTypeName.Get(e.State));
        }
        /// <summary>
        /// The configured script location chooses how the message text is read. Any value that is
        /// not listed, including plain text, is treated as text to be spoken.
        /// </summary>
        private bool prepareRequest(ref string ozml, string dialed, out string errorMessage)
        {
            switch (ConfigOfDBCalls.ScriptContent)
            {
                case OzCallScriptLocation.Detect: return prepareRequestAsDetected(ref ozml, dialed, out errorMessage);
                case OzCallScriptLocation.IDInMsg: return prepareRequestAsSQL(ref ozml, dialed, out errorMessage);
                case OzCallScriptLocation.PathInMsg: return prepareRequestAsFile(ref ozml, dialed, out errorMessage);
                case OzCallScriptLocation.ScriptInMsg: return prepareRequestAsXML(ref ozml, dialed, out errorMessage);
                default: return prepareRequestAsText(ref ozml, dialed, out errorMessage);
            }
        }

        /// <summary>
        /// Auto-detection is checked in this order: a leading "&lt;" means inline XML; an integer
        /// such as "42" means a database record id; a path to an existing file means a script file;
        /// anything else is spoken as text. Any exception from the file check falls through to the
        /// text case.
        /// </summary>
        private bool prepareRequestAsDetected(ref string ozml, string dialed, out string errorMessage)
        {
            if (ozml.StartsWith("<"))
            {
                return prepareRequestAsXML(ref ozml, dialed, out errorMessage);
            }
            else 
            { 
                int recordId;
                if (int.TryParse(ozml, out recordId))
                {
                    return prepareRequestAsSQL(ref ozml, dialed, out errorMessage);
                }
                else
                {
                    try
                    {
                        if (System.IO.File.Exists(ozml))
                        {
                            return prepareRequestAsFile(ref ozml, dialed, out errorMessage);
                        }
                    }
                    catch { }

                    return prepareRequestAsText(ref ozml, dialed, out errorMessage);
                }

            }


            
        }



        /// <summary>
        /// Wraps plain text in a complete document that dials the address with a 120 second ring
        /// time, waits one second after answer, speaks the text to the caller and hangs up. This
        /// extension's number is used as both caller number and display name. The text and the
        /// address are inserted verbatim, without XML escaping.
        /// </summary>
        private bool prepareRequestAsText(ref string ozml, string dialed, out string errorMessage)
        {
            string requestXML = $"<Request DialedAddress=\"{dialed}\" ExtensionAddress=\"{dialed}\" CallerPhoneNumber=\"{ExtensionID}\" CallerDisplayName=\"{ExtensionID}\" RingTime=\"120\" >";

            StringBuilder builder = new StringBuilder();
            builder.AppendLine("<?xml version=\"1.0\"?>");
            builder.AppendLine("<Response>");
            builder.AppendLine(requestXML);
            builder.AppendLine("<OnAnswered>");
            builder.AppendLine("<Delay>1</Delay>");
            builder.AppendLine("<Speak Party=\"caller\">" + ozml + "</Speak>");
            builder.AppendLine("<Hangup/>");
            builder.AppendLine("</OnAnswered>");
            builder.AppendLine("</Request>");
            builder.AppendLine("</Response>");

            ozml = builder.ToString();
            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Never fails. Any check of the inline document is left to the syntax validation in
        /// RunRequestScript.
        /// </summary>
        private bool prepareRequestAsXML(ref string ozml, string dialed, out string errorMessage)
        {
            errorMessage = null;
            ozml = prepareRequest(ozml, dialed);
            return true;
        }
        /// <summary>
        /// A script that has a "&lt;Response&gt;" but no exact "&lt;Request&gt;" tag is wrapped so
        /// that its body runs on answer. For example,
        /// "&lt;Response&gt;&lt;Speak&gt;Hi&lt;/Speak&gt;&lt;/Response&gt;" becomes
        /// "&lt;Response&gt;&lt;Request&gt;&lt;OnAnswered&gt;&lt;Speak&gt;Hi&lt;/Speak&gt;&lt;/OnAnswered&gt;&lt;/Request&gt;&lt;/Response&gt;".
        /// Every exact "&lt;Request&gt;" tag is then replaced by one carrying the dial attributes;
        /// a Request tag that already has attributes is left untouched.
        /// </summary>
        private string prepareRequest(string xml, string dialed)
        {
            if (!xml.Contains("<Request>") && xml.Contains("<Response>"))
            {
                xml = xml.Replace("<Response>", "<Response><Request><OnAnswered>");
                xml = xml.Replace("</Response>", "</OnAnswered></Request></Response>");
            }


            string tag = "<Request>";
            string request = $"<Request DialedAddress=\"{dialed}\" ExtensionAddress=\"{dialed}\" CallerPhoneNumber=\"{ExtensionID}\" CallerDisplayName=\"{ExtensionID}\" RingTime=\"120\" >";
            return xml.Replace(tag, request);
        }

        /// <summary>
        /// Same checks as the two-argument overload used for incoming calls, but the file content
        /// is also passed through prepareRequest so that it receives the dial attributes.
        /// </summary>
        private bool prepareRequestAsFile(ref string ozml, string dialed, out string errorMessage)
        {
            try
            {
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(ozml)) || !System.IO.File.Exists(ozml))
                {
                    errorMessage = "This is not a path that points to an ozml";
                    return false;
                }
                string file = System.IO.File.ReadAllText(ozml).Trim();
                if (!file.StartsWith("<"))
                {
                    errorMessage = "The file exists, but it does not seem like an ozml file";
                    return false;
                }
                ozml = prepareRequest(file, dialed);
                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// The record is looked up first, and the result (inline or loaded from a file) then
        /// receives the same wrapping and dial attributes as inline XML.
        /// </summary>
        private bool prepareRequestAsSQL(ref string ozml, string dialed, out string errorMessage)
        {
            if(!sendScriptFromDatabase(ref ozml, dialed, out errorMessage))
            {
                return false;
            }
            ozml = prepareRequest(ozml, dialed);
            return true;
        }

        /// <summary>
        /// Returns false with a null error when polling is not currently allowed. In the configured
        /// lookup query, "$id" is replaced by the message text (the record id) and "$phonenumber"
        /// by the dialed address, both escaped. Column 0 of the first row becomes the script. If
        /// that value is a path to a file starting with "&lt;", the file content is used instead;
        /// otherwise the value stays as it is, and the method still returns true.
        /// </summary>
        private bool sendScriptFromDatabase(ref string ozml, string dialed, out string errorMessage)
        {
            errorMessage = null;
            
            if (!canPoll())
            {
                return false;
            }

            string lookupQuery = cleanUnicode(ConfigOfDBCalls.SQLLookupMessage);

            // Generate SQL query by replacing placeholders with actual values
            lookupQuery = lookupQuery.Replace("$id", escapeSQLValue(ozml));
            lookupQuery = lookupQuery.Replace("$phonenumber", escapeSQLValue(dialed));
             logLookupQuery(lookupQuery);

            var command = OzC_Database.CreateSQLCommand(lookupQuery);
            command.LogSource = this.M.LogSource;
            OzSQLCommand res = this.DbConn.ExecuteAndWait(command);

            if(!verifySQLScriptLookupResult(res))
            {
                return false;
            }
            ozml = res.Results[0][0];
            prepareRequestAsFile(ref ozml, out errorMessage);
            return true;
        }
        /// <summary>
        /// Logging is skipped unless the polling log is on or this is the first lookup since
        /// connecting. When the polling log is off, that single entry carries a note saying that
        /// later lookups will not be logged.
        /// </summary>
        private void logLookupQuery(string SQLSelectSendStringEvaluated)
        {
            if (!ConfigOfPolling.PollingEngine.UsePollingLog && !firstLookupAfterConnect)
            {
                return;
            }
            firstLookupAfterConnect = false;
            string note = "";
            if (!ConfigOfPolling.PollingEngine.UsePollingLog)
            {
                note = ". No additional SQL script lookup requests will be written to the log, but script lookups will take place according to the configuration.";
            }
            OzLogger.Log(this.M.LogSource, LogLevel.Information, "Script lookup: " + SQLSelectSendStringEvaluated + note);
        }

        /// <summary>
        /// The checks run in this order: execution failure (logged with the exception message), no
        /// rows (returns false silently), then the result must have exactly one column. Only after
        /// all three pass is a "found" message logged, and only when communication logging is
        /// enabled.
        /// </summary>
        private bool verifySQLScriptLookupResult(OzSQLCommand SQL)
        {
            if(SQL.IsSuccess == false)
            {
                OzLogger.Log(this.M.LogSource, LogLevel.Error, "The SQL statement could not be executed '" + SQL.SQL + "'. " + SQL.ExceptionObject.Message);
                return false;
            }
            if (SQL.Results.Length < 1)
            {
                return false;
            }
            if (SQL.ColumnNames.Length != 1)
            {
                OzLogger.Log(this.M.LogSource, LogLevel.Error, "The field count for the result set should be 1: ozml. Results are not processed.");
                return false;
            }
            if (this.CanLogCommunication && SQL.Results.Length != 0)
            {
                OzLogger.Log(this.M.LogSource, LogLevel.Information, "OzML script found in the database");
            }
            return true;
        }

        /// <summary>
        /// Setup records that the call was accepted with its start time, and then the checks below
        /// continue. Since Setup is neither terminal nor Error, nothing else is written in that
        /// case.
        /// </summary>
        private void updateStateInDB(string dbid, OzIVRRequestHandler rh, PBXLocalCall call, CallStateChangedArgs e)
        {
            if (e.State == CallState.Setup)
            {
                updateSetupCallInfo(dbid, rh, call, e);
            }

            // Completed, Cancelled, DuplexNoMedia and the failed ends (Busy, NotFound, Failed,
            // Rejected: those the request handler takes the end time at) all use the rejected
            // statement, with no durations. The return keeps the Error branch from also running.
            if (e.State == CallState.Completed || e.State == CallState.Cancelled || e.State == CallState.DuplexNoMedia || e.State == CallState.Busy || e.State == CallState.NotFound || e.State == CallState.Failed || e.State == CallState.Rejected)
            {
                updateFailedCallInfo(dbid, rh, call, e);
                return;
            }

            // Error uses the successful delivery statement together with the ring and talk
            // durations.
            if (e.State == CallState.Error)
            {
                updateSuccessCallInfo(dbid, rh, call, e);
            }
        }

        /// <summary>
        /// No end time is passed, so any "$endtime" placeholder in the accepted template stays in
        /// the SQL unchanged. The call id is filled in here but not in the other outgoing updates.
        /// </summary>
        private void updateSetupCallInfo(string dbid, OzIVRRequestHandler rh, PBXLocalCall call, CallStateChangedArgs e)
        {
            convertTaskIntoSQLCallStatusAndExecute(dbid, "", "", "", e, OzA_NiceTypeName.Get(e.Error), rh.DateCreated.ToString("yyyy-MM-dd HH:mm:ss"), "", "", "", call.CallID, ConfigOfDBCalls.SQLUpdateOnSubmitAccepted);
        }
        /// <summary>
        /// The error text joins the call's state reason and the readable name of its call error
        /// with "; ". When the reason is empty and the error is None, an empty string is written.
        /// </summary>
        private void updateFailedCallInfo(string dbid, OzIVRRequestHandler rh, PBXLocalCall call, CallStateChangedArgs e)
        {


            StringBuilder reason = new StringBuilder();
            if (call != null && call.CallStateManager != null)
            {
                if (!String.IsNullOrEmpty(call.CallStateManager.ReasonOfState))
                {
                    reason.Append(call.CallStateManager.ReasonOfState);
                }
                if (call.CallStateManager.CallError != CallError.None)
                {
                    if (reason.Length > 0)
                    {
                        reason.Append("; ");
                    }
                    reason.Append(OzA_NiceTypeName.Get(call.CallStateManager.CallError));
                }
            }
            string error = reason.ToString();


            convertTaskIntoSQLCallStatusAndExecute(dbid, "", "", "", e, error, rh.DateCreated.ToString("yyyy-MM-dd HH:mm:ss"), rh.DateCompleted.ToString("yyyy-MM-dd HH:mm:ss"), "", "", "", ConfigOfDBCalls.SQLUpdateOnSubmitRejected);
        }
        private void updateSuccessCallInfo(string dbid, OzIVRRequestHandler rh, PBXLocalCall call, CallStateChangedArgs e)
        {
            string talkDuration, ringDuration;
            getDuration(rh, out ringDuration, out talkDuration);


            convertTaskIntoSQLCallStatusAndExecute(dbid, "", "", "", e, OzA_NiceTypeName.Get(e.Error), rh.DateCreated.ToString("yyyy-MM-dd HH:mm:ss"), rh.DateCompleted.ToString("yyyy-MM-dd HH:mm:ss"), ringDuration, talkDuration, "", ConfigOfDBCalls.SQLUpdateOnSuccessfulDelivery);
        }
        /// <summary>
        /// Same calculation as the incoming overload, but reading the outgoing handler's
        /// timestamps.
        /// </summary>
        private void getDuration(OzIVRRequestHandler rh, out string ringDuration, out string talkDuration)
        {
            TimeSpan start2edt = rh.DateAnswered - rh.DateRingStarted;
            ringDuration = start2edt.ToString();
            TimeSpan start2ann = rh.DateCompleted - rh.DateAnswered;
            talkDuration = start2ann.ToString();
        }

        /// <summary>
        /// Null and empty values are returned unchanged. This means a placeholder replaced with
        /// null or "" is removed from the SQL.
        /// </summary>
        private string escapeSQLValue(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return value;
            }
            return DbConn.SQLEscape(value);
        }

        /// <summary>
        /// Fills a configured SQL template. "$caller" is replaced before "$callid", and these two
        /// differ after "$call", so neither substitution disturbs the other. The status is inserted
        /// as the readable name of the new state. The durations are inserted without escaping, and
        /// "$error" is escaped directly with no null check. "$starttime" and "$endtime" are only
        /// replaced when a value is given, so otherwise they stay literal. The result of the
        /// execution is not inspected; exceptions are logged together with the evaluated SQL.
        /// </summary>
        private void convertTaskIntoSQLCallStatusAndExecute(string dbid, string caller, string dialed, string msg, CallStateChangedArgs e, string error, string started, string ended, string ringduration, string talkduration, string callid, string SQLUpdateString)
        {

            string SQLupdateMessageEvaluated = this.cleanUnicode(SQLUpdateString);


            SQLupdateMessageEvaluated = SQLupdateMessageEvaluated.Replace("$id", escapeSQLValue(dbid));
            SQLupdateMessageEvaluated = SQLupdateMessageEvaluated.Replace("$caller", escapeSQLValue(caller));
            SQLupdateMessageEvaluated = SQLupdateMessageEvaluated.Replace("$dialed", escapeSQLValue(dialed));
            SQLupdateMessageEvaluated = SQLupdateMessageEvaluated.Replace("$msg", escapeSQLValue(msg));
            SQLupdateMessageEvaluated = SQLupdateMessageEvaluated.Replace("$status", OzA_NiceTypeName.Get(e.State));


            SQLupdateMessageEvaluated = SQLupdateMessageEvaluated.Replace("$error", DbConn.SQLEscape(error));
            SQLupdateMessageEvaluated = SQLupdateMessageEvaluated.Replace("$ringduration", ringduration);
            SQLupdateMessageEvaluated = SQLupdateMessageEvaluated.Replace("$talkduration", talkduration);
            SQLupdateMessageEvaluated = SQLupdateMessageEvaluated.Replace("$callid", escapeSQLValue(callid));
            if (!String.IsNullOrEmpty(started))
            {
                SQLupdateMessageEvaluated = SQLupdateMessageEvaluated.Replace("$starttime", started);
            }
            if (!String.IsNullOrEmpty(ended))
            {
                SQLupdateMessageEvaluated = SQLupdateMessageEvaluated.Replace("$endtime", ended);
            }

            try
            {
                if (String.IsNullOrEmpty(SQLupdateMessageEvaluated))
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "Cannot execute SQL command. The command seems to be empty.");
                    return;
                }
                writeDailySQL(SQLupdateMessageEvaluated);
                var command = OzC_Database.CreateSQLCommand(SQLupdateMessageEvaluated);
                command.LogSource = this.M.LogSource;
                DbConn.ExecuteAndWait(command);
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Error during execution sql command: " + SQLupdateMessageEvaluated + ". " + ex.Message);
            }
        }
        #endregion

        #region implementation, required
        /// <summary>
        /// The soft cast gives null if Config is of another type, while ConfigOfDBCalls below
        /// throws an InvalidCastException in that case.
        /// </summary>
        private OzConf_C_DatabaseCalls ConfigOfImpl
        {
            get
            {
                return this.Config as OzConf_C_DatabaseCalls;
            }
        }
        public OzConf_C_DatabaseCalls ConfigOfDBCalls
        {
            get
            {
                return (OzConf_C_DatabaseCalls)Config;
            }
        }
        /// <summary>
        /// A new instance starts with messaging event logging enabled.
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            this.Config = new OzConf_C_DatabaseCalls();
            this.Config.CanLogMessagingEvents = true;
        }
        public override OzPersistanceType IsPersistent()
        {
            return OzPersistanceType.Defined;
        }
        protected override bool IsLogToFile()
        {
            return true;
        }
        public override bool IsSubmitReportRequested()
        {
            return true;
        }
        public override OzDeliveryReportMethod IsDeliveryReportRequested()
        {
            return OzDeliveryReportMethod.ReportOnly;
        }
        /// <summary>
        /// Reverse mode: the connection is reported as established by the PBX through
        /// HandleExtensionRegistered, not by PerformConnect2 itself.
        /// </summary>
        public override OzConnectionMode ConnectionMode { get { return OzConnectionMode.Reverse; } }

        /// <summary>
        /// The handler lists are cleared first, so initIVR must already have created them. A null
        /// extension or a PBX that is not running marks the connection as disconnected immediately.
        /// The "connected" state only arrives when the manager calls HandleExtensionRegistered, and
        /// the first-lookup logging flag is reset on every connect attempt that reaches
        /// registration.
        /// </summary>
        protected override void PerformConnect2()
        {
            connectIVR();
            _extension = CreateExtension();
            if (_extension == null)
            {
                CallOnDisconnected();
                return;
            }

            if (OzPbxExtensionManager.Instance == null)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Cannot connect extension, PBX service is not running!");
                CallOnDisconnected();
                return;
            }

            OzPbxExtensionManager.Instance.TryAddExtension(_extension);
            firstLookupAfterConnect = true;
        }

        /// <summary>
        /// Overridable hook; returning null makes PerformConnect2 give up the connection.
        /// </summary>
        protected virtual IExtensionBase CreateExtension()
        {
            return this;
        }

        #region IExtensionBase implementation

        public virtual void HandleExtensionRegistered()
        {
            CallOnConnected();
        }

        public virtual void HandleExtensionUnregistered()
        {
            CallOnDisconnected();
        }

        #endregion

        /// <summary>
        /// Unregistering should lead the manager to call HandleExtensionUnregistered, which reports
        /// the disconnect.
        /// </summary>
        protected override void PerformDisconnect2()
        {
            if (_extension != null)
            {
                OzPbxExtensionManager.Instance.TryRemoveExtension(_extension);
            }
        }
        /// <summary>
        /// Sample statements offered in the SQL template list for the outgoing calls table.
        /// </summary>
        protected override void fillSQLTemplates(OzSQLTemplate_Manager lastSQLCommands)
        {
            lastSQLCommands.AddTemplate("INSERT INTO ozekicallsout (status,receiver,msg) VALUES ('send','1451','This is Ozeki Phone System. Nice to meet you.');");
            lastSQLCommands.AddTemplate("SELECT * from ozekicallsout;");
            lastSQLCommands.AddTemplate("SHOW TABLES;");
        }
        #endregion

        #region IVR implementation for PBXExtensions
        /// <summary>
        /// Creates all three handler lists and the initial log source. It runs at load or create
        /// time, before any connect clears the lists.
        /// </summary>
        private void initIVR()
        {
            _callHandlers = new ConcurrentList<OzIVRCallHandler>();
            _outHandlers = new ConcurrentList<OzIVRRequestHandler>();
            _inHandlers = new ConcurrentList<OzIVRCallHandler>();
            logger = this.LogSource;
        }


        /// <summary>
        /// Clears the lists on each connect, so handlers from an earlier connection are no longer
        /// tracked. The handlers themselves are not stopped here.
        /// </summary>
        private void connectIVR()
        {
            _callHandlers.Clear();
            _outHandlers.Clear();
            _inHandlers.Clear();
        }

        public void OnMessageReceived(Message message)
        {
            // noop, not used for IVR extensions
        }

        /// <summary>
        /// Checks a script against the response syntax (unlike RunRequestScript, which checks
        /// request syntax). Any result code other than 200 is logged and reported as invalid.
        /// </summary>
        public bool IsValidOzML(string script)
        {
            OzMLEngine engine = new OzMLEngine(new OzApi_Context() { User = this });
            OzApi_CommandResultStandard selectResult = engine.IsValidResponseSyntax(script);

            if (selectResult.Code != 200)
            {
                OzLogger.Log(logger, LogLevel.Error, string.Format("Invalid OzML syntax: {0}, {1}", selectResult.Code, selectResult.Message));
                return false;
            }
            return true;
        }
        private void CallHandlerCompleted(object sender, EventArgs e)
        {
            _callHandlers.TryRemove((OzIVRCallHandler)sender);
        }

        public string Type
        {
            get { return "IvrExtension"; }
        }

        #endregion

        #region properties

        /// <summary>
        /// The extension's phone number is stored as the connection name, so changing it renames
        /// the connection and changes the number dialed to reach it.
        /// </summary>
        [OzA_Validator(typeof(OzValidator_ExtensionNameOrPhoneNumber))]
        [OzA_Details_ControlTable("Phone number", Section = "Connection", Order = 3)]
        [OzA_Form("ExtensionPhoneNumber", Label = "Phone number", Description = "Please provide the phone number to use to call this extension.", Popup = "This is the extension phone number. For example if you use 4 digit extension numbers, this can be 1234. This is the phone number you will have to dial to reach this extension from a desktop phone.", TabPage = "General", GroupBox = "Connection", Order = 0)]
        [DataMember]
        public string ExtensionID
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        [OzA_Form(Visibility = OzVisibility.Hidden)]
        public override string NameAtDomain
        {
            get { return base.NameAtDomain; }
            set { base.NameAtDomain = value; }
        }

        /// <summary>
        /// Exposes this connection as the status indicator shown in the details table.
        /// </summary>
        [OzA_Details_ControlTable("Availability", Section = "Connection", Type = typeof(OzGPC_ConnectionStatusIndicationLed), Order = 4)]
        public IOzConnectionManagement ConnectionStatusIndicationLed
        {
            get { return this; }
        }

        #endregion

        #region constructor


        protected void MatchID(string name)
        {
            if (name.Contains("@"))
            {
                ID = name;
            }
            else
            {
                ID = name + "@localhost";
            }
        }

        public OzC_DatabaseCalls()
        {
        }
        /// <summary>
        /// ExtensionID's setter already writes Name, so both lines set the same value.
        /// </summary>
        public OzC_DatabaseCalls(string phoneNumber)
        {
            ExtensionID = phoneNumber;
            Name = phoneNumber;
        }
        #endregion


        /// <summary>
        /// Sealed so that subclasses cannot skip initIVR; they extend initialization through
        /// PerformInitLoadedOrCreated5, which runs afterwards.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {
            initIVR();
            PerformInitLoadedOrCreated5(createAction);
        }

        protected virtual void PerformInitLoadedOrCreated5(OzCreateAction createAction)
        {

        }





        /// <summary>
        /// Adds nothing to the base disposal; running handlers are not stopped here.
        /// </summary>
        protected override void SafeDispose()
        {

            base.SafeDispose();
        }

    }


    #region MS Access
    /// <summary>
    /// Variant of the database call extension preconfigured for an MS Access database.
    /// </summary>
    [OzA_NiceTypeName("MS Access Calls", ShortName = "MS Access", LCFrist = "MS Access")]
    [OzA_Icon("OzDatabaseConnection_MSAccess.svg", Mini16x16 = "OzDatabaseConnection_MSAccessMini.svg")]
    [DataContract(Name = "OzC_DBCalls_MSAccess", Namespace = "Ozeki")]
    [OzA_Description(Description = "Setup two database tables in your database server: ozekicallsout and ozekicallsin. Ozekicallsout will be use for making automated calls, the other will be used for receiving calls. To make a call, insert an OZML script into the ozekicallsout table, the phone system will be pick it up and make the call according to the script. When an incoming call comes in Ozeki will look for a script in the ozekicallsin table.",
                     Description100 = "With the help of this connection you can use your database server to make and receive phone calls",
                     DescriptionTitle = "SQL messaging", Order = 51)]
    public class OzC_DBCalls_MSAccess : OzC_DatabaseCalls, IOzPbxExtensionWithNumber
    {
        /// <summary>
        /// Selects the MS Access connection type and connection string generator at construction.
        /// </summary>
        public OzC_DBCalls_MSAccess()
        {
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.MSAccess;
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_MSAccess();
        }

        /// <summary>
        /// Sets the database connection type after the base initialization has run initIVR.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated5(OzCreateAction createAction)
        {
            ConfigOfDBConnection.DBType = typeof(OzC_Database_MSAccess);
        }
    }
    #endregion

}
