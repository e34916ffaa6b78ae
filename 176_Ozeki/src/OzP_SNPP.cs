/*
 * Implements an SNPP protocol layer on the keep-alive layer that has one outgoing SNPP PDU in
 * flight at a time. Outgoing PDUs go into pduQueue, and pduAvailable takes the next one when no
 * send is in progress. It marks that PDU as pduUnderSend and passes its text to the layer below as
 * an OzPDUString. A reply from below is parsed into a positive or negative response, clears the
 * in-progress state and starts the next queued PDU. The keep-alive timer feeds RESE commands into
 * the same queue, and PerformInitLoadedOrCreated must run first because it creates the queue and
 * the lock object.
 */
using Ozeki;
using System;
using System.Collections.Generic;


namespace Ozeki
{
    /// <summary>
    /// Layer object that queues outgoing SNPP PDUs and passes them down one at a time, each waiting
    /// for a reply from below.
    /// </summary>
    public class OzP_SNPP : OzP_KeepAlive
    {
        #region PRIVATE_FIELDS
        //------------------------------------------------------------------------------
        private object _sync = null;
        //------------------------------------------------------------------------------
        Queue<OzPDU_SNPP> pduQueue; //queue for outgoing pdu
        /// <summary>
        /// pduUnderSend and sendInProgress form the send lock. sendNextPDU sets them when a PDU
        /// goes out, and ReleaseSendLock clears them when a reply arrives, the queue is empty, or
        /// the layer below rejects the PDU.
        /// </summary>
        private OzPDU_SNPP pduUnderSend = null; //lock 
        private bool sendInProgress = false; //lock
        #endregion

        #region PRIVATE_PROPERTIES
        //------------------------------------------------------------------------------
        OzConf_SNPPClient ConfSNPPClient { get { return Config as OzConf_SNPPClient; } }

        private OzPDU_SMS smsUnderSend;

        public override string ToString()
        {
            return "SNPP Protocol Layer";
        }
        #endregion

        #region CONSTRUCTORS
        //--------------------------------------------------------------------------------------------
        //------------------------------------------------------------------------------
        public OzP_SNPP()
            : base()
        {
        }

        //------------------------------------------------------------------------------
        public OzP_SNPP(OzConf_P_KeepAlive conf)
            : base(conf)
        {
        }
        #endregion

        //------------------------------------------------------------------------------
        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            base.PerformInitLoadedOrCreated(createAction);
            // The queue and the lock object are created here, not in the constructors, so both
            // stay null until this initialization has run.
            pduQueue = new Queue<OzPDU_SNPP>();
            _sync = new object();
            CallSubmitEvents = false;
        }

        //------------------------------------------------------------------------------
        protected override void KeepAlivePacketSendToLayerBelow()
        {
            // Each keep-alive tick queues a RESE command and tries to send it; if another PDU is
            // still awaiting its reply, the RESE waits behind it.
            OzPDU_SNPP_Operation_Reset reset = new OzPDU_SNPP_Operation_Reset();
            queuePDU(reset);
            pduAvailable();
        }

