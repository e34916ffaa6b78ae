/*
 * Delivers messages to a connected network client account one at a time, keeping them in a
 * persistent In queue. Tasks from In2 and from the delivery and submit report builders all enter
 * through sendOrStoreDataForLaterDelivery. That method either adds them to In and starts a push,
 * or parks them in batches in Waiting once the local inQ holds more than 4000 tasks. A push copies
 * not-yet-queued In tasks into inQ, dequeues one, checks its TryCount tag and sends it to the
 * first available client, setting submittingFlag. The submit success and failure handlers clear
 * that flag and start the next push, so sends are chained through their results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ozeki.GUIAttributes;
using Ozeki.Security;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The description text and form headers feed the GUI, and the DataContract name fixes the name
    /// this type serializes under.
    /// </summary>
    [OzA_NiceTypeName("Network user", ShortName = "Network user")]
    [OzA_Icon("User_TypeIcon.svg", Mini16x16 = "User_top_menu.svg")]
    [OzA_Description(Description = "This is an network user account. This account can be used to provide SMTP, SMPP, UCP, CIMD2 or other messaging services to a customer. In order to use this account, you must enable the appropriate network service in Start/Administrative tools/Services.",
                DescriptionTitle = "Application interfaces")]
    [OzA_FormHeader(DescriptionTitle = "Network user", DescriptionLabel = "Please provide the configuration settings for the network user account. ")]
    [DataContract(Name = "OzC_NetworkUser", Namespace = "Ozeki")]
    public class OzC_NetworkUser : OzC_NetworkUserBase, IOzSMSApplication, IOzMonitored
    {
        /// <summary>
        /// Set on each client connection; PerformCleanup skips its push during the first 8 seconds
        /// after it.
        /// </summary>
        private DateTime ClientConnectionTime;
        /// <summary>
        /// True from the moment one message is handed to a client until its success or failure
        /// handler runs; every push path returns early while it is set.
        /// </summary>
        bool submittingFlag = false;
        
        /// <summary>
        /// Resets the in-flight state on a new client connection, so a send left unanswered on an
        /// earlier connection does not block pushing.
        /// </summary>
        protected override void HandleClientConnected(OzP p)
        {
            outStanding = 0;
            submittingFlag = false;
            ClientConnectionTime = OzDateTime.Now;
        }

        /// <summary>
        /// Periodic retry of pushing that is skipped within 8 seconds of a connection. For example,
        /// after a connect at 10:00:00, cleanup at 10:00:05 returns at once, while at 10:00:09 it
        /// runs a synchronous push job.
        /// </summary>
        public override void PerformCleanup()
        {
            if (ClientConnectionTime.AddSeconds(8) > OzDateTime.Now)
            { return; }

            MessageThread.RunJobSync("OzC_NetorkUser/performCleanup", pushStoredMessagesToClient);

        }

        protected override void HandleClientDisconnected(OzP p){
            
        }

        protected override bool IsLogToFile()
        {
            return true;
        }

        /// <summary>
        /// Null when Config is of another type, since as returns null.
        /// </summary>
        public OzConf_C_NetworkUser ConfigOfImpl { get { return Config as OzConf_C_NetworkUser; } }

        /// <summary>
        /// New accounts keep cleaned-up items for one day.
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_C_NetworkUser();
            Config.Cleanup.ValidityTime = TimeSpan.FromDays(1);
        }

        public override OzPersistanceType IsPersistent()
        {
            return OzPersistanceType.Files;
        }

        public override bool IsDelayedSubmitConnectionWithProgressUpdates()
        {
            return true;
        }

        public override bool IsNotSentMessageStorageRequested()
        {
            return false;
        }

        /// <summary>
        /// Entry point for messages routed to this user; the task is either queued or parked, and
        /// the method reports Decision rather than a send result.
        /// </summary>
        protected override OzProcResult In2(OzMessageDeliveryTask task)
        {
            sendOrStoreDataForLaterDelivery(task);
            return OzProcResult.Decision;
        }

        /// <summary>
        /// The push scheduled 5 seconds after registration delivers messages that waited in In
        /// while no client was connected.
        /// </summary>
        public override void RegisterClientConnection(OzP conn)
        {
            base.RegisterClientConnection(conn);
            MessageThread.Schedule("OzC_NetorkUser/RegisterClientConnection", pushStoredMessagesToClient, DateTime.Now.AddSeconds(5), false);            
        }

        /// <summary>
        /// Shared entry for routed messages and generated reports; parked tasks return here without
        /// touching In.
        /// </summary>
        protected void sendOrStoreDataForLaterDelivery(OzMessageDeliveryTask task)
        {
            if (isStoreForLater(task))
            { return; }

            addToImmediateDelivery(task);
        }

        /// <summary>
        /// Marks the task as its first try and adds it to In under the same lock the push uses. It
        /// then starts a synchronous push unless a send is already in flight, in which case the
        /// result handler picks the task up later.
        /// </summary>
        private void addToImmediateDelivery(OzMessageDeliveryTask task){
            task.Message.Tags.AddTag("TryCount", "1");
            lock(Msg.Qm.In){
                Msg.Qm.In.Add(task);
            }
                     

            if (submittingFlag) { return; }            
          
            MessageThread.RunJobSync("OzC_NetorkUser/sendOrStoreDataForLaterDelivery", pushStoredMessagesToClient);

        }

        /// <summary>
        /// Checks submittingFlag both before and inside the lock on In, so two callers cannot both
        /// start a send. It also stops while more than 100 sends lack a result, when In is empty,
        /// or when no client can take delivery.
        /// </summary>
        private void pushStoredMessagesToClient()
        {
            if (submittingFlag) { return; }

            lock (Msg.Qm.In)
            {
                if (submittingFlag) { return; }
                if (outStanding > 100) { return; }

                if (Msg.Qm.In.Count == 0)
                { return; }

                OzP c = GetFirstAvailableClientForDelivery();
                if (c == null)
                {
                    return;
                }

                pushStoredMessagesToClientP(c);
            }

        }

        /// <summary>
        /// Sends at most one task per call, and refills inQ from In only when it is empty. A task
        /// whose try limit is reached is moved to Deleted instead of sent, and no further push
        /// happens until the next trigger.
        /// </summary>
        private void pushStoredMessagesToClientP(OzP p)
        {
            lock (_insync)
            {

                int inQCount = inQ.Count;

                if (inQCount == 0)
                {
                    inQCount = pushMessageToInQ();
                }

                if (inQCount == 0)
                { return; }

                OzMessageDeliveryTask s = inQ.Dequeue();
                if (s == null)
                { return; }

                // updateTryCount writes the attempt to the delivery history before the send
                // happens.
                if (updateTryCount(s, p.RemoteEndPoint.ToString()))
                {
                    submittingFlag = true;
                    outStanding++;
                    submitMessageToNetwork(p, s);                    
                }
                else
                {
                    Msg.Qm.MoveTask(Msg.Qm.In, Msg.Qm.Deleted, s);
                }
            }

        }
        
        /// <summary>
        /// Enqueues every In task not yet marked QueuedIn and marks it, so a task sits in inQ at
        /// most once. Returns how many were added, which is 0 when all are already queued.
        /// </summary>
        private int pushMessageToInQ()
        {
            var l = Msg.Qm.In.Select().Query().ToList();
            int c = 0;
            foreach( var t in l)
            {
                if (!t.QueuedIn)
                {
                    c++;
                    t.QueuedIn = true;
                    inQ.Enqueue(t);
                }
            }
            return c;
        }

        /// <summary>
        /// Count of sends awaiting a result: raised per send, lowered by both result handlers and
        /// reset to 0 on connect. Pushing stops above 100.
        /// </summary>
        private int outStanding = 0;
        
        /// <summary>
        /// Reads the try count from the tag, records the attempt in the delivery history and stores
        /// count+1. Tag 1 becomes 2 and returns true; 2 becomes 3 and returns true; 3 becomes 4 and
        /// returns false. Above 3 a warning is also logged, and int.Parse throws on a tag that is
        /// not a number.
        /// </summary>
        private bool updateTryCount(OzMessageDeliveryTask task, string remoteEndpoint)
        {
            
            string tc = task.Message.Tags.GetTag("TryCount");

            int tryCount = int.Parse(tc);
            string stState;
            if (tryCount > 3)
            {
                stState = "Deleting message, because the maximum number of tries to push this message to the client are exceeded.";
                OzLogger.Log(LogSource, LogLevel.Warning, stState + " " + task.Message.ToString());
            }
            else
            {
                stState = "Trying to push message to client " + remoteEndpoint + ". Try " + tc + " of 3.";
                
            }
            tryCount++;
            task.Message.Tags.AddTag("TryCount", tryCount.ToString());
            task.Message.AddToDeliveryHistory(stState);

            return tryCount < 4;

        }

        /// <summary>
        /// Called from both result handlers. It clears the in-flight flag first, since otherwise
        /// the push job would return at once, then runs a push as a singleton job.
        /// </summary>
        private void contineuPushingStoredMessages()
        {    
            submittingFlag = false;
            MessageThread.RunJobSyncSingleTon("OzC_NetorkUser/continuePushingStoredMessagesToClient", pushStoredMessagesToClient);
        }

        /// <summary>
        /// Immediate adds tasks to In; StoreForLater parks them in Waiting until In drains.
        /// </summary>
        enum OzInProcMode {Immediate, StoreForLater};
        OzInProcMode InProcMode;

        /// <summary>
        /// Must run before any task arrives, since isStoreForLater reads inQ and storeForLater
        /// locks Waiting.
        /// </summary>
        private void createStoreForLaterQueue()
        {
            InProcMode = OzInProcMode.Immediate;
            inQ = new Queue<OzMessageDeliveryTask>();
            Waiting = new Queue<List<OzMessageDeliveryTask>>();
        }

        /// <summary>
        /// Local send order drawn from In; entries stay flagged QueuedIn until a result handler
        /// clears the flag.
        /// </summary>
        private Queue<OzMessageDeliveryTask> inQ;

        /// <summary>
        /// Guards inQ during refill and dequeue; created in PerformInitLoadedOrCreated1.
        /// </summary>
        private object _insync;
        
        /// <summary>
        /// Once the mode has switched, every task is parked until Waiting is empty again. The
        /// switch happens when inQ holds more than 4000 tasks, for example 4001, and it subscribes
        /// to In deletions, which drive unparking.
        /// </summary>
        private bool isStoreForLater(OzMessageDeliveryTask task)
        {
            if (InProcMode == OzInProcMode.StoreForLater)
            {
                storeForLater(task);
                return true;
            }

            if (inQ.Count > 4000)
            {
                InProcMode = OzInProcMode.StoreForLater;
                storeForLater(task);
                Msg.Qm.In.OnItemDeleted += In_OnItemDeleted;                
                return true;
            }

            return false;
        }

        const int WaitingCount = 20000;
        /// <summary>
        /// Batch size limit for Waiting, and also the inQ level at or below which a deletion from
        /// In unparks the next batch.
        /// </summary>
        const int QueueSize = 2000;       

        /// <summary>
        /// Batch currently being filled; it is replaced whenever Waiting is empty, so a batch that
        /// was already dequeued never receives new tasks.
        /// </summary>
        List<OzMessageDeliveryTask> Current;
        Queue<List<OzMessageDeliveryTask>> Waiting;
        /// <summary>
        /// A new batch starts when Waiting is empty or the current one holds more than 2000, so
        /// each batch holds at most 2001 tasks. Current starts as null, but the Waiting.Count check
        /// creates it before its Count is read.
        /// </summary>
        private void storeForLater(OzMessageDeliveryTask task)
        {

            lock (Waiting)
            {

                if (Waiting.Count == 0 || Current.Count > QueueSize)
                {
                    Current = new List<OzMessageDeliveryTask>();
                    Waiting.Enqueue(Current);
                }

                Msg.StoredForlaterIn++;
                Current.Add(task);
            }
        }

        /// <summary>
        /// Unparks one batch per deletion from In, but only while inQ holds 2000 or fewer; with
        /// 2500 queued tasks, for example, it does nothing.
        /// </summary>
        private void In_OnItemDeleted(object sender, OzEventArgs<OzMessageDeliveryTask> e)
        {            
            if (inQ.Count > QueueSize) { return; }
            
            lock (Waiting)
            {
                unstoreForLater();
            }
        }

        /// <summary>
        /// Moves one batch back through addToImmediateDelivery, each task restarting at try 1. Once
        /// no batch is left, it leaves StoreForLater mode and removes the handler.
        /// </summary>
        private void unstoreForLater()
        {
            if (Waiting.Count == 0)
            {
                InProcMode = OzInProcMode.Immediate;
                Msg.Qm.In.OnItemDeleted -= In_OnItemDeleted;
                return;
            }

            var l = Waiting.Dequeue();
            foreach (var t in l)
            {
                addToImmediateDelivery(t);
                Msg.StoredForlaterIn--;
            }

            if (Waiting.Count == 0)
            {
                InProcMode = OzInProcMode.Immediate;
                Msg.Qm.In.OnItemDeleted -= In_OnItemDeleted;
            }

        }


        /// <summary>
        /// Sends the whole task object as the data unit; the result comes back through the submit
        /// handlers.
        /// </summary>
        private void submitMessageToNetwork(OzP p, OzMessageDeliveryTask m)
        {
           
           p.SendData(m);
        }
        
        /// <summary>
        /// On a failed send the task leaves In for In_Processing_Failed and loses its QueuedIn
        /// flag, the sender gets a Rejected report when known, and pushing continues. A result
        /// whose PDU is not a delivery task only restarts pushing.
        /// </summary>
        protected override void handleOnSubmitFailed(OzPDUTransferEventArgs e)
        {
            outStanding--;

            OzMessageDeliveryTask task = e.PDU as OzMessageDeliveryTask;
            if (task == null)
            {
                contineuPushingStoredMessages();
                return; 
            }

            if (Config.CanLogMessageDetails)
            {
                task.Message.AddToDeliveryHistory("Message rejected by network client (" + e.Protocol.RemoteEndPoint + "). " + e.TransferMessage);
            }
           
            task.QueuedIn = false;
            Msg.Qm.MoveTask(Msg.Qm.In, Msg.Qm.In_Processing_Failed, task);

            // inform the sender
            if (task.RoutingResult.From != null)
            {
                var sr = new OzSubmitReport(ID, OzSubmitReport.SubmitStatusType.Rejected, e.TransferMessage);
                Msg.ReportSubmitRejected(task, sr);
            }

            contineuPushingStoredMessages();
        }

        /// <summary>
        /// On a successful send the task is removed from In, and a known sender gets a Submitted
        /// report with progress 100. The next push then starts.
        /// </summary>
        protected override void handleOnSubmitSuccessful(OzPDUTransferEventArgs e)
        {
            outStanding--;

            OzMessageDeliveryTask task = e.PDU as OzMessageDeliveryTask;
            if (task == null){
                contineuPushingStoredMessages();
                return;
            }

            Msg.Qm.In.Remove(task);            

            if (Config.CanLogMessagingEvents)
            {
                task.Message.AddToDeliveryHistory("Message accepted by network client (" + e.Protocol.RemoteEndPoint + "). " + e.TransferReferenceID);
            }            

            task.QueuedIn = false;

            // inform the sender
            if (task.RoutingResult.From != null)
            {
                var sr = new OzSubmitReport(ID, OzSubmitReport.SubmitStatusType.Submitted, e.TransferMessage);
                task.Message.AddSubmitReport(sr);
                task.RoutingResult.From.Msg.SubmitPorgress(task, 100);
            }

            contineuPushingStoredMessages();
        }

        /// <summary>
        /// Data from a client also triggers one push to that same client, under three conditions:
        /// no send is in flight, fewer than 101 sends await a result, and In is not empty. Normal
        /// base handling follows.
        /// </summary>
        protected override void handleOnDataReceived(object sender, OzPDUTransferEventArgs e)
        {
            var p = sender as OzP;
            if (p != null)
            {
                lock (Msg.Qm.In)
                {
                    if (!submittingFlag && outStanding <= 100 && Msg.Qm.In.Count > 0)
                    { pushStoredMessagesToClientP(p); }
                }
            }

            base.handleOnDataReceived(sender, e);
        }

        /// <summary>
        /// Base handling without the push attempt.
        /// </summary>
        protected void handleOnDataReceivedDirect(object sender, OzPDUTransferEventArgs e)
        {
            base.handleOnDataReceived(sender, e);
        }


        protected override void CreatePowers()
        {
            base.CreatePowers();
        }

        private void changePersistence()
        {
            string connSN = CyneTraStrings.ToFileName(ID);
            OzPersistenceBtreeAddRemoveConfig c = Msg.Qm.In.CreatePersistanceBtreeAddRemoveConfig(new string[]{"Communication", "Queues", connSN, "In", "bti_" });
            Msg.Qm.In.MakePersistent(c);
            (Msg.Qm.In.PersistentStorage as OzPersistenceBtreeAddRemove<OzMessageDeliveryTask>).Config = null;
            OzPersistenceBtreeAddRemoveConfig dc = Msg.Qm.Deleted.CreatePersistanceBtreeAddRemoveConfig(new string[] { "Communication", "Queues", connSN, "Deleted", "bti_" });
            Msg.Qm.Deleted.MakePersistent(dc);
            (Msg.Qm.Deleted.PersistentStorage as OzPersistenceBtreeAddRemove<OzMessageDeliveryTask>).Config = null;
        }

        /// <summary>
        /// Delivery reports reach the client through the same queue-or-park path as messages.
        /// </summary>
        public override void ProcessDelivered(OzMessageDeliveryTask task)
        {
            OzMessageDeliveryTask t = createDeliveryReportMessage(task, OzDeliveryReport.DeliveryStatusType.Delivered, "Delivery success.");
            sendOrStoreDataForLaterDelivery(t);
        }

        public override void ProcessUndelivered(OzMessageDeliveryTask task)
        {
            OzMessageDeliveryTask t = createDeliveryReportMessage(task, OzDeliveryReport.DeliveryStatusType.NotDelivered, "Delivery failed.");
            sendOrStoreDataForLaterDelivery(t);
        }

        /// <summary>
        /// Builds a default report from the message only if none exists, then uses the message's
        /// DeliveryReport.
        /// </summary>
        private OzMessageDeliveryTask createDeliveryReportMessage(OzMessageDeliveryTask task, OzDeliveryReport.DeliveryStatusType status, string statusMessage)
        {
            if (task.Message.DeliveryReport == null)
            { createDefaultDeliveryReport(task.Message, status, statusMessage); }

            return createDeliveryReportMessage(task, task.Message.DeliveryReport, statusMessage);            
        }

        /// <summary>
        /// Fills in sender, recipient, the current time as delivery date, and the submit date and
        /// reference from the message's submit report. The report is then added to the message's
        /// report list.
        /// </summary>
        private void createDefaultDeliveryReport(OzMessage message, OzDeliveryReport.DeliveryStatusType status, string statusMessage)
        {
            OzDeliveryReport deliveryReport = new OzDeliveryReport();
            deliveryReport.FromAddress = message.FromAddress;
            deliveryReport.DeliveredToAddress = message.ToAddress;
            deliveryReport.DeliveryDate = OzDateTime.Now;
            deliveryReport.SubmitDate = message.SubmitReport.SubmitResultDate;
            deliveryReport.SubmitReference = message.SubmitReport.SubmitReference;
            deliveryReport.DeliveryStatus = status;
            deliveryReport.StatusMessage = statusMessage;

            message.AddToDeliveryReportList(deliveryReport);

            return;           
        }


        /// <summary>
        /// constructs delivery report message base on supplied delivery report and original task
        /// </summary>
        protected OzMessageDeliveryTask createDeliveryReportMessage(OzMessageDeliveryTask task, OzDeliveryReport deliveryReport, string statusMessage)
        {

            // Fills a missing submit date first, so the report carries one before its tags are
            // copied.
            updateDeliveryReportSubmitDate(task, deliveryReport);

            // The report message uses the submit reference as its ID and the status text as its
            // body, keeping the original addresses.
            OzMessage m = new OzMessage();
            m.ID = deliveryReport.SubmitReference;
            m.Text = statusMessage;
            m.FromAddress = task.Message.FromAddress;
            m.ToAddress = task.Message.ToAddress;

            Dictionary<string, string> t = task.Message.Tags.GetTagsCopy();
            m.Tags.AddTag(t, false); // preserve the tags of the original message, do not overwrite.
            m.Tags.AddTag("DeliveryReport");
            m.Tags.AddTag("OriginalMessageID", task.Message.ID);
            
            // add delivery report tags. Do it AFTER the original messages tags have been already transfered.
            // because the delivery report tags can overwrite the ones of the original messages tags.
            m.Tags.AddTag(deliveryReport.ToTags(), false);

            return new OzMessageDeliveryTask(m);
        }

        /// <summary>
        /// DateTime.MinValue means unset. The report's own date wins; otherwise the submit result
        /// date is used, and the task's creation date when there is no submit report or its date is
        /// unset.
        /// </summary>
        private void updateDeliveryReportSubmitDate(OzMessageDeliveryTask task, OzDeliveryReport deliveryReport)
        {
            if (deliveryReport.SubmitDate != DateTime.MinValue)
            { return; }

            OzSubmitReport rep = task.Message.SubmitReport;
            if (rep == null){
                deliveryReport.SubmitDate = task.CreateDate;
                return;
            }
            if (rep.SubmitResultDate == DateTime.MinValue){
                deliveryReport.SubmitDate = task.CreateDate;
                return;
            }

            deliveryReport.SubmitDate = rep.SubmitResultDate;
        }
        
        /// <summary>
        /// Accepted submits produce no report to the client.
        /// </summary>
        public override void ProcessSubmitAccepted(OzMessageDeliveryTask task) {}

        /// <summary>
        /// A rejected submit becomes a NotDelivered delivery report sent to this client.
        /// </summary>
        public override void ProcessSubmitRejected(OzMessageDeliveryTask task)
        {
            var deliveryTask = createDeliveryReportMessage_OnFailedSubmit(task, "Submit rejected.");
            sendOrStoreDataForLaterDelivery(deliveryTask);
        }

        /// <summary>
        /// Both dates take the submit result date. The report's status comes from the submit
        /// report, while the statusMessage argument becomes the report message text.
        /// </summary>
        private OzMessageDeliveryTask createDeliveryReportMessage_OnFailedSubmit(OzMessageDeliveryTask task, string statusMessage)
        {
            OzDeliveryReport deliveryReport = new OzDeliveryReport();
            deliveryReport.StatusMessage = task.Message.SubmitReport.StatusMessage;
            deliveryReport.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.NotDelivered; // the passed message has the "Failed" status, which does not accept the message for further delivery.
            deliveryReport.SubmitDate = task.Message.SubmitReport.SubmitResultDate;
            deliveryReport.DeliveryDate = task.Message.SubmitReport.SubmitResultDate;
            deliveryReport.SubmitReference = task.Message.SubmitReport.SubmitReference;
            deliveryReport.DeliveredToAddress = task.Message.ToAddress;

            return createDeliveryReportMessage(task, deliveryReport, statusMessage);
        }

        /// <summary>
        /// Uses the message's own submit report, which must not be null here.
        /// </summary>
        protected OzMessageDeliveryTask createSubmitReportMessage(OzMessageDeliveryTask task, string statusMessage)
        {
            return createSubmitReportMessage(task, task.Message.SubmitReport, statusMessage);
        }

        /// <summary>
        /// Same layout as the delivery report message, but tagged SubmitReport and with the submit
        /// report's tags added last.
        /// </summary>
        protected OzMessageDeliveryTask createSubmitReportMessage(OzMessageDeliveryTask task, OzSubmitReport submitReport, string statusMessage)
        {
            OzMessage m = new OzMessage();
            m.ID = submitReport.SubmitReference;
            m.Text = statusMessage;
            m.FromAddress = task.Message.FromAddress;
            m.ToAddress = task.Message.ToAddress;

            Dictionary<string, string> t = task.Message.Tags.GetTagsCopy();
            m.Tags.AddTag(t, false); // preserve the tags of the original message, do not overwrite.
            m.Tags.AddTag("SubmitReport");
            m.Tags.AddTag("OriginalMessageID", task.Message.ID);

            // add submit report tags. Do it AFTER the original messages tags have been already transfered.
            // because the submit report tags can overwrite the ones of the original messages tags.
            m.Tags.AddTag(submitReport.ToTags(), false);

            return new OzMessageDeliveryTask(m);
        }

        /// <summary>
        /// Username is derived from this value, so setting it also raises a change for Username.
        /// </summary>
        [OzA_ComboOption]
        [OzA_Validator(typeof(OzValidator_ConnectionNameDuplication))]
        [OzA_Form("NameAtDomain", Visibility = OzVisibility.Visible)]
        public override string NameAtDomain
        {
            get
            {
                return base.NameAtDomain;
            }
            set
            {
                base.NameAtDomain = value;
                CallOnPropertyChanged("Username");
            }
        }
        [OzA_List("Username", Order = -1)]
        [OzA_Form("Username", Type = typeof(OzGPC_TextBox), GroupBox = "Login information", Description = "Please provide a username and a password for the user. This information can be used to access the system through the network.",
            Label = "Username", TabPage = "General", Order = 0)]
        [OzA_Details_ControlTable("Username", Section = "Connection")]
        public virtual string Username
        {
            get
            {
                return CyneTraStrings.GetUsername(NameAtDomain);
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                { return; }

                if (value.Contains("@")) 
                { NameAtDomain = value; return; }

                NameAtDomain = value + "@localhost";
                CallOnPropertyChanged("Username");
            }
        }

        /// <summary>
        /// Serialized hash kept in PowerData under PasswordHash. A read with no stored entry
        /// returns a fresh random string each time, and the setter adds or replaces the entry.
        /// </summary>
        [DataMember]
        private string _passwordHash { get { string s; 
                if (PowerHost.PowerData.TryGetValue("PasswordHash", out s)) { return s; } 
                return (CyneTraStrings.RandomString()); } 
            set { 
                    PowerHost.PowerData.AddOrUpdate("PasswordHash", value, (key, oldvalue) => { return value; }); 
                } 
            }

        /// <summary>
        /// Reads return the hash, not the password, and an empty string before powers exist.
        /// Setting creates the password power if needed and passes the value to it.
        /// </summary>
        [OzA_Form("Password", GroupBox = "Login information", LabelPosition = OzA.LabelPosition.None, Type = typeof(OzGPC_PasswordBoxSimple), TabPage = "General", Label = "Password", Order = 1)]
        public virtual string Password
        {
            get { if (!PowerHost.PowersCreated) { return string.Empty; } return PowerHost.GetPower<OzPowerPassword>().PasswordHash; }
            set {
                if (!PowerHost.PowersCreated) { PowerHost.CreatePower<OzPowerPassword>(); }
                PowerHost.GetPower<OzPowerPassword>().SetPassword(value);
            }
        }

        public OzC_NetworkUser() { }
        public OzC_NetworkUser(string userName) : base(userName) { }
        
        /// <summary>
        /// Sealed so this set-up always runs in order: lock object and queues first, persistence
        /// deferred until started, then the subclass hook.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated1(OzCreateAction createAction){

            _insync = new object();
            createStoreForLaterQueue();
            ExecuteWhenStarted(changePersistence);            

            PerformInitLoadedOrCreated2(createAction);

        }

        protected virtual void PerformInitLoadedOrCreated2(OzCreateAction createAction) { }
        
    }
}
