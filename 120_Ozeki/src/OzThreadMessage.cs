/*
 * Unit of work sent to a thread, carrying a message id, two untyped parameters and the sender's
 * name and function. Each instance takes a task id from a counter shared by all messages. Its
 * Source string is the key under which the performance manager groups timings.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// ThreadMessage.
    /// </summary>
    [Serializable]
    [OzA_NiceTypeName("Thread message")]
    [OzA_Description("A thread message is a task to be executed by a certain thread.")]
    [OzA_ListHeader(CheckBoxVisible = OzVisibility.Hidden, DeleteButtonVisible = OzVisibility.Hidden)]
    public class OzThreadMessage : OzManagedItem
    {
        /// <summary>
        /// Shared by all instances; each constructor takes the current value and then increments
        /// it.
        /// </summary>
        private static ulong _globaltaskid = 0;

        public ulong Taskid;

        /// <summary>
        /// Environment.TickCount at creation, in milliseconds.
        /// </summary>
        public int CreatedTick;

        /// <summary>
        /// Tick values taken around execution; OzThreadPerformanceEntry.Measure adds their
        /// difference only when it is positive.
        /// </summary>
        public int Executestarted;

        public int Executecompleted;

        public string ExecutionResult;

        public string Sender;

        public string SenderFunctionName;


        [OzA_List("Created")]
        public DateTime CreatedTimeStamp { get; set; }

        [OzA_List("Message")]
        public int MessageId { get; set; }

        [OzA_List("Param 1")]
        public object MessageParam1 { get; set; }

        [OzA_List("Param 2")]
        public object MessageParam2 { get; set; }

        [OzA_List("Sender")]
        public string Source
        {
            get
            {
                // Sender "Web" and function "Send" give "Web; Send"; a null part concatenates as
                // empty.
                return Sender + "; " + SenderFunctionName;
            }
        }

        /// <summary>
        /// Assigns only a task id, so the timestamps and message fields keep their defaults.
        /// </summary>
        public OzThreadMessage()
        {
            Taskid = _globaltaskid++;
        }

        public OzThreadMessage(string inSenderObject, int inMessageId, object inParam1, object inParam2, string function = "")
        {
            Taskid = _globaltaskid++;
            CreatedTimeStamp = OzDateTime.Now;
            CreatedTick = Environment.TickCount;
            MessageId = inMessageId;
            MessageParam1 = inParam1;
            MessageParam2 = inParam2;
            Sender = inSenderObject;
            SenderFunctionName = function;
        }

        /// <summary>
        /// Task 5 sent from "Web" in "Send" with message 3, Param1 "x" and no Param2 yields "Task
        /// ID: 5 Sent by Web (Send); Message ID: 3; Param1: x; ".
        /// </summary>
        public override string ToString()
        {
            string strMessage = "Task ID: " + Taskid + " ";

            if (Sender != null)
            {
                strMessage += "Sent by " + Sender + " (" + SenderFunctionName + "); ";
            }

            strMessage += "Message ID: " + MessageId + "; ";

            if (MessageParam1 != null)
            {
                strMessage += "Param1: " + MessageParam1 + "; ";
            }

            if (MessageParam2 != null)
            {
                strMessage += "Param2: " + MessageParam2 + "; ";
            }

            return strMessage;
        }
    }
}
