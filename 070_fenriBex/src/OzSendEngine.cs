/*
 * Runs the batch send cycle on its own thread. It reads up to BatchSize ready rows, hands each to
 * the server for sending, and waits until every one has been reported as submitted or failed. It
 * then writes the outcomes back in one transaction and repeats. Main posts numbered messages to
 * the thread: OnMessage turns 101 into a call to Work and 102–104 into updates of the report and
 * incoming collections. Because Work returns only when stopped, reports are applied while it polls
 * with PeekMessages, which is what lets the batch loop see allprocessed set.
 */
using ozApplicationAPI;
using CyneTra;
using System;
using System.Collections.Generic;
using System.Threading;

namespace fenriBex
{
    /// <summary>
    /// Message ids for the engine thread. 101–104 are the literal numbers Main passes to
    /// PostMessage, so both sides must change together.
    /// </summary>
    internal class OzMyWinMessages
    {
        public const int WM_APP = 0;
        public const int WM_OZ_FIRSTMESSAGE = 0;
        public const int WM_OZ_LASTMESSAGE = 2000;
        public const int WM_OZ_STOP = 1;

        public const int WM_SEND_SOME = 101;    //Message to send - Internal
        public const int WM_SMS_SUBMITTED = 102; //SMS sent success - External
        public const int WM_SMS_DELIVERYFAILED = 103;//SMS sent failure - External
        public const int WM_SMS_RECEIVED = 104;//SMS received - External 
    }

    public class OzSendEngine : CyneTra.OzThreadModule
    {
        public ozApplicationAPI.IApplication Server = null;
        /// <summary>
        /// The timer and the database wrapper are both recreated at the start of every Work call.
        /// </summary>
        OzTimer timer = null;
        OzDb db = null;
        /// <summary>
        /// Checked by every loop in Work except the report wait. Main sets it to stop, and Work
        /// clears it when it starts.
        /// </summary>
        public bool Stoppnow = false;

        /// <summary>
        /// Set only by CheckAllSent once no sent message is still awaiting a report. Work clears it
        /// before each batch and waits for it.
        /// </summary>
        bool allprocessed = false;

        /// <summary>
        /// Keyed by the reference returned by SendMessage for each message of the current batch. An
        /// entry is removed when a report with that id arrives.
        /// </summary>
        Dictionary<string, string> outStanding = new Dictionary<string, string>();
        /// <summary>
        /// Reports keyed by MessageId. A report is matched to the batch only if its MessageId
        /// equals a reference that SendMessage returned.
        /// </summary>
        Dictionary<string, OzApplicationSMS> reported = new Dictionary<string, OzApplicationSMS>();
        /// <summary>
        /// submitted and rejected collect the matched reports of the current batch for the status
        /// update. incoming buffers received messages until StoreIncoming clears them after a
        /// successful insert.
        /// </summary>
        List<OzApplicationSMS> submitted = new List<OzApplicationSMS>();
        List<OzApplicationSMS> rejected = new List<OzApplicationSMS>();
        List<OzApplicationSMS> incoming = new List<OzApplicationSMS>();

        public string ConnectionString = "Server=.\\SQLEXPRESS;User ID=ozekiuser;password=ozekipass;Database=ozeki;Persist Security Info=True";
        public bool UpdateAfterSelect = true;
        public bool StoreMessageReferences = false;

        public int BatchSize = 5000;


        public OzSendEngine() : base("Send engine")
        {

        }

        /// <summary>
        /// Ids 102–104 carry the SMS in MessageParam1. Any other id goes to the base class.
        /// </summary>
        protected override void OnMessage(OzThreadMessage threadMessage)
        {
            switch (threadMessage.MessageId)
            {
                case OzMyWinMessages.WM_SEND_SOME:
                    this.Work();
                    break;
                case OzMyWinMessages.WM_SMS_SUBMITTED:
                    RegisterSubmit((OzApplicationSMS)threadMessage.MessageParam1);
                    break;
                case OzMyWinMessages.WM_SMS_DELIVERYFAILED:
                    RegisterFailure((OzApplicationSMS)threadMessage.MessageParam1);
                    break;
                case OzMyWinMessages.WM_SMS_RECEIVED:
                    RegisterIncoming((OzApplicationSMS)threadMessage.MessageParam1);
                    break;
                default:
                    base.OnMessage(threadMessage);
                    break;
            }
        }

        private void Log(string message)
        {
            Server.Log(message);
        }

        /// <summary>
        /// Appends the seconds since the given timer marker and restarts that marker, so successive
        /// Logt(1, ...) calls time each step separately.
        /// </summary>
        private void Logt(string message)
        {
            Server.Log(this.timer.TimerMessageReset(0,message));
        }

