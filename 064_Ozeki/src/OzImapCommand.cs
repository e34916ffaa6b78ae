/*
 * Base class for IMAP command handlers, plus the sequence-set parsing shared by commands that
 * address messages. A command receives its parameters through AppendCommandParams and later client
 * input through AppendCommandData, then GetResponse produces the text to send. GetResponse wraps
 * GetResponseSafe, whose default puts the tag in front of GetResponseSingleLine, so a subclass
 * overrides whichever level fits its reply. An exception while building the reply becomes an
 * untagged BYE plus a tagged BAD, and sets the flag that CloseAfterWrite returns. Sequence sets
 * are resolved either by position in the mailbox or by each message's Imap_Uid tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki
{
    class OzImapCommand
    {
        /// <summary>
        /// A reference to the IMAP session object.
        /// </summary>
        public OzP_EmailImapServer Session;

        /// <summary>
        /// The tag, which this command was tagged with.
        /// </summary>
        public string Tag;

        /// <summary>
        /// Indicates that the command is completed and the session can be closed.
        /// </summary>
        bool _closeAfterWrite = false;

        #region static methods

        /// <summary>
        /// Drops tasks without an Imap_Uid tag and sorts the rest by that tag converted with
        /// CyneTraStrings.ToInt.
        /// </summary>
        public static OzMessageDeliveryTask[] OrderTasksByUid(OzMessageDeliveryTask[] tasks)
        {
            return tasks
                .Where(t => t.Message.Tags.ContainsTag("Imap_Uid"))
                .OrderBy(t => CyneTraStrings.ToInt(t.Message.Tags.GetTag("Imap_Uid")))
                .ToArray();
        }

        /// <summary>
        /// Positions are 1-based indexes into the list that SelectOrdered returns for the selected
        /// mailbox.
        /// </summary>
        protected OzMessageDeliveryTask[] GetMessagesByPos(string sequenceSetRanges)
        {
            List<OzMessageDeliveryTask> tasksOrdered = Session.Mailbox
                .SelectOrdered()
                .Query();

            return GetMessagesByPos(sequenceSetRanges, tasksOrdered.ToList());
        }

        /// <summary>
        /// Gets all messages, whose position in the mailbox is 
        /// between the specified start and end positions.
        /// </summary>
        /// <param name="sequenceSetRanges">A comma separated list of ranges in the form of "start:end" 
        /// or "start" if a single message is desired.</param>
        public static OzMessageDeliveryTask[] GetMessagesByPos(string sequenceSetRanges, List<OzMessageDeliveryTask> tasksOrdered)
        {
            // Results keep request order and skip duplicates, so "3,1:3" yields messages 3, 1 and
            // 2.
            List<OzMessageDeliveryTask> copyToTasks = new List<OzMessageDeliveryTask>();
            var ranges = sequenceSetRanges.Trim().Split(',');
            foreach (string range in ranges)
            {
                int start;
                int end;
                if (!tryGetStartAndEnd(range, out start, out end))
                    return null;

                // Any bad range makes the whole set null, even after earlier ranges have matched;
                // "5:3" and "0:2" both fail here.
                if (start < 1 || end < start)
                    return null;

                // "*" as start means the last message.
                if (start == int.MaxValue && 0 < tasksOrdered.Count)
                    start = tasksOrdered.Count;

                // Ignore non existing messages.
                if (tasksOrdered.Count < start)
                    continue;

                // Cap the range, so as not to overstep messages.
                if (tasksOrdered.Count < end)
                    end = tasksOrdered.Count;

                // Get the messages.
                var selection = tasksOrdered.GetRange(start - 1, end - start + 1);
                // Example with 5 messages: "4:9" caps end to 5 and takes positions 4 and 5, while
                // a bare "*" sets start and end to 5 and takes only the last message.
                foreach (var task in selection)
                    if (!copyToTasks.Contains(task))
                        copyToTasks.Add(task);
            }

            return copyToTasks.ToArray();
        }

        protected OzMessageDeliveryTask[] GetMessagesByUid(string sequenceSetRanges)
        {
            var tasksOrdered = Session.Mailbox
                .SelectOrdered()
                .Query()
                .ToArray();

            return GetMessagesByUid(sequenceSetRanges, tasksOrdered);
        }

        /// <summary>
        /// The inner loop breaks at the first uid above end, so tasksOrdered must be in ascending
        /// uid order.
        /// </summary>
        public static OzMessageDeliveryTask[] GetMessagesByUid(string sequenceSetRanges, OzMessageDeliveryTask[] tasksOrdered)
        {
            List<OzMessageDeliveryTask> currentTasks = new List<OzMessageDeliveryTask>();
            var ranges = sequenceSetRanges.Trim().Split(',');
            foreach (string range in ranges)
            {
                int start;
                int end;
                if (!tryGetStartAndEnd(range, out start, out end))
                    return null;

                if (start < 1 || end < start)
                    return null;

                // Get the messages.
                foreach (var task in tasksOrdered)
                {
                    int uid;
                    // A tag value that int.TryParse rejects leaves uid at 0, so that task never
                    // matches.
                    int.TryParse(task.Message.Tags.GetTag("Imap_Uid"), out uid);
                    if (uid == 0 || start > uid)
                        continue;

                    if (end < uid)
                        break;

                    if (!currentTasks.Contains(task))
                        currentTasks.Add(task);
                }

                // If the max uid was requested, but there are no message with this uid,
                // return the single message with the biggest uid available.
                if (end == int.MaxValue && currentTasks.Count == 0 && 0 < tasksOrdered.Length)
                {
                    // The last element stands for the largest uid under the same ordering rule;
                    // for example "*" parses to int.MaxValue on both sides, matches no uid and
                    // lands here.
                    var lastTask = tasksOrdered[tasksOrdered.Length - 1];
                    if (!currentTasks.Contains(lastTask))
                        currentTasks.Add(lastTask);
                }
            }

            return currentTasks.ToArray();
        }

        /// <summary>
        /// Turns one range into start and end, mapping "*" to int.MaxValue; on failure both stay
        /// -1.
        /// </summary>
        static bool tryGetStartAndEnd(string range, out int start, out int end)
        {
            start = -1;
            end = -1;
            if (string.IsNullOrEmpty(range))
                return false;

            if (range.Contains(":"))
            {
                var startAndEnd = range.Split(':');

                // "*:n" covers the same messages as "n:*".
                if (startAndEnd[0] == "*")
                {
                    startAndEnd[0] = startAndEnd[1];
                    startAndEnd[1] = "*";
                }

                // After the swap, "*:4" is read as start 4 and end int.MaxValue.
                if (startAndEnd[0] == "*")
                    start = int.MaxValue;
                else if (false == tryParseRangeVal(startAndEnd[0], out start))
                    return false;

                if (startAndEnd[1] == "*")
                {
                    end = int.MaxValue;
                }
                else
                {
                    if (!tryParseRangeVal(startAndEnd[1], out end))
                        return false;
                }
            }
            else
            {
                // A bare "*" outside a range means the last message.
                if (range == "*")
                    start = int.MaxValue;
                else if (!int.TryParse(range, out start))
                    return false;
                // A single value uses int.TryParse alone, so, unlike a range bound, an oversized
                // number is rejected here.
                end = start;
            }

            return true;
        }

        /// <summary>
        /// Accepts bounds that overflow int: "9999999999" fails int.TryParse, parses as a double
        /// and is capped to int.MaxValue.
        /// </summary>
        static bool tryParseRangeVal(string startOrEndAsNumber, out int result)
        {
            if (int.TryParse(startOrEndAsNumber, out result))
                return true;

            double dResult;
            if (!double.TryParse(startOrEndAsNumber, out dResult))
                return false; // Not a number.

            const double INT_MAX = int.MaxValue;
            if (INT_MAX < dResult)
                dResult = INT_MAX;

            result = (int)dResult;
            return true;
        }

        #endregion

        #region virtuals

        public virtual bool IsResponseAvailable()
        {
            return true;
        }

        /// <summary>
        /// Handles any and all exceptions, which might derive from processing the clients request.
        /// </summary>
        public virtual string GetResponse()
        {
            try
            {
                return GetResponseSafe();
            }
            catch (Exception ex)
            {
                // Set first, so CloseAfterWrite reports true for the BYE response built below.
                _closeAfterWrite = true;
                OzLogger.Log(Session.LogSource, LogLevel.Warning, "Error occured while serving an IMAP request. Command: " + this.GetType().Name + " Reason: " + ex.Message);
                var sb = new StringBuilder();
                sb.Append("* BYE\r\n");
                sb.Append(Tag + " BAD Internal error occured.\r\n");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Example: tag "a1" with "OK Close completed." gives "a1 OK Close completed.\r\n".
        /// </summary>
        protected virtual string GetResponseSafe()
        {
            var sb = new StringBuilder();
            sb.Append(Tag + " ");
            sb.Append(GetResponseSingleLine() + "\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// Idle returns false here until the client sends DONE.
        /// </summary>
        public virtual bool IsCompleted()
        {
            return true;
        }

        public virtual string GetResponseSingleLine()
        {
            return "BAD Error in IMAP command received by server.";
        }

        public virtual void AppendCommandParams(string commandParams)
        {
        }

        /// <summary>
        /// Idle reads the client's DONE through this; the default ignores the input.
        /// </summary>
        public virtual void AppendCommandData(string commandData)
        {
        }

        #endregion

        public virtual bool CloseAfterWrite()
        {
            return _closeAfterWrite;
        }

        /// <summary>
        /// These return a complete tagged line, so an override can use one as its whole response.
        /// </summary>
        protected string GetResponse_OK(string desc)
        {
            return Tag + " OK " + desc + "\r\n";
        }

        protected string GetResponse_NO(string desc)
        {
            return Tag + " NO " + desc + "\r\n";
        }

        protected string GetResponse_BAD(string desc)
        {
            return Tag + " BAD " + desc + "\r\n";
        }
    }
}
