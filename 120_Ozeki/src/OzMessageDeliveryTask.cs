using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The job of carrying one message from its sender connection through the routing to a
    /// receiver connection. It sits in the queues of the connections on the way, records how it
    /// was routed, tracks the submit progress and raises events when it is submitted, fails,
    /// is delivered or completes.
    /// </summary>
    [Serializable]
    [OzA_NiceTypeName("Message delivery task")]
    [DataContract(Name = "OzMessageDeliveryTask", Namespace = "Ozeki")]
    public class OzMessageDeliveryTask : OzManagedItem
    {
        [DataMember] public OzMessage Message;
        [DataMember] public OzRoutingResult RoutingResult;
        [DataMember] public DateTime CreateDate;

        /// <summary>
        /// True while the task waits in the In queue of the receiver.
        /// </summary>
        [DataMember] public bool QueuedIn;

        /// <summary>
        /// True while the task waits in an outbox for its destination.
        /// </summary>
        [DataMember] public bool QueuedOut;

        /// <summary>
        /// Environment.TickCount when the submit started; 0, -1, -2 and -3 are markers (see
        /// OzPowerMessaging).
        /// </summary>
        [NonSerialized] public int SubmitStartedTick;

        /// <summary>
        /// Seconds the submit may take before the task is rejected.
        /// </summary>
        [NonSerialized] public int ExpectedTimeToSubmitInSec;

        [NonSerialized] public DateTime AddedToOutboxTimeStamp;

        [NonSerialized] private int _progress;

        /// <summary>
        /// False keeps the task from raising its submitted, submit failed, delivered and completed
        /// events.
        /// </summary>
        [NonSerialized] public bool RaiseEvents = true;

        public event EventHandler<OzEventArgs<int>> OnProgressUpdate;
        public event EventHandler OnTaskSubmitted;
        public event EventHandler OnTaskSubmitFailed;
        public event EventHandler OnTaskDelivered;
        public event EventHandler OnTaskCompleted;

        public OzMessageDeliveryTask()
        {
            CreateDate = OzDateTime.Now;
            RoutingResult = new OzRoutingResult();
        }

        public OzMessageDeliveryTask(OzMessage message)
            : this()
        {
            Message = message;
        }

        /// <summary>
        /// Submit progress; setting it tells the watchers.
        /// </summary>
        public int Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                OnProgressUpdate?.Invoke(this, new OzEventArgs<int>(value));
            }
        }

        [OzA_List("Text", Order = 30), OzA_Export("Text", 3)]
        public string ContentAsString
        {
            get { return Message == null ? "" : Message.Text; }
        }

        /// <summary>
        /// The sender address of the message.
        /// </summary>
        [OzA_List("From", Order = 10), OzA_Export("From", 1)]
        public string From
        {
            get { return Message == null ? "" : Message.FromAddress; }
        }

        /// <summary>
        /// The recipient address of the message.
        /// </summary>
        [OzA_List("To", Order = 20), OzA_Export("To", 2)]
        public string To
        {
            get { return Message == null ? "" : Message.ToAddress; }
        }

        [OzA_List("Time", Order = 40)]
        public DateTime Time
        {
            get { return Message == null ? CreateDate : Message.CreateDate; }
        }

        [OzA_List("Status", Type = typeof(OzGPC_MessageDeliveryResult), Order = 50), OzA_Export("Status", 4)]
        public OzMessageDeliveryStatus Status
        {
            get { return Message == null ? OzMessageDeliveryStatus.NotYetSubmitted : Message.DeliveryStatus; }
        }

        public void CallOnTaskSubmitted()
        {
            if (RaiseEvents)
                OnTaskSubmitted?.Invoke(this, EventArgs.Empty);
        }

        public void CallOnTaskSubmitFailed()
        {
            if (RaiseEvents)
                OnTaskSubmitFailed?.Invoke(this, EventArgs.Empty);
        }

        public void CallOnTaskDelivered()
        {
            if (RaiseEvents)
                OnTaskDelivered?.Invoke(this, EventArgs.Empty);
        }

        public void CallOnTaskCompleted()
        {
            if (RaiseEvents)
                OnTaskCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A copy of the task with its own copy of the message and of the routing result, so the
        /// copy can be routed and sent on its own.
        /// </summary>
        public OzMessageDeliveryTask Fork()
        {
            OzMessageDeliveryTask copy = M.Fork() as OzMessageDeliveryTask;
            if (copy == null)
            {
                return null;
            }
            if (Message != null)
            {
                copy.Message = Message.M.Fork() as OzMessage;
            }
            if (RoutingResult != null)
            {
                copy.RoutingResult = new OzRoutingResult()
                {
                    Routed = RoutingResult.Routed,
                    RuleID = RoutingResult.RuleID,
                    RuleName = RoutingResult.RuleName,
                    FromConnectionID = RoutingResult.FromConnectionID,
                    SelectedConnectionID = RoutingResult.SelectedConnectionID,
                    ThroughConnectionID = RoutingResult.ThroughConnectionID,
                    Action = RoutingResult.Action
                };
            }
            return copy;
        }

        public override string ToString()
        {
            return "Task " + ID + (Message == null ? "" : " (" + Message.ToString() + ")");
        }
    }
}