        private void Logt(int marker, string message)
        {
            Server.Log(this.timer.TimerMessageReset(marker,message));
        }

        private void ConnectToDatabase()
        {
            // Marker 0 is reset first, so the log line shows how long the connection attempt took.
            timer.ResetMarker();
            db.ConnectionString = this.ConnectionString;
            bool res = db.ConnectToDatabase();
            
            if(res) Logt("Successfull database connection");
            else Logt("Could not connect to the database");
        }

        private void DisconnectFromDatabase()
        {
            db.DisconnectFromDatabase();
        }

        public void Work()
        {
            db = new OzDb();
            db.Smsserver = this.Server;
            timer = new OzTimer();

            int count = BatchSize;
            
            Stoppnow = false;
            // Starting at 30 makes the first connect happen on the second pass, about 50 ms in.
            // After that, a failed connection is retried every 31 passes of 50 ms, about 1.5 s.
            int counter = 30;
            outStanding.Clear();
            reported.Clear();
            rejected.Clear();
            submitted.Clear();
            int batchCounter = 1;
            int totalBatchCounter = 1;

            int totalCount = 0;
            while (!Stoppnow)
            {
                if (counter++ > 30)
                {
                    counter = 0;
                    ConnectToDatabase();
                }
                else
                {
                    Thread.Sleep(50);
                }

                // Runs as long as the wrapper stays connected. A failed read or insert drops back
                // to the outer loop, which reconnects.
                while (!Stoppnow && db.Connected)
                {
                    PeekMessages();

                    if (incoming.Count > 0)
                    {
                        int c = incoming.Count;
                        
                        timer.ResetMarker(1);
                        // StoreIncoming empties the list only when the insert commits, so a failed
                        // insert is retried on the next pass.
                        db.StoreIncoming(incoming);
                        Logt(1, c.ToString() + " incoming messages have been received and stored in the database");
                    }

                    // Marker 1 times individual steps, marker 2 the whole batch, and marker 3 the
                    // run from the first non-empty batch until a read comes back empty.
                    timer.ResetMarker(1);
                    timer.ResetMarker(2);

                    List<OzApplicationSMS> batchMessages = db.ReadMessagesForSending(count);
                    
                    if (batchMessages.Count > 0)
                    {
                        if (totalCount == 0)
                        {
                            timer.ResetMarker(3);
                        }

                        totalCount += batchMessages.Count;

                        Log("--------------- Batch processing started " + totalBatchCounter.ToString() + "/" + batchCounter++.ToString() + " ------------------");
                        Logt(1, batchMessages.Count.ToString() + " messages are found in the database");
                        allprocessed = false;
                        SendBatch(batchMessages);
                        Logt(1, "Messages are queued for delivery");
                        // With UpdateAfterSelect the rows move to stat 2 once they are queued.
                        // Without it they stay at 1 until the outcome update below sets 3 or 4.
                        if (UpdateAfterSelect)
                        {
                            List<string> acceptList = db.UpdateMessageAccepted(batchMessages);
                            db.BatchUpdate(acceptList);
                            Logt(1, "Status changed to accepted in the database on " + batchMessages.Count.ToString() + " messages");
                        }

                        int pollCount = 0;
                        bool warned = false;
                        int last = 0;

                        // Ends when all reports are in or the base class's Stopped is set;
                        // Stoppnow is not checked here.
                        while (!Stopped && allprocessed == false)
                        {
                            PeekMessages();

                            // Every 301 polls of 50 ms, about 15 s, the report count is compared
                            // with the last check. If it has not changed, a warning is logged once
                            // per batch and buffered incoming messages are stored.
                            if (pollCount++ > 300)
                            {
                                pollCount = 0;

                                if (reported.Keys.Count - last == 0)
                                {
                                    if(!warned) Log("Warning: Message delivery speed is less then 5 MPM, this indicates a non-functional mobile network connection. Please check your connection's event log!");
                                    warned = true;

                                    if (incoming.Count > 0)
                                    {
                                        db.StoreIncoming(incoming);
                                    }
                                }
                                last = reported.Keys.Count;
                            }
                                
                            Thread.Sleep(50);
                        }

                        double val = timer.TimerValue(1);
                        Logt(1, "Delivery attempt of " + batchMessages.Count.ToString() + " messages completed");
                        // val is the time since marker 1 was last reset, after queuing or the stat
                        // 2 update. For example, 5000 messages in 10000 ms give 5000 / 10 = 500
                        // MPS.
                        Log("Message delivery speed on mobile network connection is " + Math.Round(batchMessages.Count / (val / 1000)).ToString() + " MPS");

                        List<string> lst = db.UpdateMessageSubmitResult(submitted, rejected, StoreMessageReferences);
                        bool succeed = db.BatchUpdate(lst);
                        // The outcome update is retried every 100 ms until it commits, so the next
                        // batch is not read before this one is recorded.
                        while (!succeed)
                        {
                            Log("ERROR. Could not execute status update on database. Cannot continue. Trying again with the following queries:");
                            foreach(string command in lst)
                            {
                                Log(command);
                            }
                            Thread.Sleep(100);
                            succeed = db.BatchUpdate(lst);
                        }

                        Logt(1, "Status changed to sent (" + submitted.Count.ToString() + ")/failed (" + rejected.Count.ToString() + ") on " + batchMessages.Count.ToString() + " messages in the database");

                        // Clearing these resets the report state for the next batch.
                        reported.Clear();
                        submitted.Clear();
                        rejected.Clear();

                        val = timer.TimerValue(2);
                        Log("Message processing speed on this batch is " + Math.Round(batchMessages.Count / (val / 1000)).ToString() + " MPS");
                    }
                    else
                    {
                        // An empty read ends a run. The overall speed from marker 3 is logged once
                        // (for example, 20000 messages in 40 s give 500 MPS), the counters are
                        // reset and the run number is raised.
                        if (totalCount > 0)
                        {
                            double val = timer.TimerValue(3);
                            Log("--------------- Performance results ------------------");
                            Log("Total message processing speed was: " + Math.Round(totalCount / (val / 1000)).ToString() + " MPS ("+totalCount.ToString()+" messages were sent in "+(val/1000.0).ToString()+" seconds)");
                            timer.ResetMarker(3);
                            totalCount = 0;
                            batchCounter = 1;
                            totalBatchCounter++;
                        }

                        int waitCounter = 0;

                        // Idle wait of up to 20 × 100 ms = 2 s before polling again, cut short
                        // when Stoppnow is set.
                        while (!Stoppnow && (waitCounter++) < 20)
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                }
            }

            DisconnectFromDatabase();
        }

        /// <summary>
        /// Records each returned reference in outStanding. A reference returned twice would make
        /// Dictionary.Add throw.
        /// </summary>
        private void SendBatch(IEnumerable<OzApplicationSMS> messages)
        {
            foreach (OzApplicationSMS sms in messages)
            {
                string refId = this.Server.SendMessage(sms);
                
                outStanding.Add(refId, sms.MessageId);
            }
        }

        /// <summary>
        /// Tag2 values "3" and "4" mark the outcome with the same numbers UpdateMessageSubmitResult
        /// writes as stat. A repeated submit report for the same MessageId throws in Add, while
        /// RegisterFailure overwrites an earlier report.
        /// </summary>
        private void RegisterSubmit(OzApplicationSMS sms)
        {
            sms.Tag2 = "3";
            reported.Add(sms.MessageId, sms);
            CheckAllSent();
        }

        private void RegisterFailure(OzApplicationSMS sms)
        {
            sms.Tag2 = "4";
            if (reported.ContainsKey(sms.MessageId))
            {
                reported[sms.MessageId] = sms;
            }
            else
            {
                reported.Add(sms.MessageId, sms);
            }
            CheckAllSent();
        }

        /// <summary>
        /// Matching waits until there are at least as many reports as outstanding messages. Then
        /// each report with a known id is moved into submitted or rejected and removed from both
        /// collections. For example, 3 sent and 2 reported moves nothing; the third report moves
        /// all three and sets allprocessed. Reports with unknown ids stay in reported until the
        /// batch ends.
        /// </summary>
        private void CheckAllSent()
        {
            if (reported.Count >= outStanding.Count)
            {
                List<string> removelist = new List<string>();
                foreach (string id in reported.Keys)
                {
                    if (outStanding.ContainsKey(id))
                    {
                        outStanding.Remove(id);

                        OzApplicationSMS sms = reported[id];
                        if (sms.Tag2 == "3")
                        {
                            this.submitted.Add(sms);
                        }
                        else
                        {
                            this.rejected.Add(sms);
                        }

                        removelist.Add(id);
                    }
                }

                // Keys are removed after the loop because a Dictionary cannot be modified while
                // its keys are being enumerated.
                foreach (string s in removelist)
                {
                    reported.Remove(s);
                }

                if (outStanding.Count == 0)
                {
                    this.allprocessed = true;
                }
            }
        }

        private void RegisterIncoming(OzApplicationSMS sms)
        {
            incoming.Add(sms);
        }
    }
}
