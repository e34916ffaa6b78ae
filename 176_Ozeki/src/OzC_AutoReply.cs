/*
 * Turns each incoming message into zero or more outgoing messages by running it through a
 * line-based rule script. PerformConnect loads the script once into autoReplyScript, preferring
 * the configured file and falling back to the configured text, and fails the connect when nothing
 * non-blank was loaded; PerformDisconnect clears it. For each message, the inherited In calls
 * SendAutoReplyMessage, which has parseAutoReplyScript walk the script line by line.
 * parseScriptLine matches header lines against the message, parseToMessage turns the action lines
 * under a matching header into (recipient, text) pairs, and each pair goes to the inherited
 * sendReplyMessage.
 */
using Ozeki.Common;
using Ozeki.Gui;
using Ozeki.Libs.WinForms.Events;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Ozeki
{
    /// <summary>
    /// Class <c>OzC_AutoReply</c> represents an autoreply connection. 
    /// </summary>
    /// <remarks>
    /// The AutoReply allows you to send reply to each incoming message.
    /// </remarks>
    [OzA_NiceTypeName("Autoreply")]
    [OzA_Icon("ReplyEnvelope_TypeIcon.svg", Mini16x16 = "ReplyEnvelope_top_menu.svg")]
    [OzA_FormHeader(
        DescriptionTitle = "Autoreply",
        DescriptionLabel = "The Autoreply service makes it possible to reply to incoming messages and to forward these messsages to various phone numbers based on the sender address and the message content.")]
    [OzA_Description(
        Description = "The Autoreply service makes it possible to reply to incoming messages and to forward these messsages to various phone numbers based on the sender address and the message content.",
        Order = 80,
        DescriptionTitle = "Incoming SMS message processing and autoresponding services")]
    [DataContract(Name = "OzC_AutoReply", Namespace = "Ozeki")]
    public class OzC_AutoReply : OzC_AutoReplyEasy, IOzSMSApplication, IOzMonitored
    {
        private const string ShortDesc = "The Autoreply service makes it possible to reply to incoming messages and to forward these messsages to various phone numbers based on the sender address and the message content.";
        private const string DescTitle = "Autoreply";

        /// <summary>
        /// Protected variable of the auto reply script.
        /// </summary>
        protected string autoReplyScript;


        /// <summary>
        /// Connection mode of the <see cref="OzC_AutoReply"/>
        /// </summary>
        public override OzConnectionMode ConnectionMode
        {
            get
            {
                return OzConnectionMode.NAT;
            }
        }
        
        /// <summary>
        /// Returns whether delivery reports are requested, based on the configuration.
        /// </summary>
        public override OzDeliveryReportMethod IsDeliveryReportRequested()
        {
            // Maps the configuration flag to a report method: true gives ReportOnly and false
            // gives None.
            if (ConfigOfAutoReply.IsDeliveryReportRequested)
            {
                return OzDeliveryReportMethod.ReportOnly;
            }
            return OzDeliveryReportMethod.None;
        }
        /// <summary>
        /// Getter of the <see cref="OzConfigOfCAutoReply"/>
        /// </summary>
        public OzConfigOfCAutoReply ConfigOfAutoReply
        {
            get
            {
                // The "as" cast yields null when Config holds some other config type, so callers
                // reading fields through this property rely on CreateDefaultConfig having set the
                // right type.
                return (Config as OzConfigOfCAutoReply);
            }
        }

        /// <summary>
        /// Creates the default config of this connection.
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            Config = new OzConfigOfCAutoReply();
        }

        /// <summary>
        /// Connects the AutoReply
        /// </summary>
        protected override void PerformConnect()
        {
            // A missing, unreadable or blank script ends in the disconnected state, so the
            // connection never comes up with no rules to run.
            if (!LoadScript(ConfigOfAutoReply.AutoReplyScriptFile, ConfigOfAutoReply.AutoReplyScript))
            {
                CallOnDisconnected();
                return;
            }

            CallOnConnected();
        }

        /// <summary>
        /// Disconnects the AutoReply
        /// </summary>
        protected override void PerformDisconnect()
        {
            // Clearing the script means a later connect must reload it, so edits to the file or
            // the text take effect on reconnect.
            autoReplyScript = string.Empty;
            CallOnDisconnected();
        }

        /// <summary>
        /// This method loads a script to autoReplyScript.
        /// </summary>
        /// <param name="scriptPath">The path of the script.</param>
        /// <param name="replyScript">The auto reply script from the textarea.</param>
        /// <returns></returns>
        protected bool LoadScript(string scriptPath, string replyScript)
        {
            LogEvent(LogLevel.Debug, "Loading auto reply script...");
            // Reset first so a failed file read leaves the script empty rather than holding rules
            // from the previous connect.
            autoReplyScript = string.Empty;

            // The file wins whenever its path is set and the file exists. Otherwise the text from
            // the form is used, and a blank text makes the load fail.
            if (string.IsNullOrEmpty(scriptPath) || !File.Exists(scriptPath))
            {
                LogEvent(LogLevel.Debug, "Could not find script file, loading from text...");
                autoReplyScript = replyScript;
                return !IsScriptEmpty();
            }

            LogEvent(LogLevel.Debug, "Loading script from file: " + scriptPath);

            string autoReplyText = string.Empty;
            try
            {
                // The whole file is read into memory at once. Any exception, such as a missing
                // permission, is logged and makes the load fail.
                var reader = new StreamReader(scriptPath);
                autoReplyText = reader.ReadToEnd();
                reader.Close();
                reader.Dispose();
            }
            catch (Exception e) 
            {
                LogEvent(LogLevel.Debug, "Failed to read script from file, reason: " + e.Message);
                return false;
            }

            // Reached only after a successful read; a file that is empty or whitespace still fails
            // through IsScriptEmpty.
            autoReplyScript = autoReplyText;
            return !IsScriptEmpty();
        }

        private bool IsScriptEmpty()
        {
            // Whitespace-only counts as empty. This error is logged even when communication
            // logging is off, unlike the debug messages sent through LogEvent.
            if (string.IsNullOrWhiteSpace(autoReplyScript))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Auto reply script is empty!");
                return true;
            }

            return false;
        }

        private void LogEvent(LogLevel level, string logMessage)
        {
            // Debug messages about loading are written only when communication logging is enabled
            // for this connection.
            if (!CanLogCommunication)
            { return; }

            OzLogger.Log(LogSource, level, logMessage);
        }

        /// <summary>
        /// Sends a message.
        /// </summary>
        /// <param name="message">The message to be sent.</param>
        protected override void SendAutoReplyMessage(OzMessage message)
        {
            if (message == null)
            {
                return;
            }

            // The reply is addressed to the connection the message arrived from, so createMessage
            // can route it back there when the routing table is not used.
            string originalSender = message.FromConnection;
            List<KeyValuePair<string, string>> messages;
            parseAutoReplyScript(message, out messages);

            if (messages == null)
            {
                return;
            }

            // Pairs are sent in script order. A pair with an empty recipient or text makes
            // createMessage return null and is dropped without sending anything.
            foreach (var kvp in messages)
            {
                sendReplyMessage(originalSender, kvp);
            }
        }

        /// <summary>
        /// Sends a reply message.
        /// </summary>
        /// <param name="originalSender">The sender of the original message.</param>
        /// <param name="kvp">The replay messages and the recipient, what is going to send.</param>
        protected void sendReplyMessage(string originalSender, KeyValuePair<string, string> kvp)
        {
            sendReplyMessage(originalSender, kvp.Key, kvp.Value);
        }


        private void parseAutoReplyScript(OzMessage msg, out List<KeyValuePair<string, string>> messages)
        {
            string originator = msg.FromAddress;
            string msgReceiver = msg.ToAddress;
            string messageText = msg.Text;
            messages = new List<KeyValuePair<string, string>>();

            // The extra line break ensures the last script line is terminated. After splitting,
            // the array always ends with an empty element, which parseScriptLine skips.
            string appendedString = autoReplyScript + "\r\n";

            // Windows line breaks are folded into "\n" before splitting, so a script saved with
            // either convention gives the same lines.
            string[] scriptLines = appendedString.Replace("\r\n", "\n").Split(new string[] { "\n" }, StringSplitOptions.None);
            int scriptLength = scriptLines.Length;

            for (int i = 0; i < scriptLength; ++i)
            {
                // A false result means a STOP line ended a matching block, and no later rules are
                // checked for this message.
                if (!parseScriptLine(scriptLines, ref i, messages, originator, messageText))
                {
                    break;
                }
            }
        }

        private bool parseScriptLine(string[] scriptLines, ref int rowIndex, List<KeyValuePair<string, string>> messages, string originator, string messageText)
        {
            string currentLine = scriptLines[rowIndex];
            // Only lines starting with lowercase "n" or "m" are headers; every other line outside
            // a matching block is skipped, including "#" comments and action lines under a header
            // that did not match.
            if (!currentLine.StartsWith("n") && !currentLine.StartsWith("m"))
            {
                return true;
            }

            // The text after the first letter is the pattern, with "+" escaped so phone numbers
            // match literally: "n^+362000001" gives the pattern "^\+362000001". Matching ignores
            // case.
            Regex r = new Regex(currentLine.Substring(1).Replace("+", "\\+"), RegexOptions.IgnoreCase);            
            // Both the sender address and the message text are tested, whichever letter starts the
            // header; a match on either one runs the block.
            if (!(r.IsMatch(originator) || r.IsMatch(messageText)))
            {
                return true;
            }

            // Collects action lines until an exact "STOP" line, the next header, or the end of the
            // script. The next header ends the block before it is read as an action.
            while (++rowIndex < scriptLines.Length && (currentLine = scriptLines[rowIndex]) != "STOP")
            {
                if (currentLine.StartsWith("n") || currentLine.StartsWith("m"))
                {
                    // Stepping back one line lets the outer loop's increment land on this header,
                    // so it is evaluated as a new rule instead of being skipped.
                    --rowIndex;
                    break;
                }

                // Each line between the header and the end of the block adds at most one reply
                // pair.
                parseToMessage(currentLine, messageText, originator, messages);
            }

            // After a break on a header, or at the end of the script, currentLine holds that line
            // rather than STOP, so the next rule is still checked.
            if (currentLine.StartsWith("STOP"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses a message.
        /// </summary>
        /// <param name="readLine">The read line path.</param>
        /// <param name="messageText">The message input text.</param>
        /// <param name="originator">The sender of the message.</param>
        /// <param name="messages">The output parameter of the returning messages.</param>
        private void parseToMessage(string readLine, string messageText, string originator, List<KeyValuePair<string, string>> messages)
        {
            // Comment lines and lines with at most one character produce no reply.
            if (readLine.StartsWith("#") || readLine.Length <= 1)
            {
                return;
            }

            // Only the first space splits: "+3620123223 SENDER: MSG" gives the recipient
            // "+3620123223" and the template "SENDER: MSG". A line without a space produces no
            // reply.
            string[] parts = readLine.Split(new char[] { ' ' }, 2);
            if (parts.Length <= 1)
            {
                return;
            }

            string messageReceiver = parts[0];
            string keyword = string.Empty;
            string autoReplyMsg = string.Empty;
            // KEYWORD is the first word of the message and AFTER is everything after the first
            // space. For "important meeting at 5" the space is at index 9, so KEYWORD is
            // "important" and AFTER is the remaining 12 characters, "meeting at 5".
            if (messageText.Length > 0)
            {
                int index = messageText.IndexOf(" ");
                if (index > 0)
                {
                    if (index <= messageText.Length)
                    {
                        keyword = messageText.Substring(0, index);
                    }

                    // Message text with no space, or with a space at index 0, is used as KEYWORD
                    // in full and leaves AFTER empty.
                    int keywordLength = (messageText.Length - index - 1);

                    if (index + keywordLength + 1 <= messageText.Length)
                    {
                        autoReplyMsg = messageText.Substring(index + 1, keywordLength);
                    }
                }
                else
                {
                    keyword = messageText;
                }
            }

            // The special recipients SENDER and KEYWORD send the reply to the sender address or to
            // the first word of the message; any other value is used as the address as written.
            if (messageReceiver.Equals("SENDER"))
            {
                messageReceiver = originator;
            }
            else if (messageReceiver.Equals("KEYWORD"))
            {
                messageReceiver = keyword;
            }

            // Placeholders are replaced in this order, so text inserted by an earlier step can be
            // rewritten by a later one, while the message text inserted for MSG is not scanned
            // again. With sender "+36201111111" and text "hi", "SENDER: MSG" becomes
            // "+36201111111: hi".
            string replyMessage = parts[1]
                .Replace("SENDER", originator)
                .Replace("KEYWORD", keyword)
                .Replace("AFTER", autoReplyMsg)
                .Replace("MSG", messageText);

            var kvp = new KeyValuePair<string, string>(
                messageReceiver, replyMessage);

            messages.Add(kvp);
        }
    }
}
