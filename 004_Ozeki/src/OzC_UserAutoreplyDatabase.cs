/*
 * Answers incoming messages by running SQL from a keyword script against a chosen database
 * connection. On connect, the connection ID, script, service window and database are checked in
 * order, and the resolved database is kept in _database for later queries. In checks each message
 * against the service window first. Then parseAutoReplyDatebaseScript picks the first script entry
 * whose condition matches, and ExecuteCommands fills in the placeholders and runs each SQL line of
 * that entry. Every result row becomes a reply, handed to sendReplyMessage on the connection the
 * message arrived on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Ozeki;

namespace Ozeki
{
    [OzA_NiceTypeName("Autoreply database", ShortName = "Autoreply SQL")]
    [OzA_Icon("AutoReplyDatabase_TypeIcon.svg")]
    [System.Runtime.Serialization.DataContract(Name = "OzC_UserAutoreplyDatabase", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "An autoreply application that interacts with your database. More information is available at: <br><a href='http://www.smsdocs.example/index.php?owpn=392' target='_blank'>http://www.smsdocs.example/index.php?owpn=392</a>", GroupBoxWidth = "500px")]
    [OzA_Description(DescriptionTitle = "Incoming message processing and autoresponding services", Order = 82, Description = "This is an autoreply application that allows you to setup keywords that trigger SQL queries in a database. SQL queries can return response messages based on information in database tables. (Hint: A keyword is the first word in the SMS message.) ")]
    public class OzC_UserAutoreplyDatabase : OzC_AutoReply
    {
        /// <summary>
        /// Set only by PerformConnect once the configured connection resolves; while it is null,
        /// ExecuteCommands returns null, which yields no replies.
        /// </summary>
        private OzC_Database _database;

        public override string CreateName(Type t)
        {
            return OzManagedItem_NameMaker.CreateNameByType(t, this);
        }


        #region Connection
        public OzConf_UserAutoreplyDatabase ConfigOfImpl
        {
            get
            {
                return Config as OzConf_UserAutoreplyDatabase;
            }
        }
        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_UserAutoreplyDatabase();
        }

        /// <summary>
        /// Each check below ends with CallOnDisconnected and return. CallOnConnected is reached
        /// only when the connection ID is set, LoadScript succeeds for the configured file and
        /// inline script, the service window starts strictly before it stops, and the database
        /// connection resolves.
        /// </summary>
        protected override void PerformConnect()
        {
            if (ConfigOfImpl == null || String.IsNullOrEmpty(ConfigOfImpl.ConnectionID))
            {
                CallOnDisconnected();
                return;
            }

            if (!LoadScript(ConfigOfImpl.SQLScriptFile, ConfigOfImpl.SQLReplyScript))
            {
                CallOnDisconnected();
                return;
            }

            if (ConfigOfImpl.ServiceStart >= ConfigOfImpl.ServiceStop)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Service period is invalid!");
                CallOnDisconnected();
                return;
            }

            _database = ConfigOfImpl.DatabaseConnection;
            if (_database == null)
            {
                CallOnDisconnected();
                return;
            }

            _database.Connect();
            CallOnConnected();
        }



        protected override void PerformDisconnect()
        {
            // With the script cleared, a message parsed after disconnect finds no condition line
            // and only logs an error.
            autoReplyScript = String.Empty;
            CallOnDisconnected();
        }
        #endregion

        /// <summary>
        /// Every path returns Processed, so system messages, messages outside the service window
        /// and messages with no matching entry all count as handled; only messages inside the
        /// window reach the script.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            OzMessage message = task.Message;
            if (message.IsSystemMessage())
            {
                return OzProcResult.Processed;
            }
            if (servicePeriod(message))
            {
                return OzProcResult.Processed;
            }

            sendAutoReplyMessage(message);

            return OzProcResult.Processed;
        }

        /// <summary>
        /// Each pair holds a recipient address and a reply text taken from one result row, and
        /// every reply goes back through the connection the message came in on.
        /// </summary>
        private void sendAutoReplyMessage(OzMessage message)
        {
            if (message == null)
            {
                return;
            }
            string inConnection = message.FromConnection;

            List<KeyValuePair<string, string>> messages;

            parseAutoReplyDatebaseScript(message, out messages);

            if (messages == null || messages.Count == 0)
            {
                return;
            }

            foreach (KeyValuePair<string, string> msg in messages)
            {
                sendReplyMessage(inConnection, msg);
            }
        }

        /// <summary>
        /// Makes two passes over the script lines, sharing the index i. The first pass tests
        /// condition lines until one matches: n and s compare the pattern with the sender address,
        /// m with the whole text and k with the uppercase keyword, all as case-insensitive regular
        /// expressions. The second pass starts right after the matching condition and collects that
        /// entry's SQL lines up to the next blank line, so only the first matching entry ever runs.
        /// </summary>
        private void parseAutoReplyDatebaseScript(OzMessage message, out List<KeyValuePair<string, string>> messages)
        {
            string keyWord = GetKeyWord(message.Text);
            string fromNumber = message.FromAddress;
            string sent = message.Text;
            messages = null;

            string[] lines = autoReplyScript.ToString().Replace("\r", "").Split('\n');

            int i = 0;
            bool found = false;
            while (i < lines.Length && !found)
            {
                string line = lines[i].Trim();

                if (string.IsNullOrEmpty(line))
                {
                    i++;
                }
                else
                {
                    // The pattern is everything after the one-letter option, so a line holding
                    // just k gives an empty pattern that matches any keyword.
                    string pattern = line.Substring(1);
                    string match = string.Empty;

                    // A line starting with select in any case goes to the default branch, so
                    // SELECT is never taken for an s condition. Lines starting with other
                    // characters, such as # comments or UPDATE, are stepped over too.
                    char controlCharacter = line.ToLower().StartsWith("select") ? ' ' : line[0];

                    switch (controlCharacter)
                    {
                        case 'n':
                            match = fromNumber;
                            break;
                        case 's':
                            match = fromNumber;
                            break;
                        case 'm':
                            match = sent;
                            break;
                        case 'k':
                            match = keyWord;
                            break;
                        default:
                            i++;
                            continue;
                    }

                    // Example: the text "red car" gives the keyword RED, so the sample line k^RED
                    // matches here, and i then moves past the condition line to its first SQL
                    // line.
                    if (Regex.Match(match, pattern, RegexOptions.IgnoreCase).Success)
                    {
                        found = true;
                    }
                    i++;
                }
            }

            if (!found)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "No matching conditons found for message " + message);
                return;
            }


            ArrayList executeLines = new ArrayList();
            bool execLinesDone = false;

            while (i < lines.Length && !execLinesDone)
            {
                string executable = lines[i].Trim();

                if (string.IsNullOrEmpty(executable))
                {
                    break;
                }

                // Apart from select lines, a line starting with n, s, m, k or # is skipped without
                // ending the entry; only a blank line or the end of the script ends it.
                if (!executable.ToLower().StartsWith("select"))
                {
                    char controlCharacter = executable[0];
                    switch (controlCharacter)
                    {
                        case 'n':
                        case 's':
                        case 'm':
                        case 'k':
                        case '#':
                            i++;
                            continue;
                    }
                }

                executeLines.Add(executable);
                i++;
            }

            if (executeLines.Count == 0)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "No SQL commands found to execute for message " + message);
                return;
            }

            // A null from ExecuteCommands, which happens when no database is connected, is treated
            // as an empty list, so the caller sees no replies.
            messages = new List<KeyValuePair<string, string>>();
            foreach (OzMessage reply in ExecuteCommands(message, executeLines) ?? new ArrayList())
            {
                messages.Add(new KeyValuePair<string, string>(reply.ToAddress, reply.Text));
            }
        }

        /// <summary>
        /// Each SQL line gets the standard placeholders first and then the positional word
        /// placeholders, and it runs to completion before the next line. A failed command, or a row
        /// with fewer than two columns, stops the loop and returns the replies built so far, so the
        /// later lines of the entry do not run.
        /// </summary>
        private ArrayList ExecuteCommands(OzMessage message, ArrayList executeLines)
        {
            ArrayList SMSList = new ArrayList();
            foreach (string exe in executeLines)
            {
                string sql = replaceStandardKeywords(exe, message);
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"\W+");

                // The text is split on runs of non-word characters: "RED car, 5" gives RED, car
                // and 5, so $1 becomes RED, $3 becomes 5 and $U2 becomes CAR. A text that begins
                // with a separator yields an empty first part.
                string[] parts = r.Split(message.Text);

                try
                {
                    // Counting down fills higher numbers first, so with twelve words $12 is
                    // replaced before the $1 pass could turn it into the first word followed by 2.
                    for (int i = parts.Length - 1; i >= 0; --i)
                    {
                        sql = sql.Replace("$" + (i + 1), parts[i]);
                        sql = sql.Replace("$U" + (i + 1), parts[i].ToUpper());
                    }
                }
                catch
                {
                }


                if (_database == null)
                {
                    return null;
                }
                OzSQLCommand command = _database.ExecuteAndWait(sql);

                string[][] data = command.Results;
                if (!command.IsSuccess.Value)
                {
                    OzLogger.Log(this.LogSource, LogLevel.Error, "Cannot execute SQL query " + sql + ". " + command.ExceptionObject.Message);
                    return SMSList;
                }
                if (sql.ToUpper().StartsWith("SELECT") || data.Length != 0)
                {
                    OzLogger.Log(this.LogSource, LogLevel.Debug, $"{data.Length} row(s) in result set.");
                }

                foreach (string[] row in data)
                {
                    if (row.Length < 2)
                    {
                        OzLogger.Log(this.LogSource, LogLevel.Error, "The result must contain at least two columns: recipient, messagetext. Invalid SQL query: " + sql);
                        return SMSList;
                    }

                    // Columns are read by position: recipient, text, an optional content type
                    // stored as the NG_ContentType tag, then an optional sender address. Columns
                    // after the fourth are not read.
                    OzMessage m = new OzMessage();
                    m.ToAddress = row[0].Trim();
                    m.Text = row[1].Trim();

                    if (row.Length > 2)
                    {
                        m.Tags.AddTag("NG_ContentType", row[2]);
                    }

                    if (row.Length > 3)
                    {
                        m.FromAddress = row[3];
                    }
                    SMSList.Add(m);
                }
            }
            return SMSList;
        }

        /// <summary>
        /// Checks if the actual time is within the service period.
        /// </summary>
        /// <param name="message"></param>
        /// <returns>true: Time is not within service period</returns>
        private bool servicePeriod(OzMessage message)
        {
            DateTime now = OzDateTime.Now;

            // Before ServiceStart the optional not-started text, and after ServiceStop the
            // optional expired text, goes straight back to the sender through Msg.Out, with the
            // addresses swapped and this application as the source connection. In both cases,
            // returning true keeps the script from running.
            if (ConfigOfImpl.ServiceStart > now)
            {
                if (ConfigOfImpl.UseNotStartedResponse)
                {
                    OzMessage serviceNotStartedMessage = new OzMessage()
                    {
                        FromAddress = message.ToAddress,
                        FromConnection = this.ID,
                        ToAddress = message.FromAddress,
                        ToConnection = message.FromConnection,
                        Text = ConfigOfImpl.NotStartedResponse
                    };

                    Msg.Out(serviceNotStartedMessage);
                }
                return true;
            }
            if (ConfigOfImpl.ServiceStop < now)
            {
                if (ConfigOfImpl.UseExpiredResponse)
                {
                    OzMessage serviceNotStartedMessage = new OzMessage()
                    {
                        FromAddress = message.ToAddress,
                        FromConnection = this.ID,
                        ToAddress = message.FromAddress,
                        ToConnection = message.FromConnection,
                        Text = ConfigOfImpl.ExpiredResponse
                    };

                    Msg.Out(serviceNotStartedMessage);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The text is trimmed first, so leading blanks do not give an empty keyword. "red, please"
        /// gives RED, a text with no separator is returned whole in upper case, and blank text
        /// gives an empty string.
        /// </summary>
        private static string GetKeyWord(string message)
        {
            string msg = message.Trim();
            if (string.IsNullOrEmpty(msg))
            {
                return string.Empty;
            }

            //find the first ' ', '.', ',', ';', '!', ':' after the keyword
            int space = msg.IndexOfAny(new char[] { ' ', '.', ',', ';', '!', ':', '\n', '\r' });

            //get keyword from message
            return (space > 0 ? msg.Substring(0, space) : msg).ToUpper();
        }

        /// <summary>
        /// GetReplaceFrom and GetReplaceTo are index-aligned, both following ReplaceCharacter1 to 3
        /// in order.
        /// </summary>
        private string[] GetReplaceFrom()
        {
            return new string[] {
                                ConfigOfImpl.ReplaceCharacter1.Key,
                                ConfigOfImpl.ReplaceCharacter2.Key,
                                ConfigOfImpl.ReplaceCharacter3.Key };
        }

        private string[] GetReplaceTo()
        {
            return new string[] {
                                ConfigOfImpl.ReplaceCharacter1.Value,
                                ConfigOfImpl.ReplaceCharacter2.Value,
                                ConfigOfImpl.ReplaceCharacter3.Value };
        }

        /// <summary>
        /// Applies the three configured rules in order to one message value; with the defaults,
        /// O'Brien becomes O''Brien. The script's own SQL text is not passed through here.
        /// </summary>
        private string valueReplace(string inSQLString)
        {
            replaceKeyValueIn(ref inSQLString, ConfigOfImpl.ReplaceCharacter1);
            replaceKeyValueIn(ref inSQLString, ConfigOfImpl.ReplaceCharacter2);
            replaceKeyValueIn(ref inSQLString, ConfigOfImpl.ReplaceCharacter3);
            return inSQLString;
        }

        /// <summary>
        /// Sender, recipient, text, keyword and $after pass through valueReplace, while timestamps,
        /// type and IDs are inserted unchanged. $after is the text past the keyword's length, so
        /// "red car" gives " car" with its separator kept.
        /// </summary>
        private string replaceStandardKeywords(string inSQLString, OzMessage message)
        {
            if (message == null)
            {
                return null;
            }

            string KeyWord = GetKeyWord(message.Text);
            string originalMessage = message.Text;


            //standard changes
            return inSQLString.Replace("$sender", valueReplace(message.FromAddress))
                .Replace("$receiver", valueReplace(message.ToAddress))
                .Replace("$originator", valueReplace(message.FromAddress))
                .Replace("$recipient", valueReplace(message.ToAddress))
                .Replace("$messagedata", valueReplace(originalMessage))
                .Replace("$keyword", valueReplace(KeyWord))
                .Replace("$after", valueReplace((originalMessage.Length > KeyWord.Length) ? originalMessage.Substring(KeyWord.Length) : ""))
                .Replace("$senttime", formattedDateTime(message.TimeToSend))
                .Replace("$receivedtime", formattedDateTime(message.ReceivedDate))
                .Replace("$messagetype", message.Tags.GetTag("NG_ContentType") ?? "")
                .Replace("$id", message.ID)
                .Replace("$operator", this.ID);

        }

        private void replaceKeyValueIn(ref string sql, KeyValuePair<string, string> kvp)
        {
            // An empty replacement disables the rule, so a cleared form field leaves the character
            // in place instead of deleting it.
            if (sql == null || string.IsNullOrEmpty(kvp.Value))
            {
                return;
            }
            sql = sql.Replace(kvp.Key, kvp.Value);
        }

        /// <summary>
        /// A format string the framework rejects is logged, and the default text of the timestamp
        /// is used instead, so the SQL line still gets a value.
        /// </summary>
        private string formattedDateTime(DateTime DateOfSubmit)
        {
            try
            {
                return DateOfSubmit.ToString(ConfigOfImpl.DateFormatString);
            }
            catch (Exception ex)
            {
                OzLogger.Log(this.LogSource, LogLevel.Error, $"Could not convert date time to SQL ready format. The timestamp is '{DateOfSubmit}'. The format string provided on the config form is: " + ConfigOfImpl.DateFormatString + ". " + ex.Message);
                return DateOfSubmit.ToString();
            }
        }
    }
}
