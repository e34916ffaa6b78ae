/*
 * Runs an IMAP APPEND in stages. First the command line gives a folder, an optional flag list, an
 * optional date and a {size} literal. Then the session feeds data until that many characters are
 * buffered. Finally the buffered text is parsed into messages, which are added to the folder's
 * queue with the flags as tags. _readingData and _readyForLiteralData decide what
 * IsResponseAvailable and IsCompleted report, so the session first sends a continuation line, then
 * collects data, then sends the final reply.
 */
using Ozeki.EmailParser;
using Ozeki.Gui.GPC;
using System.Collections.Generic;
using System.Text;
using Ozeki.EmailParser.Common;

namespace Ozeki
{
    internal class OzImapCommand_Append : OzImapCommand
    {
        /// <summary>
        /// Queue key of the target folder, converted from the client's folder name for this
        /// session.
        /// </summary>
        private string _folderNameQKey;
        /// <summary>
        /// Flag list text without its parentheses, split into tags when the message is saved.
        /// </summary>
        private string _flags;
        private string _dateTimeString;
        /// <summary>
        /// Declared literal size in characters, or -1 when it is missing, not a number or over the
        /// cap.
        /// </summary>
        private int _messageLength;
        /// <summary>
        /// True while the client still waits for the "+" continuation. A {n+} literal never sets
        /// it.
        /// </summary>
        private bool _readyForLiteralData;
        private StringBuilder _messageBuffer;

        /// <summary>
        /// True from a usable command line until the buffer holds _messageLength characters.
        /// </summary>
        private bool _readingData;

        // example: a001 APPEND saved-messages (\Seen) {310}\r\n    
        //Date: Mon, 7 Feb 1994 21:52:25 -0800 (PST)\r\n   
        //Subject: afternoon meeting\r\n    
        //\r\n    
        //Hello Joe, do you think we can meet at 3:30 tomorrow?\r\n    
        //Command complete

        public override void AppendCommandParams(string commandParams)
        {
            // Once data reading has begun, more parameter text is ignored.
            if(_readingData)
            {
                return;
            }
            // Each reader below cuts its item from commandParams2 through the ref parameter, so
            // folder, flags, date and size must be read in this order.
            string commandParams2 = commandParams.Trim();

            string folderName = CyneTraStrings.ChopQuotedVar(ref commandParams2, '"');
            _folderNameQKey = OzImapFolderNameMatch.ConvertToSystemQKey(folderName, Session);

            _flags = readFlags(ref commandParams2);
            _dateTimeString = readDateTimeString(ref commandParams2);
            _messageLength = readMessageLength(ref commandParams2, out _readyForLiteralData);
            // With no usable size, no buffer is created and _readingData stays false. The command
            // then counts as complete at once, and the save step finds no buffer.
            if(_messageLength < 0)
            {
                _readyForLiteralData = false;
                return;
            }

            _messageBuffer = new StringBuilder();
            _readingData = true;
        }

        public override void AppendCommandData(string commandData)
        {
            if(!_readingData)
            {
                return;
            }
            // Whole chunks are added while they fit in the declared size. The chunk that would
            // overflow is cut to the remaining count, and reading ends. For example, with size 10
            // and 7 characters buffered, a 5-character chunk adds only its first 3. A chunk that
            // fills the buffer exactly keeps reading open, and the next call ends it without
            // adding anything.
            int currentLength = _messageBuffer.Length;
            if(currentLength < _messageLength)
            {
                if(currentLength + commandData.Length <= _messageLength)
                {
                    _messageBuffer.Append(commandData);
                    return;
                }
                else
                {
                    string addChunk = commandData.Substring(0, _messageLength - currentLength);
                    _messageBuffer.Append(addChunk);
                }
            }
            _readingData = false;
        }