        //------------------------------------------------------------------------------
        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            OzPDU_SNPP pduIn;
            pduIn = parseReceivedData(data as OzPDUString);
            // Unparsed data is still passed up, but it does not clear the send lock, so a PDU
            // awaiting a reply keeps the queue blocked.
            if (pduIn == null) return PDUReceivedResultType.SendToLayerAbove;
            // Any parsed reply, positive or negative, is taken as the answer to the PDU in flight.
            if (pduUnderSend != null)
            {
                ReleaseSendLock();
            }
            // Starts the next queued PDU, if any, now that the lock may be free.
            pduAvailable();
            return PDUReceivedResultType.SendToLayerAbove;
        }

        #region PARSING
        //------------------------------------------------------------------------------
        private OzPDU_SNPP parseReceivedData(OzPDUString data)
        {
            OzPDU_SNPP result;
            try
            {
                if (!parsePDUString(data.Str, out result)) return null;
                // Keeps the received line on the parsed PDU.
                result.RawPDU = data.Str;
            }
            catch (Exception e)
            {
                // An exception during parsing is logged as a warning and turned into a null
                // result.
                OzLogger.Log(LogSource, LogLevel.Warning, "Could not parse incoming pdu '" + data.Str + "' " + e.Message);
                return null;
            };
            return result;
        }

        //------------------------------------------------------------------------------
        private bool parsePDUString(string pduData, out OzPDU_SNPP data)
        {
            bool result = true;
            data = null;
            string[] tok = pduData.Split(' ');
            int code = CyneTraStrings.ToInt(tok[0]);
            // Integer division sorts the reply: 200 to 399 give a positive response (250 / 200 =
            // 1), while 421 / 200 = 2 and codes below 200 give a negative one.
            if (code / 200 == 1)
                data = new OzPDU_SNPP_ResPositive();
            else
                data = new OzPDU_SNPP_ResNegative();
            // The chosen response object then reads the code and message from the full line.
            data.SetValuesFromString(LogSource, pduData);
            return result;
        }
        #endregion

        #region SENDING
        //------------------------------------------------------------------------------
        private OzProcResult sendSNPP_PDU(OzPDU_SNPP pdu)
        {
            // Null gives Error. Otherwise the ToPDUString text is wrapped in an OzPDUString and
            // sent down, and the error text from the layer below is discarded.
            if (pdu == null) return OzProcResult.Error;
            OzPDU rawPdu = createRawPDU(pdu);
            string e;
            return base.SendDataToLayerBelow(rawPdu, out e);
        }

        //------------------------------------------------------------------------------
        private OzPDU createRawPDU(OzPDU_SNPP pdu)
        {
            OzPDUString result = new OzPDUString(pdu.ToPDUString());
            return result;
        }
        #endregion


        #region PDU_QUEUE_HANDLING
        //------------------------------------------------------------------------------
        private void ReleaseSendLock()
        {
            pduUnderSend = null;
            sendInProgress = false;
        }


        /// <summary>
        /// Queue access locks on pduQueue itself; pduAvailable holds _sync while it calls into
        /// these, so _sync is always taken before pduQueue.
        /// </summary>
        int getPDUCount()
        {
            lock (pduQueue)
            {
                return pduQueue.Count;
            }
        }

        void queuePDU(OzPDU_SNPP pdu)
        {
            lock (pduQueue)
            {
                pduQueue.Enqueue(pdu);
            }
        }


        private void pduAvailable()
        {
            // Checked once without the lock as a fast exit and again under _sync, so two callers
            // arriving together cannot both start a send.
            if (sendInProgress) return;
            lock (_sync)
            {
                if (sendInProgress) return;
                // An empty queue clears the lock state and nothing is sent.
                if (getPDUCount() == 0)
                {
                    ReleaseSendLock();
                    return;
                }
                sendNextPDU();
            }
            return;
        }

        //------------------------------------------------------------------------------
        private void sendNextPDU()
        {
            // Cheap unlocked check, repeated under the pduQueue lock before dequeuing.
            if (pduQueue.Count == 0)
                return;

            lock (pduQueue)
            {
                if (pduQueue.Count == 0)
                    return;

                pduUnderSend = pduQueue.Dequeue();
                sendInProgress = true;
                // Only Rejected frees the lock at once, and the next PDU then waits for a later
                // pduAvailable call. Any other result, including Error, keeps the lock until a
                // reply comes from below.
                if (sendSNPP_PDU(pduUnderSend) == OzProcResult.Rejected)
                    ReleaseSendLock();
            }
        }
        #endregion

        #region EVENTS
        //------------------------------------------------------------------------------
        public override void CallOnSubmitSuccessful(object pdu, string transferReferneceID)
        {
            // Both event overrides only pass through to the base implementation.
            base.CallOnSubmitSuccessful(pdu, transferReferneceID);
        }

        //------------------------------------------------------------------------------
        public override void CallOnSubmitFailed(object pdu, string errorMessage)
        {
            base.CallOnSubmitFailed(pdu, errorMessage);
        }
        #endregion

        //------------------------------------------------------------------------------
        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            // Input other than OzPDU_SMS returns Error with a message in the out parameter; an SMS
            // returns Successful with an empty string.
            transferReferenceIDorErrorMessage = String.Empty;
            OzPDU_SMS sms = data as OzPDU_SMS;
            if (sms == null)
            {
                transferReferenceIDorErrorMessage = "This is not an SMS PDU.";
                return OzProcResult.Error;
            }
            createPDUsForSMSMessage(sms);
            return OzProcResult.Successful;
        }

        private void createPDUsForSMSMessage(OzPDU_SMS sms)
        {
            return;
        }
    }
}
