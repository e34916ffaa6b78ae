/*
 * A layer that can hold each PDU for manual handling. Sends from above and data from below go into
 * separate concurrent queues, each drained by at most one worker task at a time. The worker
 * dequeues a PDU, raises the dequeue event, waits on its ManualResetEvent for up to the timeout in
 * seconds, and raises OnSend or OnRead so that subscribers can change the PDU. It then passes the
 * PDU on unless the delete flag was set. The public Del, Send and Receive methods only set the
 * flag or signal the event.
 */
using Ozeki;
using System.Collections.Concurrent;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzP_Interceptor", Namespace = "Ozeki")]
    public class OzP_Interceptor : OzP
    {
        #region Fields

        private ConcurrentQueue<object> outGoingData = new();
        private ConcurrentQueue<object> inComingData = new();
        /// <summary>
        /// Both events start unsignaled. They also serve as lock objects, so a reset and its delete
        /// flag always change together.
        /// </summary>
        private ManualResetEvent writeWait = new(false);
        private ManualResetEvent readWait = new(false);
        /// <summary>
        /// True while a worker task for that queue is running. These flags are read and written
        /// only under the lock on the queue object.
        /// </summary>
        private bool sendingData;
        private bool receivingData;
        /// <summary>
        /// Set by a Del call and read by the worker after the wait; cleared when the wait for the
        /// next PDU is prepared.
        /// </summary>
        private bool delOutPDU = false;
        private bool delInPDU = false;

        #endregion

        #region Properties

        /// <summary>
        /// Seconds to hold each PDU; the value is multiplied by 1000 at the wait. A value of 0 lets
        /// PDUs pass at once, and -1 holds each one until it is signaled.
        /// </summary>
        public int WriteTimeOut { get; set; }

        public int ReadTimeOut { get; set; }

        #endregion

        #region Fields

        public EventHandler<OzPDUArgs>? OnSend;
        public EventHandler<OzPDUArgs>? OnRead;
        public EventHandler<OzPDUArgs>? OnEnqueueIncoming;
        public EventHandler<OzPDUArgs>? OnEnqueueOutgoing;
        public EventHandler<OzPDUArgs>? OnDequeueIncoming;
        public EventHandler<OzPDUArgs>? OnDequeueOutgoing;

        #endregion

        #region Constructors

        public OzP_Interceptor(OzConf_P_Interceptor conf) : base(conf, "P:Interceptor (" + conf.Name + ")")
        {
            Init(conf);
        }

        private void Init(OzConf_P_Interceptor conf)
        {
            WriteTimeOut = conf.WriteTimeOut;
            ReadTimeOut = conf.ReadTimeOut;
        }

        #endregion

        #region Methods

        public OzGPC GetGPC()
        {
            return new OzGPC_InterceptorSample(this);
        }

        private void CallOnSend(object? data)
        {
            OnSend!.Raise(this, new OzPDUArgs(data));
        }

        private void CallOnRead(object? data)
        {
            OnRead!.Raise(this, new OzPDUArgs(data));
        }

        private void CallOnAddToIncomingQueue(object? data)
        {
            OnEnqueueIncoming!.Raise(this, new OzPDUArgs(data));
        }

        private void CallOnAddToOutgoingQueue(object? data)
        {
            OnEnqueueOutgoing!.Raise(this, new OzPDUArgs(data));
        }

        private void CallOnRemoveFromIncomingQueue(object? data)
        {
            OnDequeueIncoming!.Raise(this, new OzPDUArgs(data));
        }

        private void CallOnRemoveFromOutgoingQueue(object? data)
        {
            OnDequeueOutgoing!.Raise(this, new OzPDUArgs(data));
        }

        /// <summary>
        /// The flag and the signal are set under the same lock as InitWriteManualReset, so the next
        /// reset clears both of them together or the current wait sees both.
        /// </summary>
        public void DelCurrentOutPDU()
        {
            lock (writeWait)
            {
                delOutPDU = true;
                writeWait.Set();
            }
        }

        public void DelCurrentInPDU()
        {
            lock (readWait)
            {
                delInPDU = true;
                readWait.Set();
            }
        }

        /// <summary>
        /// Only signals; the flag stays false, so the held PDU is sent.
        /// </summary>
        public void SendCurrentOutPDU()
        {
            lock (writeWait) writeWait.Set();
        }

        public void ReceiveCurrentInPDU()
        {
            lock (readWait) readWait.Set();
        }

        private void InitReadManualReset()
        {
            lock (readWait)
            {
                delInPDU = false;
                readWait.Reset();
            }
        }

        /// <summary>
        /// Clears the delete flag and unsignals the event before each wait, so a click aimed at an
        /// earlier PDU neither releases nor deletes this one.
        /// </summary>
        private void InitWriteManualReset()
        {
            lock (writeWait)
            {
                delOutPDU = false;
                writeWait.Reset();
            }
        }

        private void WriteAsync()
        {
            _ = Task.Factory.StartNew(() =>
            {
                object? dataToWrite = null;
                try
                {
                    while (outGoingData.Count > 0 && outGoingData.TryDequeue(out dataToWrite))
                    {
                        InitWriteManualReset();
                        CallOnRemoveFromOutgoingQueue(dataToWrite);
                        // Returns at the timeout or when Send or Del signals, and in either case
                        // the PDU goes on to OnSend. For example, WriteTimeOut 5 waits up to 5000
                        // ms.
                        writeWait.WaitOne(WriteTimeOut * 1000);
                        object? data = dataToWrite;
                        // OnSend handlers may change the PDU in place, and the same object is then
                        // sent, so their edits reach the layer below.
                        CallOnSend(data);
                        if (!delOutPDU)
                        {
                            _ = SendDataToLayerBelow(data!, out _);
                        }
                    }
                    // The flag is cleared under the same lock that SendDataAsync uses. A packet
                    // enqueued while the flag was still set is picked up by a new worker here.
                    lock (outGoingData)
                    {
                        sendingData = false;
                        if (!outGoingData.IsEmpty)
                        {
                            sendingData = true;
                            WriteAsync();
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception, including WaitOne's ArgumentOutOfRangeException for a timeout
                    // below -1, is logged and the flag is cleared, so the next SendDataAsync
                    // starts a new worker.
                    OzLogger.Log(this.M.LogSource, LogLevel.Warn, e.Message);
                    lock (outGoingData)
                    {
                        sendingData = false;
                    }
                }
            });
        }

        private void ReadAsync()
        {
            _ = Task.Factory.StartNew(() =>
            {
                object? dataToRead = null;
                try
                {
                    while (inComingData.Count > 0 && inComingData.TryDequeue(out dataToRead))
                    {
                        InitReadManualReset();
                        CallOnRemoveFromIncomingQueue(dataToRead);
                        // Same wait as the write worker, using ReadTimeOut.
                        readWait.WaitOne(ReadTimeOut * 1000);
                        object? data = dataToRead;
                        CallOnRead(data);
                        if (!delInPDU)
                        {
                            CallOnDataReceived(data);
                        }
                    }
                    lock (inComingData)
                    {
                        receivingData = false;
                        if (!inComingData.IsEmpty)
                        {
                            receivingData = true;
                            ReadAsync();
                        }
                    }
                }
                catch (Exception e)
                {
                    OzLogger.Log(this.M.LogSource, LogLevel.Warn, e.Message);
                    lock (inComingData)
                    {
                        receivingData = false;
                    }
                }
            });
        }

        /// <summary>
        /// Null is ignored. The item is enqueued before the flag check, so a running worker that
        /// has not yet cleared its flag finds the item in its final IsEmpty check. A new worker
        /// starts only when none is running.
        /// </summary>
        public void SendDataAsync(object? data = null)
        {
            if (data != null)
            {
                AddToOutgoingQueue(data);
                lock (outGoingData)
                {
                    if (sendingData == false)
                    {
                        sendingData = true;
                        WriteAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors SendDataAsync for the incoming queue and read worker.
        /// </summary>
        public void ReceiveDataAsync(object? data = null)
        {
            if (data != null)
            {
                AddToIncomingQueue(data);
                lock (inComingData)
                {
                    if (receivingData == false)
                    {
                        receivingData = true;
                        ReadAsync();
                    }
                }
            }
        }

        private void AddToOutgoingQueue(object data)
        {
            outGoingData.Enqueue(data);
            CallOnAddToOutgoingQueue(data);
        }

        private void AddToIncomingQueue(object data)
        {
            inComingData.Enqueue(data);
            CallOnAddToIncomingQueue(data);
        }

        protected override OzConnectionState PerformConnect()
        {
            return OzConnectionState.Connected;
        }

        protected override void PerformDisconnect()
        {
            // do nothing
        }

        /// <summary>
        /// Reports DoneAsync at once with an empty message; the actual send to the layer below
        /// happens later, from the write worker.
        /// </summary>
        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            transferReferenceIDorErrorMessage = "";
            SendDataAsync(data);
            return OzProcResult.DoneAsync;
        }

        /// <summary>
        /// Queues the data for the read worker and returns SendToLayerAbove immediately.
        /// </summary>
        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            ReceiveDataAsync(data);
            return PDUReceivedResultType.SendToLayerAbove;
        }

        public override string ToString()
        {
            return "Communication interceptor";
        }

        #endregion
    }
}