        /// <summary>
        /// Called twice in the normal flow. While _readyForLiteralData is set, it only sends the
        /// continuation line and clears that flag. After the data is in, it saves the message. The
        /// folder check runs on both calls, and a missing folder clears both flags so the command
        /// ends with NO.
        /// </summary>
        protected override string GetResponseSafe()
        {
            OzQManager qManager = Session.C.Msg.Qm;

            if(!qManager.ContainsKey(_folderNameQKey))
            {
                _readyForLiteralData = false;
                _readingData = false;
                return GetResponse_NO("Mailbox does not exists.");
            }

            if(_readyForLiteralData)
            {
                _readyForLiteralData = false;
                return "+ Ready for literal data";
            }

            // Any exception while parsing or storing is logged and answered with NO.
            try
            {
                OzQueue messageFolder = qManager[_folderNameQKey];
                saveMessageToFolder(messageFolder);
                return GetResponse_OK("Append completed.");
            }
            catch(System.Exception ex)
            {
                OzLogger.Log(Session.LogSource, LogLevel.Error, "Error occured while saving message (IMAP APPEND). " + ex.Message);
                return GetResponse_NO("Append error.");
            }
        }

        /// <summary>
        /// True when a continuation is owed, or when no data is pending, which is when the final
        /// reply goes out.
        /// </summary>
        public override bool IsResponseAvailable()
        {
            return _readyForLiteralData || !_readingData;
        }

        public override bool IsCompleted()
        {
            return !_readingData;
        }

        /// <summary>
        /// One buffered text can parse into several messages. Each becomes its own delivery task,
        /// gets every flag as a tag and is added to the queue.
        /// </summary>
        private void saveMessageToFolder(OzQueue q)
        {
            if(_messageBuffer == null)
            {
                return;
            }

            OzEmailMessageParser emailMessage = new OzEmailMessageParser(_messageBuffer.ToString());
            List<OzMessage> messages = emailMessage.ToOzMessages();

            string[] imapFlags = OzImapCommand_Store.ParseFlags(_flags);

            foreach(OzMessage m in messages)
            {
                OzMessageDeliveryTask newDeliveryTask = new OzMessageDeliveryTask(m);
                foreach(string imapFlag in imapFlags)
                {
                    newDeliveryTask.Message.Tags.AddTag(imapFlag);
                }
                q.Add(newDeliveryTask);
            }
        }

        /// <summary>
        /// Returns the parenthesized flag text, trimmed, or "" when there is no "(". The rest of
        /// the text stays in commandParams for the next reader.
        /// </summary>
        private string readFlags(ref string commandParams)
        {
            int indexOfOp = commandParams.IndexOf('(');
            if(indexOfOp < 0)
            {
                return "";
            }

            commandParams = commandParams.Substring(indexOfOp - 1);
            return CyneTraStrings.ChopQuotedVar(ref commandParams, '(', ')').Trim();
        }

        /// <summary>
        /// Reads the next double-quoted value in the same way. The text left in commandParams goes
        /// on to the size reader.
        /// </summary>
        private string readDateTimeString(ref string commandParams)
        {
            int indexOfQM = commandParams.IndexOf('"');
            if(indexOfQM < 0)
            {
                return "";
            }

            commandParams = commandParams.Substring(indexOfQM - 1);
            return CyneTraStrings.ChopQuotedVar(ref commandParams, '"').Trim();
        }

        /// <summary>
        /// Reads a {n} or {n+} size. A plain {n} sets readyForLiteralData, so the caller must send
        /// a continuation. A trailing "+" is removed and leaves the flag false. For example,
        /// "{310}" gives 310 and true, and "{310+}" gives 310 and false. A non-number or a value
        /// above the cap gives -1.
        /// </summary>
        private int readMessageLength(ref string commandParams, out bool readyForLiteralData)
        {
            readyForLiteralData = false;

            int indexOfCB = commandParams.IndexOf('{');
            if(indexOfCB < 0)
            {
                return -1;
            }

            commandParams = commandParams.Substring(indexOfCB - 1);
            string str = CyneTraStrings.ChopQuotedVar(ref commandParams, '{', '}').Trim();

            if(str.EndsWith("+"))
            {
                str = str.Substring(0, str.Length - 1);
            }
            else
            {
                readyForLiteralData = true;
            }

            int result;
            if(!int.TryParse(str, out result))
            {
                return -1;
            }

            // maximum message length: 16MB (range is not defined officially)
            if(result > 16777216)
            {
                return -1;
            }

            return result;
        }
    }
}
