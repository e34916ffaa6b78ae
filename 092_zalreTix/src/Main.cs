/*
 * Answers incoming SMS messages from a line-based script. Each entry in the script is a regex
 * condition followed by SQL lines. The first condition that matches picks the entry, and its SQL
 * runs against the database. Every result row becomes a reply message. OnInit has to run first: it
 * works out the config and script paths, loads saved settings, writes a default script if none
 * exists, and creates the shared db object that the connect, message and shutdown handlers all
 * use. Settings posted from the "Database setup" form are saved, applied to the fields and
 * followed by a reconnect. The three from/to replacement pairs are applied to every
 * message-derived value before it is put into SQL text.
 */
using ozApplicationAPI;
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace zalreTix
{
    public class Main : OzApplicationEventsImpl
    {
        /// <summary>
        /// OnInit and OnFormPost compare connectionString against this exact text and do not
        /// connect while the two are equal. A setup that was never saved therefore starts without a
        /// database connection.
        /// </summary>
        private const string DefaultConnectionString = "Provider=SQLNCLI;Server=YourServer;Database=YourDatabase;UID=YourUsername;PWD=YourPassword;";
        private const string ConfigFormName = "zalreTix.Form1";
        /// <summary>
        /// Set in OnInit from SmsServer.GetConfigDir(). Both the settings file and the default
        /// script file are built from this directory.
        /// </summary>
        private string configDir = "";
        private string configFileName = "";
        private string connectionString = DefaultConnectionString;
        private string connectionType = "OleDB";
        /// <summary>
        /// Used to format the sent and received times that replace $senttime and $receivedtime.
        /// Those two values are inserted without passing through EscapeSqlValue.
        /// </summary>
        private string dateFormatString = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Created in OnInit and never replaced afterwards. ConnectToDatabase,
        /// IsConnectedToDatabase, DisConnectFromDatabase and ExecuteCommands all dereference it, so
        /// none of them may run before OnInit.
        /// </summary>
        private ozDatabase.ozSQL db;
        /// <summary>
        /// Starts empty and is set in OnInit to sqlscript.txt in the config directory. It is
        /// overwritten only by a non-empty SQLScriptFile setting.
        /// </summary>
        private string scriptFileName = "";
        /// <summary>
        /// Three ordered from/to pairs that EscapeSqlValue applies in turn. With these defaults, a
        /// value O'Brien "x" becomes O''Brien ""x"".
        /// </summary>
        private string sqlValueReplaceFrom1 = "'";
        private string sqlValueReplaceFrom2 = "\"";
        private string sqlValueReplaceFrom3 = "\\";
        private string sqlValueReplaceTo1 = "''";
        private string sqlValueReplaceTo2 = "\"\"";
        private string sqlValueReplaceTo3 = "\\\\";

        private void SetConfigData(Hashtable configData)
        {
            // GetString turns a missing key into "". Every setting read here except the script
            // file is therefore overwritten with "" when its key is absent. An empty replace-from
            // value makes EscapeSqlValue skip that pair.
            connectionString = GetString(configData["DBConnectionString".ToUpper()]);
            connectionType = GetString(configData["DBConnectionType".ToUpper()]);
            dateFormatString = GetString(configData["DateFormatString".ToUpper()]);
            string script = GetString(configData["SQLScriptFile".ToUpper()]);
            // The script path keeps its current value when the setting is blank. This way the
            // default path set in OnInit survives a form that leaves the field empty.
            if (script.Length > 0)
                scriptFileName = script;
            sqlValueReplaceFrom1 = GetString(configData["SQLVALUEREPLACEFROM1".ToUpper()]);
            sqlValueReplaceTo1 = GetString(configData["SQLVALUEREPLACETO1".ToUpper()]);
            sqlValueReplaceFrom2 = GetString(configData["SQLVALUEREPLACEFROM2".ToUpper()]);
            sqlValueReplaceTo2 = GetString(configData["SQLVALUEREPLACETO2".ToUpper()]);
            sqlValueReplaceFrom3 = GetString(configData["SQLVALUEREPLACEFROM3".ToUpper()]);
            sqlValueReplaceTo3 = GetString(configData["SQLVALUEREPLACETO3".ToUpper()]);
        }

        private Hashtable GetConfigData()
        {
            // Builds the key/value set that the setup form is filled from. GetFormWithSettings
            // adds the form name to this same table.
            Hashtable retData = new Hashtable();
            retData.Add("DBConnectionString", connectionString);
            retData.Add("DBConnectionType", connectionType);
            retData.Add("DateFormatString", dateFormatString);
            retData.Add("SQLScriptFile", scriptFileName);
            retData.Add("SQLVALUEREPLACEFROM1", sqlValueReplaceFrom1);
            retData.Add("SQLVALUEREPLACETO1", sqlValueReplaceTo1);
            retData.Add("SQLVALUEREPLACEFROM2", sqlValueReplaceFrom2);
            retData.Add("SQLVALUEREPLACETO2", sqlValueReplaceTo2);
            retData.Add("SQLVALUEREPLACEFROM3", sqlValueReplaceFrom3);
            retData.Add("SQLVALUEREPLACETO3", sqlValueReplaceTo3);
            return retData;
        }

        public override void OnInit()
        {
            configDir = SmsServer.GetConfigDir();
            // The settings file and the script file sit side by side in the config directory,
            // joined with the platform separator.
            configFileName = configDir + Path.DirectorySeparatorChar + "dbconnection.txt";
            string scriptFile = configDir + Path.DirectorySeparatorChar + "sqlscript.txt";
            // The default script path is set before any saved settings are loaded, so a non-empty
            // SQLScriptFile setting can still override it in SetConfigData.
            scriptFileName = scriptFile;

            // Saved settings are loaded only if the settings file exists. On a first start the
            // field defaults stay in effect.
            if (new FileInfo(configFileName).Exists)
            {
                SmsServer.LoadForm(ConfigFormName, configFileName, out Hashtable postData);

                SetConfigData(postData);
            }

            // Runs after the settings are loaded. It still writes to the default path, even when
            // the settings point scriptFileName somewhere else. Nothing is written if that file
            // already exists.
            MakeDefaultScript(scriptFile);
            RegisterMenuItems();

            // The connection type and string are passed in here, but ConnectToDatabase sets them
            // again before every connect. That way, values changed later through the form take
            // effect without rebuilding db. The onLog callback routes the database layer's log
            // lines through SqlLog.
            db = new ozDatabase.ozSQL(ozDatabase.ozSQL.getConnectionType(connectionType), connectionString, null, new object())
            {
                onLog = SqlLog
            };

            if (connectionString != DefaultConnectionString)
            {
                ConnectToDatabase();
            }
        }

        public override bool OnGetConfigFormTabVisibility(string tabName)
        {
            // Every branch returns true, so all configuration tabs, named or not, are shown.
            switch (tabName)
            {
                case "General":
                    return true;

                case "ServicePeriod":
                    return true;

                case "Logging":
                    return true;

                case "Advanced":
                    return true;

                default:
                    return true;
            }
        }

        public override OzApplicationDescription OnGetDescription()
        {
            return new OzApplicationDescription()
            {
                ServiceName = "Autoreply database",
                ServiceIcon80X56 = "dbreply.gif",
                ServiceDescription = "This is an autoreply application, that allows you to setup keywords that trigger SQL queries in a database. SQL queries can return response messages based on information in database tables. (Hint: A keyword is the first word in the SMS message.) More information is available at <a href='https://sms-docs.example/index.php?owpn=2392'>https://sms-docs.example/index.php?owpn=2392</a>",
                ServiceDescriptionShort = "An autoreply application that interacts with your database.",
                ServiceGroup = "Incoming SMS message processing and autoresponding services",
                LicenceName = "ARD"
            };
        }

        private void RegisterMenuItems()
        {
            SmsServer.RegisterMenuItem("Database setup", true, true);
            SmsServer.RegisterMenuItem("Script file", true, true);
        }

        public override object OnMenuItemClick(string menuItemName)
        {
            switch (menuItemName)
            {
                // Returns a Hashtable naming the form plus its current values. The script item
                // returns an HTML string instead, and unknown items return an empty string.
                case "Database setup": return GetFormWithSettings();
                case "Script file":
                    return DisplayScriptFile(scriptFileName);

                default: return "";
            }
        }

        public override Object OnFormPost(Hashtable postData, string menuItemName)
        {
            if (menuItemName == "Database setup")
            {
                // The posted values are saved to the settings file first, then applied to the
                // fields. The reconnect below therefore uses the values that were just submitted.
                SmsServer.SaveForm(ConfigFormName, configFileName, postData);
                SetConfigData(postData);

                if (connectionString != DefaultConnectionString)
                {
                    ConnectToDatabase();
                }

                // Returns the form rebuilt from the fields, so the page shows the values now in
                // effect.
                return GetFormWithSettings();
            }

            return "";
        }

        private Hashtable GetFormWithSettings()
        {
            Hashtable retVal = GetConfigData();

            // The formName key tells the caller which form to render with these values.
            retVal.Add("formName", ConfigFormName);

            return retVal;
        }

        public override void OnShutdown()
        {
            DisConnectFromDatabase();
        }

        public override bool OnMessageReceviedSendResponse(OzApplicationSMS sms, out OzApplicationSMS responseSms)
        {
            // The out parameter has to be assigned on every path, including the early return when
            // no database connection can be made.
            responseSms = new OzApplicationSMS();

            // An existing connection is reused. A connect attempt is made only when db reports it
            // is not connected, and failing that attempt is the only case that returns false.
            if (!IsConnectedToDatabase() && !ConnectToDatabase())
            {
                return false;
            }

            responseSms = new OzApplicationSMS();
            responseSms.Receiver = sms.Sender;

            // return true means that the solution has responded or tried to respond
            // return false means that the solutions want other solutions (for example services like split, or smpp ...) to continue responding

            try
            {
                OzApplicationSMS[] responses = GetResponses(sms);

                // Every response except the last is sent right away. The last one goes back
                // through responseSms. With three rows, rows 0 and 1 are sent here and row 2
                // becomes the reply.
                for (int i = 0; i < responses.Length - 1; i++)
                {
                    SmsServer.SendMessage(responses[i]);
                }

                // With no responses the reply is null, yet true is still returned below. A failure
                // while building responses is logged and also returns true, leaving responseSms as
                // the object whose Receiver was set above.
                responseSms = (responses.Length == 0) ? null : responses[responses.Length - 1];
            }
            catch (Exception e)
            {
                SmsServer.Log("ERROR 4001: Cannot create response SMS messages. " + e.Message);
            }

            return true;
        }

        private bool ConnectToDatabase()
        {
            // Copying the current settings onto db before connecting means a connect after a form
            // post uses the new string and type.
            db.connectionString = connectionString;
            db.connectionStringType = ozDatabase.ozSQL.getConnectionType(connectionType);
            return db.connect();
        }

        private void DisConnectFromDatabase()
        {
            db.disConnect();
        }

        private bool IsConnectedToDatabase()
        {
            return db.connected;
        }

        private OzApplicationSMS[] GetResponses(OzApplicationSMS sms)
        {
            // The keyword, sender and message text read here are what the n, s, m and k conditions
            // are matched against.
            string messageKeyword = sms.GetKeyWord();
            string messageSender = sms.Sender;
            string messageData = sms.MessageData;

            ArrayList responses = new ArrayList();

            // The path is copied into a local, so a form post during processing cannot change
            // which file this call reads.
            string scriptFileName = this.scriptFileName;

            SmsServer.Log("INFO 4105: Parsing script file '" + scriptFileName + "'");

            try
            {
                FileInfo fi = new FileInfo(scriptFileName);

                if (!fi.Exists)
                {
                    SmsServer.Log("ERROR 4002: SQL script file (" + scriptFileName + ") does not exists. See https://sms-docs.example/index.php?owpn=2392 for more information!");
                    return new OzApplicationSMS[0];
                }

                TextReader tr = new StreamReader(scriptFileName);
                string fileContent = tr.ReadToEnd();
                // Removing carriage returns before splitting on newlines makes Windows and Unix
                // line endings produce the same lines. A final newline leaves one trailing empty
                // element.
                string[] allLines = fileContent.Replace("\r", "").Split('\n');
                tr.Close();

                int i = 0;
                //lines we need to execute after the condition is matched
                bool found = false;

                // The first matching condition line wins, and later entries are never checked.
                // When the loop ends after a match, i has already moved to the line just after the
                // condition.
                while (i < allLines.Length && !found)
                {
                    string aLine = allLines[i].Trim();
                    if (aLine.Length > 0)
                    {
                        // A line counts as a condition only if it starts with a lowercase n, s, m
                        // or k and does not start with "select" in any case. Comment lines
                        // starting with '#' and uppercase SQL lines are passed over.
                        if ((aLine[0] == 'n' || aLine[0] == 's' || aLine[0] == 'm' || aLine[0] == 'k') && !aLine.ToLower().StartsWith("select"))
                        {
                            // The rest of the line after the option letter is the regex.
                            // Regex.Match is not anchored, so "k^RED" needs the ^ to require the
                            // keyword to start with RED, while "m.*ALERT.*" matches ALERT
                            // anywhere. An invalid pattern throws, and the catch below logs it.
                            string condition = aLine.Substring(1);
                            string value = "";

                            switch (aLine[0])
                            {
                                case 'n':
                                    // 'n' and 's' both test the sender number.
                                    value = messageSender;
                                    break;

                                case 's':
                                    value = messageSender;
                                    break;

                                case 'm':
                                    value = messageData;
                                    break;

                                case 'k':
                                    value = messageKeyword;
                                    break;
                            }

                            var match = Regex.Match(value, condition, RegexOptions.IgnoreCase);
                            if (match.Success)
                            {
                                found = true;
                                SmsServer.Log("INFO 4101: Found matching condition in line " + i + ": '" + aLine + "'");
                            }
                        }
                    }

                    i++;
                }

                if (!found)
                {
                    SmsServer.Log("INFO 4102: No matching conditons found for message " + sms);
                    return new OzApplicationSMS[0];
                }

                ArrayList executeLines = new ArrayList();
                // we are located when the condition is matched 
                bool comm = false;
                // Collects the action lines of the matched entry until the first blank line. The
                // blank line ends the loop without moving i.
                while (i < allLines.Length && !comm)
                {
                    string aLine = allLines[i].Trim();

                    if (aLine.Length > 0)
                    {
                        // Comment lines and lowercase condition-like lines inside an entry are
                        // skipped and do not end it. A lowercase "select" line is kept as SQL.
                        if (aLine[0] == 's' || aLine[0] == 'n' || aLine[0] == 'm' || aLine[0] == 'k' || aLine[0] == '#')
                        {
                            if (!aLine.ToLower().StartsWith("select"))
                            {
                                i++;
                                continue;
                            }
                        }
                    }

                    // Once trimmed, a whitespace-only line counts as blank, so it closes the entry
                    // just like an empty line.
                    if (aLine.Length == 0)
                    {
                        comm = true;
                    }
                    else
                    {
                        executeLines.Add(aLine);
                        i++;
                    }
                }

                // A condition followed directly by a blank line, or by only comments, matches but
                // leaves nothing to run.
                if (executeLines.Count == 0)
                {
                    SmsServer.Log("INFO 4103: No SQL commands found to execute for message " + sms);
                    return new OzApplicationSMS[0];
                }

                // Only reached when a condition matched and at least one SQL line was collected.
                // Every other path leaves responses empty.
                responses = ExecuteCommands(sms, executeLines);
            }
            catch (Exception e)
            {
                SmsServer.Log("ERROR 4002: Cannot process script file (" + scriptFileName + "). " + e.Message + " See https://sms-docs.example/index.php?owpn=2392 for more information!");
            }

            // Copies the ArrayList into a typed array. On an exception the list is still empty, so
            // the caller gets a zero-length array.
            OzApplicationSMS[] responseArray = new OzApplicationSMS[responses.Count];
            for (int i = 0; i < responses.Count; i++)
            {
                responseArray[i] = (OzApplicationSMS)responses[i];
            }

            return responseArray;
        }

        private ArrayList ExecuteCommands(OzApplicationSMS sms, ArrayList executeLines)
        {
            ArrayList executeResponses = new ArrayList();

            string keyWord = sms.GetKeyWord();
            string sender = sms.Sender;
            string recipient = sms.Receiver;
            // The times are formatted once with dateFormatString and reused for every SQL line.
            string sentDateTime = sms.SentTime.ToString(dateFormatString);
            string receiveDateTime = sms.ReceivedTime.ToString(dateFormatString);

            string[] repF = GetReplaceFrom();
            string[] repT = GetReplaceTo();

            string rawMessageData = sms.MessageData;
            string smsData = EscapeSqlValue(rawMessageData, repF, repT);
            // $after is the message text with its first keyWord.Length characters removed, so any
            // separator that follows is kept. With keyword RED and text "RED 5", $after is " 5".
            // It is "" when the text is no longer than the keyword.
            string escapedAfter = rawMessageData.Length > keyWord.Length ? EscapeSqlValue(rawMessageData.Substring(keyWord.Length), repF, repT) : "";

            string escapedKeyWord = EscapeSqlValue(keyWord, repF, repT);
            string escapedSender = EscapeSqlValue(sender, repF, repT);
            string escapedRecipient = EscapeSqlValue(recipient, repF, repT);
            string escapedMessageType = EscapeSqlValue(sms.MessageType, repF, repT);
            string escapedMessageId = EscapeSqlValue(sms.MessageId, repF, repT);
            string escapedOperatorNames = EscapeSqlValue(sms.OperatorNames, repF, repT);

            for (int i = 0; i < executeLines.Count; i++)
            {
                string sqlComm = (string)executeLines[i];

                // Placeholders are replaced by plain text substitution in this fixed order. Each
                // value is escaped once beforehand and reused for every line.
                sqlComm = sqlComm.Replace("$sender", escapedSender);
                sqlComm = sqlComm.Replace("$receiver", escapedRecipient);
                sqlComm = sqlComm.Replace("$originator", escapedSender);
                sqlComm = sqlComm.Replace("$recipient", escapedRecipient);
                // $messagedata and $msg insert the same escaped full text.
                sqlComm = sqlComm.Replace("$messagedata", smsData);
                sqlComm = sqlComm.Replace("$keyword", escapedKeyWord);
                sqlComm = sqlComm.Replace("$after", escapedAfter);
                sqlComm = sqlComm.Replace("$msg", smsData);
                sqlComm = sqlComm.Replace("$senttime", sentDateTime);
                sqlComm = sqlComm.Replace("$receivedtime", receiveDateTime);
                sqlComm = sqlComm.Replace("$messagetype", escapedMessageType);
                sqlComm = sqlComm.Replace("$id", escapedMessageId);
                sqlComm = sqlComm.Replace("$operator", escapedOperatorNames);

                // The message is split into words on runs of non-word characters, giving the
                // values for $1, $2 and so on. "RED 5 now" gives $1=RED, $2=5, $3=now. Leading
                // punctuation produces an empty first element.
                Regex sep = new Regex(@"\W+");
                string[] values = sep.Split(sms.MessageData);

                try
                {
                    // Numbers are replaced from highest to lowest so that "$12" is filled before
                    // "$1" could match its first two characters. With twelve words, j=11 handles
                    // $12 and $U12 before j=0 handles $1 and $U1. $U inserts the uppercased word.
                    for (int j = values.Length - 1; j >= 0; j--)
                    {
                        sqlComm = sqlComm.Replace("$" + (j + 1), EscapeSqlValue(values[j], repF, repT));
                        sqlComm = sqlComm.Replace("$U" + (j + 1), EscapeSqlValue(values[j].ToUpper(), repF, repT));
                    }
                }
                catch (Exception)
                {
                }

                string retMsg;

                ArrayList colMsg;

                // If a statement fails, the connection is reset and the loop moves on to the next
                // SQL line. Later lines of the same entry still run.
                if (!db.mExec(sqlComm, out colMsg, out retMsg))
                {
                    db.reconnect();
                    continue;
                }

                // The row count is logged for any SELECT and for any other statement that returned
                // rows.
                if (sqlComm.ToUpper().StartsWith("SELECT") || colMsg.Count > 0)
                {
                    SmsServer.Log("INFO 4111: " + colMsg.Count + " row(s) in result set.");
                }

                for (int j = 0; j < colMsg.Count; j++)
                {
                    string[] values2 = (string[])colMsg[j];

                    // A row with fewer than two columns stops all processing. The responses built
                    // so far are returned, and the remaining SQL lines are not run.
                    if (values2.Length < 2)
                    {
                        SmsServer.Log("ERROR 4003: The result must contain at least two columns: recipient,messagetext. Invalid SQL query: " + sqlComm);
                        return executeResponses;
                    }

                    OzApplicationSMS responseSms = new OzApplicationSMS();

                    // The columns map by position: 0 receiver, 1 message text (both trimmed), 2
                    // message type, 3 sender, 4 operator names, 5 Tag, 6 Tag2. Any column past the
                    // row's length leaves that property at its default.
                    responseSms.Receiver = values2[0].Trim();
                    responseSms.MessageData = values2[1].Trim();
                    if (values2.Length > 2)
                    {
                        responseSms.MessageType = values2[2];
                    }
                    if (values2.Length > 3)
                    {
                        responseSms.Sender = values2[3];
                    }
                    if (values2.Length > 4)
                    {
                        responseSms.OperatorNames = values2[4];
                    }
                    if (values2.Length > 5)
                    {
                        responseSms.Tag = values2[5];
                    }
                    if (values2.Length > 6)
                    {
                        responseSms.Tag2 = values2[6];
                    }

                    executeResponses.Add(responseSms);
                }
            }

            return executeResponses;
        }

        private static string EscapeSqlValue(string value, string[] replaceFrom, string[] replaceTo)
        {
            // A null or empty value is returned unchanged, so a missing sender or id is passed
            // through as is.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // The pairs are applied one after another, so a later pair also acts on the output of
            // an earlier one. An empty from value is skipped, and a null to value deletes every
            // match.
            for (int i = 0; i < replaceFrom.Length; i++)
            {
                if (!string.IsNullOrEmpty(replaceFrom[i]))
                {
                    value = value.Replace(replaceFrom[i], replaceTo[i] ?? "");
                }
            }

            return value;
        }

        private string DisplayScriptFile(string filename)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<center><br>");
                sb.Append("<FONT style='font-size:16px;font-weight:bold;font-color=#ef57dd'>Script file</FONT><br><br>");
                sb.Append("<TABLE BORDER=1>");
                // The path and each script line are added to the HTML as they are, with no
                // encoding.
                sb.Append("<TR bgcolor=#ceceef><TD><b>" + filename + "</b></TD></TR>");
                sb.Append("<TR BGCOLOR=#dedede><TD><PRE>");

                FileInfo fi = new FileInfo(filename);

                // A missing file returns only the error text instead of the table started above.
                if (!fi.Exists)
                {
                    string error = "ERROR 4006: Cannot find script file: " + filename;
                    SmsServer.Log(error);

                    return error;
                }

                string[] lines;
                using (StreamReader sr = new StreamReader(filename))
                {
                    lines = sr.ReadToEnd().Replace("\r", "").Split('\n');
                }

                for (int i = 0; i < lines.Length; i++)
                {
                    string aLine = lines[i];
                    string COLOR = "black";
                    string STARTBOLD = "";
                    string ENDBOLD = "";

                    // Colouring follows the first non-blank character: '#' green, k, m or n red
                    // and bold, anything else dark blue. Blank lines stay black. Lines starting
                    // with 's' get the dark blue default even though GetResponses treats them as
                    // conditions.
                    if (aLine.Trim().Length > 0)
                    {
                        switch (aLine.Trim()[0])
                        {
                            case '#':
                                COLOR = "green";
                                break;

                            case 'k':
                                COLOR = "red";
                                STARTBOLD = "<B>";
                                ENDBOLD = "</B>";
                                break;

                            case 'm':
                                COLOR = "red";
                                STARTBOLD = "<B>";
                                ENDBOLD = "</B>";
                                break;

                            case 'n':
                                COLOR = "red";
                                STARTBOLD = "<B>";
                                ENDBOLD = "</B>";
                                break;

                            default:
                                COLOR = "#303060";
                                break;
                        }
                    }

                    sb.Append("<FONT COLOR='" + COLOR + "'>" + STARTBOLD);
                    sb.Append(aLine);
                    sb.Append(ENDBOLD + "</FONT>\r\n");
                }

                sb.Append("</PRE></TD></TR>");
                // The count includes the trailing empty element produced by a final newline.
                sb.Append("<TR bgcolor=#ceceef><TD><b>Total number of lines: " + lines.Length + "</b></TD></TR>");
                sb.Append("</TABLE>");

                return sb.ToString();
            }
            catch (Exception e)
            {
                string error = "ERROR 4007: Cannot display script file. Reason: " + e.Message;
                SmsServer.Log(error);
                return error;
            }
        }

        private void MakeDefaultScript(string fileName)
        {
            try
            {
                // An existing script is never overwritten. The default is written only on the
                // first start, or after the file has been removed.
                if (new FileInfo(fileName).Exists)
                {
                    return;
                }

                // The file is opened in append mode with Unicode (UTF-16) encoding. The existence
                // check above means it is always new at this point.
                using (StreamWriter sw = new StreamWriter(fileName, true, Encoding.Unicode))
                {
                    sw.Write(@"###########################################################################
# Default script file for Autoreply configuraiton. This script
# is executed every time a new message is sent to the system 
# from a mobile phone
# 
# Entry:
#     One entry contains a single condition line that starts
#     with a condition option. The condition line is followed
#     by one or more action lines. Action lines contain SQL
#     commands. The entry is closed by an empty line  
#
# Condition options:
#     n - if the sender telephone number matches the pattern
#     m - it the message text matches the pattern
#     k - if the keyword matches the pattern. (The keyword is first word 
#         of the messages. The keyword is converted to uppercase)
#
# Action:
#     Each line contains an SQL command. Before the SQL commands: 
#     are executed on the database, the following words are replaced:
#     $originator - is replaced to the sender telephone number of the messages 
#     $sender - is replaced to the sender telephone number of the messages (an alias for originator)
#     $recipient - is replaced to the telephone number that received the message 
#     $receiver - is replaced to the telephone number that received the messages (an alias for recipient)
#     $messagedata - is replaced to the message text
#     $keyword - is replaced to the keyword in the message
#     $after - is replaced to the message the message text after the keyword in the message
#     $senttime - is replaced to the timestamp, that represents when the message was sent
#     $receivedtime - is replaced to the timestamp, that represents when the message was received
#     $messagetype - is replaced to the message type (in most cases this will be SMS:TEXT)
#     $id - is replaced to the unique string identifier of the message
#     $operator - is replaced to the name of the service provider connection that received the message
#     
# Response:
#     The SQL commands in the Action section can return one or more response messages. 
#     A response message is a row in the result set of the SQL select. A row in the result
#     set should contain the following columns:
#     recipient - The 1st column in the result set (Mandatory)
#     messageData - The 2nd column in the result set (Mandatory)
#     messageType - The 3rd column in the result set (Optional)
#     sender - The 4th column in the result set (Optional)
#     operatorNames - The 5th column in the result set (Optional)
#
# Comments:
#     The hashmark sign (#) marks a single line comment
###########################################################################

###########################################################################
#Condition: 
#    The sender number starts with +44
#Action: 
#    One SQL statement is specified. Before the statement
#    is executed the word '$sender' is resplaced to the
#    phone number of the person who sent the message to the
#    system.  
#

n^\+44.*
SELECT '$sender',messagetext FROM defaultresponse 

###########################################################################
#Condition: 
#    The message startes with the keyword: RED
#Action: 
#    Two SQL statements are executed, the first one
#    updates a database table, the second one returns a
#    response message

k^RED
UPDATE stats SET incoming = incoming+1 WHERE keyword='RED'; 
SELECT '$sender',messagetext from defaultresponse where keyword='RED'

###########################################################################
#Condition: 
#    Message text contains the word ALERT
#Action: 
#    Many messages will be sent to the recipients stored in 
#    the alertrecipients database table

m.*ALERT.*
SELECT recipients,'Alert, somebody broke in!' FROM alertrecipients

###########################################################################
#Condition: 
#    All incoming messages (coming from any phone number)
#Action: 
#    Select a response based on keyword

n.*
SELECT '$sender',messagetext from keywordresponse where keyword='$keyword'

");
                }
            }
            catch (Exception e)
            {
                SmsServer.Log("ERROR 4004: Cannot create default script file " + fileName + ". " + e.Message);
            }
        }

        public String[] GetReplaceFrom()
        {
            // Both arrays keep the same index order, so EscapeSqlValue pairs from[i] with to[i].
            return new[] { sqlValueReplaceFrom1, sqlValueReplaceFrom2, sqlValueReplaceFrom3 };
        }

        public String[] GetReplaceTo()
        {
            return new[] { sqlValueReplaceTo1, sqlValueReplaceTo2, sqlValueReplaceTo3 };
        }

        private void SqlLog(string logEntry)
        {
            SmsServer.Log("INFO 4110: " + logEntry);
        }

        private static string GetString(Object o)
        {
            // A null value becomes "". A value that is not a string throws InvalidCastException.
            return (string)o ?? "";
        }
    }
}
