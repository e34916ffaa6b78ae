/*
 * Bridges an SMS server and an Oracle table used as a queue. Rows in ozekimessageout with stat 1
 * are read in batches and handed to the server for sending. Their stat is then advanced as the
 * server reports submission, rejection and handset delivery, while incoming messages are inserted
 * into ozekimessagein. Main only posts each server callback, as a numbered thread message, to the
 * OzSendEngine thread, so the engine's lists and dictionaries are filled from that thread.
 * OnEnable copies the form settings into the engine and posts WM_SEND_SOME, which runs Work, a
 * loop that holds the engine thread until Stoppnow is set and takes pending callbacks in through
 * PeekMessages. OzDb sends each group of statements as one PL/SQL block in a transaction, and any
 * database failure clears Connected so Work reconnects.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using CyneTra;
using ozApplicationAPI;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data;
using System.Data.OleDb;
using System.Threading;
using System.Data.Sql;
using System.Security.Principal;

namespace ozAppORACLE
{
    //===========================================================================================
    public class Main : OzApplicationEventsImpl
    {
        /// <summary>
        /// Set in OnInit and reused by OnFormPost when settings are saved, so OnInit must have run
        /// before any form post.
        /// </summary>
        private string configDir = "";
        private string configFileName = "";

        /// <summary>
        /// The same form instance is both the settings page handed to the menu system and the
        /// source OnEnable reads the engine settings from.
        /// </summary>
        readonly ConfigForm configForm = new ConfigForm();
        /// <summary>
        /// Owns the worker thread; every server callback below reaches its state only through
        /// PostMessage.
        /// </summary>
        readonly OzSendEngine sender = new OzSendEngine();

        //---------------------------------------------------
        public override void OnInit()
        {
            configDir = SmsServer.GetConfigDir();
            configFileName = configDir + Path.DirectorySeparatorChar + "oracleconfig.txt";

            // Without a saved file the form keeps its own defaults, and OnEnable copies those to
            // the engine.
            if (new FileInfo(configFileName).Exists)
            {
                SmsServer.LoadForm(configForm, configFileName);
            }
            RegisterMenuItems();

            // The engine and its OzDb log through Server, so it must be set before OnEnable starts
            // the engine.
            sender.Server = SmsServer;
        }


        public override OzApplicationDescription OnGetDescription()
        {
            return new OzApplicationDescription
            {
                ServiceName = "Database optimized for Oracle",
                ServiceIcon80X56 = "sqlbatch.gif",
                ServiceDescription = "This is a high performance SQL to SMS gateway module for Oracle. " +
                                     "It uses batch processing to achieve throughput of 500 MPS or more. " +
                                     "It works with Oracle. " +
                                     "Please read the following webpage for configuration instructions: " +
                                     "<a href='https://smsgateway.example/index.php?owpn=2879'>https://smsgateway.example/index.php?owpn=2879</a>",
                ServiceDescriptionShort = "SQL to SMS.",
                ServiceGroup = "Application interfaces",
                LicenceName = "MSS"
            };
        }

        public override void OnDisable()
        {
            // The flag is set first because the outer and idle loops of Work end only when they
            // see it, after which Work closes the database connection.
            sender.Stoppnow = true;
            sender.StopAndWait();


            base.OnDisable();
        }

        public override void OnEnable()
        {
            // Settings are copied into the engine on every enable, so form changes take effect
            // only after a disable and enable cycle, which is what OnFormPost does.
            sender.ConnectionString = configForm.GetConnectionString();
            sender.UpdateAfterSelect = configForm.UpdateAfterSelect();
            sender.BatchSize = configForm.GetBatchSize();
            sender.StoreMessageReferences = configForm.StoreMessageReferences();
            sender.Start();
            // Posted after Start, so Work begins on the engine thread rather than on the caller's.
            sender.PostMessage(this, OzMyWinMessages.WM_SEND_SOME, null, null);


            base.OnEnable();
        }
        //...................................................
        public override bool OnMessageDeliveredToNetwork(OzApplicationSMS sms)
        {
            // Each callback only queues the SMS for the engine thread and returns at once;
            // OnMessage then files it in the matching collection.
            sender.PostMessage(this, OzMyWinMessages.WM_SMS_SUBMITTED, sms, null);
            return true;
        }

        public override bool OnMessageDeliveryToNetworkFailed(OzApplicationSMS sms)
        {
            sender.PostMessage(this, OzMyWinMessages.WM_SMS_DELIVERYFAILED_TONETWORK, sms, null);
            return true;
        }

        public override bool OnMessageReceived(OzApplicationSMS sms)
        {
            // Incoming messages are buffered by the engine and inserted in one block on a later
            // pass of Work.
            sender.PostMessage(this, OzMyWinMessages.WM_SMS_RECEIVED, sms, null);
            return true;
        }

        public override bool OnMessageDeliveredToHandset(OzApplicationSMS sms)
        {
            // Handset delivery reports end up as stat 5 in ozekimessageout.
            sender.PostMessage(this, OzMyWinMessages.WM_SMS_DELIVERED, sms, null);
            return true;
        }

        public override bool OnMessageDeliveryToHandsetFailed(OzApplicationSMS sms)
        {
            // Failed handset reports end up as stat 6 in ozekimessageout.
            sender.PostMessage(this, OzMyWinMessages.WM_SMS_DELIVERYFAILED_TOHANDSET, sms, null);
            return true;
        }
        //---------------------------------
        #region Menusystem
        //---------------------------------------------------
        private void RegisterMenuItems()
        {
            // The name must match the strings compared in OnMenuItemClick and OnFormPost.
            SmsServer.RegisterMenuItem("Oracle settings", true, true);
        }

        public override object OnMenuItemClick(string menuItemName)
        {
            if (menuItemName == "Oracle settings")
            {
                return configForm;
            }
            // Any other menu name gets an empty string instead of a form.
            return "";
        }

        //---------------------------------------------------
        public override object OnFormPost(Hashtable postData, string menuItemName)
        {
            if (menuItemName == "Oracle settings")
            {
                // Saving and then restarting applies the new settings, because OnEnable reads them
                // from the form, and Work clears the send-tracking collections when it starts
                // again.
                SmsServer.SaveForm(configForm, configFileName);
                OnDisable();
                OnEnable();

                return configForm;
            }
            return "";
        }
        #endregion

    }//class Main

    //===========================================================================================
    public class OzSendEngine : OzThreadModule
    {
        /// <summary>
        /// Both timer and db are replaced each time Work starts.
        /// </summary>
        private OzTimer timer;
        private OzDb db;
        /// <summary>
        /// Maps the id returned by SendMessage to the MessageId of the queued SMS, for the current
        /// batch only; a batch is complete when this is empty.
        /// </summary>
        readonly Dictionary<string, string> outStanding = new Dictionary<string, string>();
        /// <summary>
        /// Submit and network-failure reports, keyed by the reported MessageId, held until
        /// CheckAllSent can match them against outStanding.
        /// </summary>
        readonly Dictionary<string, OzApplicationSMS> reported = new Dictionary<string, OzApplicationSMS>();
        /// <summary>
        /// Filled by CheckAllSent and drained by UpdateMessageSubmitResult, whose StoreState calls
        /// clear each list after a successful write.
        /// </summary>
        readonly List<OzApplicationSMS> submitted = new List<OzApplicationSMS>();
        readonly List<OzApplicationSMS> rejected = new List<OzApplicationSMS>();
        /// <summary>
        /// These three are cleared only by the OzDb store calls on success, so entries that failed
        /// to store are retried on a later pass and carry over between runs of Work.
        /// </summary>
        readonly List<OzApplicationSMS> incoming = new List<OzApplicationSMS>();
        readonly List<OzApplicationSMS> delivered = new List<OzApplicationSMS>();
        readonly List<OzApplicationSMS> undelivered = new List<OzApplicationSMS>();
        public IApplication Server;
        public string ConnectionString = @"Server=.\SQLEXPRESS;User ID=smsuser;password=YOUR_PASSWORD;Database=ozeki;Persist Security Info=True";
        /// <summary>
        /// Set from Main's side and polled by Work, which resets it to false when it starts.
        /// </summary>
        public bool Stoppnow;
        /// <summary>
        /// Set false before each batch is sent and true by CheckAllSent once every send has a
        /// matched report; the delivery wait in Work ends on it.
        /// </summary>
        bool allprocessed;
        public bool UpdateAfterSelect = true;
        /// <summary>
        /// Used as the row bound of the select in ReadMessagesForSending.
        /// </summary>
        public int BatchSize = 5000;
        /// <summary>
        /// When true, each stat change after sending also inserts a row into msgreferences.
        /// </summary>
        public bool StoreMessageReferences = false;

        public OzSendEngine()
            : base("Send engine")
        {
        }

        protected override void OnMessage(OzThreadMessage threadMessage)
        {
            // Every case except WM_SEND_SOME only records the SMS from MessageParam1 in the
            // engine's collections; Work writes them to the database later.
            switch (threadMessage.MessageId)
            {
                case OzMyWinMessages.WM_SEND_SOME:
                    //...................................
                    Work();
                    break;
                case OzMyWinMessages.WM_SMS_SUBMITTED:
                    RegisterSubmit((OzApplicationSMS)threadMessage.MessageParam1);
                    break;
                case OzMyWinMessages.WM_SMS_DELIVERYFAILED_TONETWORK:
                    RegisterDeliveryFailureToNetwork((OzApplicationSMS)threadMessage.MessageParam1);
                    break;

                case OzMyWinMessages.WM_SMS_RECEIVED:
                    RegisterIncoming((OzApplicationSMS)threadMessage.MessageParam1);
                    break;
                case OzMyWinMessages.WM_SMS_DELIVERED:
                    RegisterDelivered((OzApplicationSMS)threadMessage.MessageParam1);
                    break;
                case OzMyWinMessages.WM_SMS_DELIVERYFAILED_TOHANDSET:
                    RegisterDeliveryFailureToHandset((OzApplicationSMS)threadMessage.MessageParam1);
                    break;
                default:
                    // Unhandled ids are passed on to the base class.
                    base.OnMessage(threadMessage);
                    break;
            }
        }

        private void Log(string message)
        {
            Server.Log(message);
        }

        private void Logt(string message)
        {
            // Logs the time since marker 0 and restarts it, so successive calls report each step's
            // own duration.
            Server.Log(timer.TimerMessageReset(0, message));
        }

        private void Logt(int marker, string message)
        {
            Server.Log(timer.TimerMessageReset(marker, message));
        }

        //-------------------------------------------------
        private void ConnectToDatabase()
        {
            //...................................
            timer.ResetMarker();
            // Marker 0 was reset just before, so the log line after the attempt shows how long the
            // connection took.
            db.ConnectionString = ConnectionString;
            var ret = db.ConnectToDatabase();
            if (ret) Logt("Successfull database connection");
            else Logt("Could not connect to the database");
        }

        private void DisconnectFromDatabase()
        {
            //...................................
            db.DisconnectFromDatabase();
        }





        //------------------------------------------------
        public void Work()
        {
            //---------------------------------
            db = new OzDb {Smsserver = Server};
            // A fresh OzDb and OzTimer per run means connection state and all markers start over
            // each time Work is entered.
            timer = new OzTimer();
            // Read once, so a later change to BatchSize affects only the next run.
            int bSize = BatchSize;
            Stoppnow = false;
            // Starting at 30 makes the first pass sleep once and connect on the second: 30 > 30
            // fails and leaves 31, then 31 > 30 connects.
            int startkeepalive = 30;
            // Only the send-tracking collections are reset; incoming and report lists keep
            // anything not yet stored.
            outStanding.Clear();
            reported.Clear();
            rejected.Clear();
            submitted.Clear();
            // batsha numbers runs of consecutive non-empty batches and batchcounter numbers
            // batches within a run, giving log lines like 2/3; total counts messages sent in the
            // current run.
            int batchcounter = 1;
            int batsha = 1;
            int total = 0;
            while (!Stoppnow)
            {
                // After a reset the counter sleeps 50 ms on each value from 0 to 30, so a failed
                // or lost connection is retried about every 31 × 50 ms ≈ 1.55 s.
                if (startkeepalive++ > 30) //more than a second if this entire block is not executed
                {
                    startkeepalive = 0;
                    ConnectToDatabase();
                }
                else Thread.Sleep(50);
                // Any OzDb failure sets Connected to false, which ends this loop and returns
                // control to the reconnect step above.
                while (!Stoppnow && db.Connected)
                {
                    // Work itself runs inside OnMessage, so queued callbacks are taken in through
                    // this call; the lists below and allprocessed change only through the Register
                    // methods that OnMessage calls.
                    PeekMessages();

                    //...................................
                    if (incoming.Count > 0)
                    {
                        // The count is taken first because a successful store clears the list.
                        var countin = incoming.Count;
                        timer.ResetMarker(1);
                        db.StoreIncoming(incoming);
                        Logt(1, countin + " incoming messages have been received and stored in the database");
                    }
                    //...................................
                    if (delivered.Count > 0)
                    {
                        var countin = delivered.Count;
                        timer.ResetMarker(1);
                        db.StoreDelivered(delivered, StoreMessageReferences);
                        Logt(1,
                             countin + " incoming delivery reports have been received and stored in the database");
                    }
                    //...................................
                    if (undelivered.Count > 0)
                    {
                        var countin = undelivered.Count;
                        timer.ResetMarker(1);
                        db.StoreUnDelivered(undelivered, StoreMessageReferences);
                        Logt(1,
                             countin +
                             " incoming 'failed delivery' reports have been received and stored in the database");
                    }
                    //...................................
                    timer.ResetMarker(1);

                    //...................................
                    timer.ResetMarker(2);
                    // Markers 1 and 2 both start just before the select: marker 1 times each
                    // following step, and marker 2 times the whole batch up to the final speed
                    // line.
                    var msgs = db.ReadMessagesForSending(bSize);


                    //...................................
                    if (msgs.Count > 0)
                    {
                        // Marker 3 starts with the first non-empty batch of a run and is read when
                        // a later select comes back empty.
                        if (total == 0) timer.ResetMarker(3);
                        total += msgs.Count;
                        Log("--------------- Batch processing started " + batsha + "/" + batchcounter++ +
                            " ------------------");
                        Logt(1, msgs.Count + " messages are found in the database");
                        //-------------------------------
                        allprocessed = false;
                        //...................................
                        SendBatch(msgs);
                        // Logs the time spent queuing and resets marker 1, so the later delivery
                        // figure starts from here.
                        Logt(1, "Messages are queued for delivery");
                        //-------------------------------
                        if (UpdateAfterSelect)
                        {
                            // Moves the selected rows from stat 1 to stat 2 so a later select
                            // skips them; with this off, the rows keep stat 1 until the submit
                            // results are written.
                            db.UpdateMessageAccepted(msgs);
                        }
                        var startdeliverykeepalive = 0;
                        var connwarning = false;
                        var oldreopprcessed = 0;
                        // Waits in 50 ms steps until CheckAllSent has matched every send; incoming
                        // and report lists keep filling meanwhile through PeekMessages.
                        while (!Stopped && !allprocessed)
                        {
                            PeekMessages();
                            // Every 301 iterations, about 15 s at 50 ms each, the number of
                            // entries in reported is compared with the previous check, and an
                            // unchanged count is treated as a stall.
                            if (startdeliverykeepalive++ > 300)
                            {
                                startdeliverykeepalive = 0;
                                if (reported.Keys.Count - oldreopprcessed == 0)
                                {
                                    // The warning is logged once per batch, but incoming and
                                    // report data are still flushed on every stalled check, so a
                                    // slow batch does not hold them back.
                                    if (!connwarning)
                                    {
                                        Log(
                                            "Warning: Message delivery speed is less then 5 MPM, this indicates a non-functional mobile network connection. Please check your connection's event log!");
                                    }
                                    connwarning = true;
                                    if (incoming.Count > 0)
                                    {
                                        db.StoreIncoming(incoming);
                                    }
                                    //...................................
                                    if (delivered.Count > 0)
                                    {
                                        db.StoreDelivered(delivered, StoreMessageReferences);
                                    }
                                    //...................................
                                    if (undelivered.Count > 0)
                                    {
                                        db.StoreUnDelivered(undelivered, StoreMessageReferences);
                                    }
                                }
                                oldreopprcessed = reported.Keys.Count;
                            }
                            Thread.Sleep(50);
                        }
                        // Marker 1 was last reset after queuing, so this covers the accepted
                        // update and the wait for all submit reports.
                        var delivery = timer.TimerValue(1);
                        Logt(1, "Delivery attempt of " + msgs.Count + " messages completed");
                        // The timer value is in milliseconds, so dividing it by 1000 gives seconds
                        // for the rate.
                        Log("Message delivery speed on mobile network connection is " +
                            Math.Round(msgs.Count/(delivery/1000d)) + " MPS");
                        //---------------------------------
                        db.UpdateMessageSubmitResult(submitted, rejected, StoreMessageReferences);
                        Logt(1,
                             "Status changed to sent (" + submitted.Count + ")/failed (" + rejected.Count + ") on " +
                             msgs.Count + " messages in the database");
                        // Reports that matched no outstanding send are dropped here, so they
                        // cannot count toward the next batch.
                        reported.Clear();
                        delivery = timer.TimerValue(2);
                        Log("Message processing speed on this batch is " + Math.Round(msgs.Count/(delivery/1000d)) +
                            " MPS");
                    }
                    else
                    {
                        if (total > 0)
                        {
                            // For example, 10000 messages over 20000 ms log 500 MPS and 20
                            // seconds.
                            var totaldelivery = timer.TimerValue(3);
                            Log("--------------- Performance results ------------------");
                            Log("Total message processing speed was: " + Math.Round(total/(totaldelivery/1000d)) +
                                " MPS (" + total + " messages were sent in " + (totaldelivery/1000d) + " seconds)");
                            timer.ResetMarker(3);
                            total = 0;
                            batchcounter = 1;
                            // The next non-empty batch opens a new numbered run, starting again at
                            // batch 1.
                            batsha++;
                        }


                        // Idles up to 20 × 100 ms = 2 s before selecting again, checking Stoppnow
                        // every 100 ms so a disable is noticed quickly.
                        var keepalive = 0;
                        //...................................
                        while (!Stoppnow && keepalive++ < 20) Thread.Sleep(100);
                    }
                }
            }
            // Reached only after Stoppnow ends the outer loop.
            DisconnectFromDatabase();
        }


        private void SendBatch(IEnumerable<OzApplicationSMS> messages)
        {
            foreach (var msg in messages)
            {
                // The return value becomes the outStanding key; CheckAllSent later matches report
                // MessageIds against these keys.
                var outstandingid = Server.SendMessage(msg);
                outStanding.Add(outstandingid, msg.MessageId);
            }
        }

        private void RegisterSubmit(OzApplicationSMS sms)
        {
            // Tag2 records the outcome so CheckAllSent can split submitted from rejected.
            sms.Tag2 = "3"; //submitted to SMSC

            reported.Add(sms.MessageId, sms);
            CheckAllSent();
        }

        private void RegisterDeliveryFailureToNetwork(OzApplicationSMS sms)
        {
            sms.Tag2 = "4"; //denied by network

            // A failure report replaces an earlier report for the same id, so the later outcome
            // wins.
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

        private void CheckAllSent()
        {
            // Matching waits until at least as many reports as outstanding sends have arrived;
            // with 5000 sent and 4999 reported it returns at once.
            if (reported.Count < outStanding.Count) return;
            var processedIds = new List<string>();
            foreach (var id in reported.Keys)
            {
                // A report is matched when its MessageId equals an id returned by SendMessage;
                // unmatched reports stay in reported.
                if (outStanding.ContainsKey(id))
                {
                    outStanding.Remove(id);
                    var sms = reported[id];
                    // Tag2 "3" goes to submitted, and any other value, here "4", goes to rejected.
                    if (sms.Tag2 == "3")
                    {
                        submitted.Add(sms);
                    }
                    else
                    {
                        rejected.Add(sms);
                    }
                    processedIds.Add(id);
                }
            }

            // Removal happens in a second loop because a dictionary cannot be changed while its
            // keys are being enumerated.
            foreach (var processedId in processedIds)
            {
                reported.Remove(processedId);
            }

            // Becomes true only when every send has been matched; if some reports did not match,
            // later reports trigger another pass.
            if (outStanding.Count == 0) allprocessed = true;
        }


        private void RegisterIncoming(OzApplicationSMS sms)
        {
            // These lists are written to the database by Work, not here.
            incoming.Add(sms);
        }

        private void RegisterDelivered(OzApplicationSMS sms)
        {
            delivered.Add(sms);
        }

        private void RegisterDeliveryFailureToHandset(OzApplicationSMS sms)
        {
            undelivered.Add(sms);
        }

        //-------------------------------------------------
    } //class OzSendEngine

    //===========================================================================================
    internal class OzMyWinMessages
    {
        //...const...............................................
        public const int WM_APP = 0;

        /// <summary>
        /// OnMessage switches on these values, so each handled message needs its own number.
        /// </summary>
        public const int WM_OZ_FIRSTMESSAGE = WM_APP;
        public const int WM_OZ_LASTMESSAGE = WM_APP + 2000;
        public const int WM_OZ_STOP = WM_OZ_FIRSTMESSAGE + 1;
        public const int WM_SEND_SOME = WM_OZ_FIRSTMESSAGE + 101;
        public const int WM_SMS_SUBMITTED = WM_OZ_FIRSTMESSAGE + 102;
        public const int WM_SMS_DELIVERYFAILED_TONETWORK = WM_OZ_FIRSTMESSAGE + 103;


        public const int WM_SMS_RECEIVED = WM_OZ_FIRSTMESSAGE + 104;
        public const int WM_SMS_DELIVERED = WM_OZ_FIRSTMESSAGE + 105;
        public const int WM_SMS_DELIVERYFAILED_TOHANDSET = WM_OZ_FIRSTMESSAGE + 106;
    }//class OzMyWinMessages

    //===========================================================================================
    public class OzDb
    {
        /// <summary>
        /// Overwritten from OzSendEngine.ConnectionString before every connection attempt.
        /// </summary>
        public string ConnectionString = @"Provider=OraOLEDB.Oracle;Data Source=MyOracleDB; User Id=myUsername;Password=myPassword;";
        OleDbConnection sqlConn;
        /// <summary>
        /// Cleared by any failed connect, read or batch update; Work watches it to decide when to
        /// reconnect.
        /// </summary>
        public bool Connected = false;
        public IApplication Smsserver;

        //---------------------------------------------
        public bool ConnectToDatabase()
        {
            try
            {
                // A new connection object is created on each attempt.
                sqlConn = new OleDbConnection(ConnectionString);
                sqlConn.Open();
                Connected = true;
            }
            catch (Exception e)
            {
                Log("Cannot connect to database server. Error message: " + e.Message);
                Connected = false;
                return false;
            }
            return true;
        }




        //---------------------------------------------
        public void DisconnectFromDatabase()
        {
            if (Connected)
            {
                try
                {
                    sqlConn.Close();
                }
                catch (Exception)
                {

                }
                Log("Disconnected from the database");
            }
            Connected = false;
        }
        //---------------------------------------
        public List<OzApplicationSMS> ReadMessagesForSending(int count)
        {
            // Selects rows waiting with stat 1, with rownum bounding the batch size by count; the
            // id column goes into Tag, which later update and reference statements use to address
            // the row.
            string sqlCommand = "Select id,sender,receiver,msg,msgtype,stat,operator from ozekimessageout where stat=1 and rownum<" + count;

            var res = new List<OzApplicationSMS>();
            try
            {
                var cmd = new OleDbCommand(sqlCommand, sqlConn);
                var reader = cmd.ExecuteReader();

                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var s = Convert.ToString(reader[0]);
                        string senderv = Convert.ToString(reader[1]);
                        string receiverv = Convert.ToString(reader[2]);
                        string msgtext = Convert.ToString(reader[3]);
                        string msgtype = Convert.ToString(reader[4]);

                        // Column 5, stat, is selected but not copied into the SMS.
                        string opg = Convert.ToString(reader[6]);

                        OzApplicationSMS sms = new OzApplicationSMS
                                                   {
                                                       Tag = s,
                                                       Sender = senderv,
                                                       Receiver = receiverv,
                                                       MessageData = msgtext,
                                                       MessageType = msgtype,
                                                       OperatorNames = opg
                                                   };
                        res.Add(sms);
                    }
                }

                reader.Close();
                cmd.Dispose();
            }
            catch (Exception e)
            {
                Log("Cannot read messages from database. Error message: " + e.Message);
                // On failure the rows read so far, possibly none, are still returned, and clearing
                // Connected makes Work reconnect.
                Connected = false;
            }
            return res;
        }
        //-------------------------------------------------------------------
        public void StoreIncoming(List<OzApplicationSMS> msgs)
        {
            var updates = new List<string>();

            foreach (OzApplicationSMS msg in msgs)
            {          
                // Values go straight into the statement text: Escape doubles single quotes, the
                // message body also gets backslashes and double quotes prefixed with a backslash,
                // and times are formatted as text.
                string sql = "INSERT INTO ozekimessagein (sender,receiver,msg,senttime,receivedtime,msgtype) VALUES ('" +
                             Escape(msg.Sender) + "','" + Escape(msg.Receiver) + "','" + Escape(msg.MessageData.Replace("\\", "\\\\").Replace("\"", "\\\"")) + "','" +
                             msg.SentTime.ToString("yyyy-MM-dd HH:mm:ss") + "','" + msg.ReceivedTime.ToString("yyyy-MM-dd HH:mm:ss") + "','" + Escape(msg.MessageType) + "')";
                        
                updates.Add(sql);
                
            }
            // The list is emptied only when the whole block commits, so a failed batch is retried
            // from the same list on a later pass.
            if (BatchUpdate(updates)) msgs.Clear();
           
        }

        /// <summary>
        /// Builds update statements whose id IN lists hold at most 901 ids, because the check after
        /// each append flushes once the counter passes 900. For example, 1000 messages give one
        /// statement with 901 ids and one with 99. Exactly 901 messages give a single statement,
        /// since the reopened statement holds no ids and batchcounter &gt; 1 keeps it out.
        /// </summary>
        public bool StoreState(List<OzApplicationSMS> msgs, string state)
        {
            var updates = new List<string>();
            var updcmd = new StringBuilder();
            int batchcounter = 1;
            if (msgs.Count > 0)
            {
                
                updcmd.Append("update ozekimessageout set stat=" + state + " where id in (");
                foreach (OzApplicationSMS msg in msgs)
                {
                    if (batchcounter>1) updcmd.Append(",");
                    updcmd.Append(msg.Tag);
                    if (batchcounter++>900)
                    {
                        updcmd.Append(")");
                        updates.Add(updcmd.ToString());
                        updcmd.Length = 0;
                        updcmd.Append("update ozekimessageout set stat=" + state + " where id in (");
                        batchcounter = 1;
                    }
                }                          
                updcmd.Append(")");
                if (batchcounter>1) updates.Add(updcmd.ToString());
            }

            
            if (updates.Count > 0)
            {
                // The count is logged before a successful update clears the list.
                Log("Status changed to " + state + " in the database on " + msgs.Count + " messages");
                var ok = BatchUpdate(updates);
                // On success the caller's list is cleared; empty input returns true without
                // touching the database.
                if (ok) msgs.Clear();
                return ok;
            }
            return true;
        }

        public bool StoreDelivered(List<OzApplicationSMS> msgs, bool writeReferences)
        {
            if (writeReferences)
            {
                var updates = new List<string>();

                foreach (OzApplicationSMS msg in msgs)
                {
                    // Each delivered message also gets a msgreferences row with stat 5, its
                    // CallbackId and the error text with quotes and backslashes replaced by
                    // spaces; the returned value comes only from StoreState.
                    updates.Add("insert into msgreferences (msgid,stat,reference,senttime,errormessage) values ('" + msg.Tag + "','5','" + Escape(msg.CallbackId) + "','" + msg.SentTime.ToString("yyyy-MM-dd HH:mm:ss") + "','" +
                                msg.ErrorMessage.Replace("'", " ").Replace("\\", " ") + "')");
                }

                BatchUpdate(updates);
            }
            return StoreState(msgs, "5");
        }

        public bool StoreUnDelivered(List<OzApplicationSMS> msgs, bool writeReferences)
        {
            if (writeReferences)
            {
                var updates = new List<string>();

                foreach (OzApplicationSMS msg in msgs)
                {
                    // Same reference row as for delivered messages, but with stat 6.
                    updates.Add("insert into msgreferences (msgid,stat,reference,senttime,errormessage) values ('" + msg.Tag + "','6','" + Escape(msg.CallbackId) + "','" + msg.SentTime.ToString("yyyy-MM-dd HH:mm:ss") + "','" +
                                msg.ErrorMessage.Replace("'", " ") .Replace("\\", " ") + "')");
                }

                BatchUpdate(updates);
            }
            return StoreState(msgs, "6");
        }

        public bool UpdateMessageAccepted(List<OzApplicationSMS> msgs)
        {
            // Stat 2 marks rows already handed to the server, so the stat=1 select skips them.
            return StoreState(msgs, "2");
        }

        public bool UpdateMessageSubmitResult(List<OzApplicationSMS> submitted, List<OzApplicationSMS> rejected, bool writeReferences)
        {
            var ret = true;
            if (writeReferences)
            {
                var updates = new List<string>();

                foreach (OzApplicationSMS msg in submitted)
                {
                    updates.Add("insert into msgreferences (msgid,stat,reference,senttime,errormessage) values ('" + msg.Tag + "','3','" + Escape(msg.CallbackId) + "','" + msg.SentTime.ToString("yyyy-MM-dd HH:mm:ss") + "','" +
                                msg.ErrorMessage.Replace("'", " ").Replace("\\", " ") + "')");
                }

                foreach (OzApplicationSMS msg in rejected)
                {
                    updates.Add("insert into msgreferences (msgid,stat,reference,senttime,errormessage) values ('" + msg.Tag + "','4','" + Escape(msg.CallbackId) + "','" + msg.SentTime.ToString("yyyy-MM-dd HH:mm:ss") + "','" +
                                msg.ErrorMessage.Replace("'", " ").Replace("\\", " ") + "')");
                }
                
                ret = BatchUpdate(updates);
            }

            // The non-short-circuit & makes both StoreState calls run, so rejected rows are
            // written even if the submitted update fails.
            var statesStored = StoreState(submitted, "3") & StoreState(rejected, "4");
            
            
            return statesStored && ret;
        }



        //-------------------------------------------------
        public bool BatchUpdate(List<string> commands)
        {
            // All commands run in one serializable transaction on the shared connection.
            OleDbTransaction trans =  sqlConn.BeginTransaction(IsolationLevel.Serializable);

            try
            {
                var cmd = new OleDbCommand {Connection = sqlConn, Transaction = trans};
                // The commands are joined into one anonymous PL/SQL block sent in a single call;
                // two statements A and B give "begin A; B;  end;".
                cmd.CommandText = "begin ";
                foreach (string command in commands)
                {
                    cmd.CommandText += command + "; ";
                    // With communication logging enabled, each statement is logged as it is added.
                    if (Smsserver.CanLogComm) Log(command);
                }
                
                cmd.CommandText += " end;";

                
                cmd.ExecuteNonQuery();
                
                //-------------------
                trans.Commit();
            }
            catch (Exception e)
            {
                //-------------------
                Log("Cannot execute SQL commands. Error message: " + e.Message);
                try
                {
                    trans.Rollback();
                }
                catch (Exception rolled)
                {
                    Log("Cannot roll back transaction" + rolled.Message);
                }
                
                // Clearing Connected makes Work leave its inner loop and reconnect.
                Connected = false;
                return false;
            }
            return true;

        }
        //-------------------------------------------------
        private static string Escape(string value)
        {
            // Doubles single quotes so the value stays inside its quoted SQL literal; null is
            // written as an empty literal.
            return value == null ? "" : value.Replace("'", "''");
        }
        //-------------------------------------------------
        private void Log(string logmessage)
        {
            Smsserver.Log(logmessage);
        }
        //---------------------------------------
    } //class OzDb

    //===========================================================================================
    public static class OzDBScripts
    {
        public static List<string> InsertTestMessages()
        {
            // These helpers only build statement text, and nothing here executes it.
            return InsertTestMessages(1000);
        }

        public static List<string> InsertTestMessages(int cnt)
        {
            var res = new List<string>();
            for (int c = 0; c < cnt; c++)
            {
                // Rows get stat 1, the state ReadMessagesForSending selects, and a new GUID keeps
                // each message text distinct.
                string command = "INSERT INTO ozekimessageout (sender,receiver,msg,stat) VALUES ('1111111','222222','Test message " + Guid.NewGuid() + "','1')";
                res.Add(command);
            }
            return res;
        }


        public static string Droptable(string tablename)
        {
            // The table name is inserted into the text unchanged, both in the check and in the
            // drop.
            return "IF EXISTS(SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = '" + tablename + "') drop table " + tablename;
        }

        public static List<string> ClearDB()
        {
            // Drops the incoming, outgoing and reference tables in that order.
            return new List<string>
                       {
                           Droptable("ozekimessagein"),
                           Droptable("ozekimessageout"),
                           Droptable("msgreferences")
                       };
        }
        /// <summary>
        /// Returns the create statements for the outgoing, reference and incoming tables, with
        /// indexes on the id columns of the first two.
        /// </summary>
        public static List<string> DefineDB()
        {
            var result = new List<string>();
            string sql = @"CREATE TABLE ozekimessageout (
                 id int IDENTITY (1,1),
                 sender varchar(30),
                 receiver varchar(30),
                 msg varchar(160),
                 msgtype varchar(30),
                 stat int
                );
                ";
            result.Add(sql);
            result.Add("CREATE INDEX idindex ON ozekimessageout (id)");

            sql = @"CREATE TABLE msgreferences (
             id int primary key,
             reference char(200),
             senttime datetime,
             errormessage varchar(2048)
            )";
            result.Add(sql);
            result.Add("CREATE INDEX refindex ON msgreferences (id)");

            sql = @"CREATE TABLE ozekimessagein (
             id int IDENTITY (1,1),
             sender varchar(30),
             receiver varchar(30),
             msg varchar(160),
             senttime varchar(100),
             receivedtime varchar(100),
             msgtype varchar(30)
            );
            ";
            result.Add(sql);
            return result;
        }
    } //class OzDBScripts
    


    #region Timer class
    /// <summary>
    /// Keeps start points as tick values in an array; a marker's elapsed time is the current ticks
    /// minus its stored value.
    /// </summary>
    public class OzTimer
    {
        /// <summary>
        /// Valid markers are 0 to 999; the engine uses 0 to 3.
        /// </summary>
        private const int MarkerCount = 1000;
        public long StartTime = DateTime.Now.Ticks;
        public long[] Markers = new long[MarkerCount];

        public OzTimer()
        {
            // Every marker starts at construction time, so reading a marker that was never reset
            // gives the time since the timer was created.
            for (int c = 0; c < MarkerCount; c++) ResetMarker(c);
        }

        public string TimerMessage(string message)
        {
            return TimerMessage(0, message);
        }

        public string TimerMessage(int marker, string message)
        {
            // TimerValue is in milliseconds, so dividing by 1000.0 gives seconds; 2500 ms prints
            // as 2.5 sec.
            return message + " (" + TimerValue(marker) / 1000.0 + " sec)";
        }

        public string TimerMessageReset(int marker, string message)
        {
            string res = message + " (" + TimerValue(marker) / 1000.0 + " sec)";
            // The reading is taken before the reset, so the message shows the interval that just
            // finished.
            ResetMarker(marker);
            return res;

        }

        public void ResetMarker()
        {
            ResetMarker(0);
        }

        public void ResetMarker(int marker)
        {
            Markers[marker] = DateTime.Now.Ticks;
        }

        public double TimerValue(int marker)
        {
            // DateTime ticks are 100 ns each and TimeSpan converts them, so 25,000,000 ticks give
            // 2500 ms.
            long msTicks = DateTime.Now.Ticks - Markers[marker];
            var ms = new TimeSpan(msTicks);
            return ms.TotalMilliseconds;
        }
    }
    #endregion
}
