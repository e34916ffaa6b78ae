/*
 * Drives a USB stream to an EV3 brick with asynchronous writes and reads. PerformConnect opens the
 * stream at the configured path, starts the first read and opens the send gate, reporting
 * Connecting. Each send copies its PDU into a buffer of the device's output size and completes in
 * SendCallback, which reports success and reopens the gate. Each completed read is framed by its
 * length header and passed on as a PDU before the next read is queued; errors or short reads
 * disconnect.
 */
using System.Threading;
using System;
using System.IO;

namespace Ozeki
{
    public class OzP_LegoUSB : OzP
    {
        private object _connectsync = null;
        private object _sendsync = null;
        /// <summary>
        /// Send gate: it starts unset and is set once connected, after each completed write and on
        /// disconnect, so a waiting sender wakes up.
        /// </summary>
        private ManualResetEvent sendAllowed=null;
        private OzUSB_Device usbDev=null;

        private OzConf_P_LegoUSB configLegoUSB { get { return (OzConf_P_LegoUSB)this.Config; } }

        public OzP_LegoUSB()
            : base("P:LegoUSB")
        {
            init();
        }

        public OzP_LegoUSB(OzConf_P conf)
            : base(conf, "P:LegoUSB (" + conf.Name + ")")
        {
            init();
        }

        private void init()
        {
            this._connectsync = new object();
            this._sendsync = new object();
            this.sendAllowed = new ManualResetEvent(false);
            this.UseThread = true;
        }
        
        /// <summary>
        /// Created signalled by PerformConnect, so PerformDisconnect needs a prior connect; it is
        /// null until then.
        /// </summary>
        ManualResetEvent stopEvent = null;

        protected override void PerformDisconnect()
        {
            stopEvent.WaitOne();

            if (usbDev!=null && usbDev.Stream != null)
                usbDev.Stream.Close();
            
            stopEvent.Set();
            // Setting the gate releases any sender blocked in Send, which then finds the closed
            // stream and fails its PDU.
            sendAllowed.Set();
        }

        protected override OzConnectionState PerformConnect()
        {
            stopEvent = new ManualResetEvent(true);
            return ConnectAsync();
        }

        public OzConnectionState ConnectAsync()
        {
            try
            {
                string errorMessage;
                if (!openUsbStream(out errorMessage))
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "Connection to Lego brick USB stream failed. " + errorMessage);
                    return OzConnectionState.Disconnected;
                }
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Connection to Lego brick failed. " + e.Message);
                return OzConnectionState.Disconnected;
            }

            // Connecting is returned once the read loop is queued and the send gate is open; later
            // stream errors disconnect through the callbacks.
            StartReceive();
            sendAllowed.Set();

            return OzConnectionState.Connecting;
        }

        /// <summary>
        /// Builds a fresh device record with the EV3 ids and the configured path on each connect,
        /// replacing any previous usbDev.
        /// </summary>
        private bool openUsbStream(out string errorMessage)
        {
            usbDev = new OzUSB_Device();
            usbDev.Vid=OzBrickUSBDiscovery.Lego_EV3_VID;
            usbDev.Pid=OzBrickUSBDiscovery.Lego_EV3_PID;
            usbDev.UsbPath = configLegoUSB.UsbPath;

            return OzUSB_DeviceManager.OpenStream(usbDev, out errorMessage);            
        }

        /// <summary>
        /// Returns Pending because the write only starts here; success or failure is reported later
        /// through the submit callbacks.
        /// </summary>
        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            OzPDU pdu = (OzPDU)data;
            Send(pdu);
            transferReferenceIDorErrorMessage = "";
            return OzProcResult.Pending;
        }

        private void Send(OzPDU data)
        {
            try
            {
                if (usbDev.Stream == null)
                {
                    if (LogDataTransmissionErrors)
                        OzLogger.Log(M.LogSource, LogLevel.Error, "Error during data sending. The usb stream was disconnected.");
                    Disconnect();
                    return;
                }                    

                // Each write sends exactly the device's output buffer size. Byte 0 stays zero and
                // the PDU starts at index 1, so a PDU longer than that size minus one makes CopyTo
                // throw, and the catch fails the PDU and disconnects. With a 65-byte output size,
                // up to 64 PDU bytes fit.
                short dataLength = usbDev.outputBufferSize;

                lock (_sendsync)
                {
                    // Waits on the gate only when the stream is not writable, then resets it; the
                    // second check fails the PDU if the stream is still unusable after waking.
                    if (usbDev.Stream == null || !usbDev.Stream.CanWrite)
                    {
                        sendAllowed.WaitOne();
                        sendAllowed.Reset();
                    }
                        
                    if (usbDev.Stream == null || !usbDev.Stream.CanWrite)
                    {
                        CallOnSubmitFailed(data, "Connection lost while waiting for send access.");
                        Disconnect();
                        return;
                    }

                    byte[] buffer = new byte[dataLength];
                    data.Bytes.CopyTo(buffer, 1);
                    
                    OzP_LegoUSB_StateObject state = new OzP_LegoUSB_StateObject();
                    state.Data = data;
                    state.Stream = usbDev.Stream;
                    state.Buffer = buffer;

                    usbDev.Stream.BeginWrite(buffer, 0, dataLength, new AsyncCallback(SendCallback), state);
                }
            }
            catch (Exception e)
            {
                if (LogDataTransmissionErrors)
                    OzLogger.Log(M.LogSource, LogLevel.Error, "Error during data sending, at Send function. " + e.Message);
                CallOnSubmitFailed(data, e.Message);
                _connectionLost_GracefullDisconnect_NotPossible = true;
                Disconnect();
            }
        }

        /// <summary>
        /// On a finished write the stream is flushed and the gate set before success is reported;
        /// an exception marks the link as lost without graceful disconnect.
        /// </summary>
        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                OzP_LegoUSB_StateObject state = (OzP_LegoUSB_StateObject)ar.AsyncState;

                if (!state.Stream.CanWrite)
                {
                    if (LogDataTransmissionErrors)
                        OzLogger.Log(M.LogSource, LogLevel.Warning, "Error during data sending, the link was closed.");
                    _connectionLost_GracefullDisconnect_NotPossible = true;
                    Disconnect();
                    return;
                }

                state.Stream.EndWrite(ar);
                state.Stream.Flush();
                sendAllowed.Set();

                CallOnSubmitSuccessful(state.Data, "");
            }
            catch (Exception e)
            {
                if (LogDataTransmissionErrors)
                    OzLogger.Log(M.LogSource, LogLevel.Warning, "Error during data sending, at SendCallBack function. " + e.Message);
                _connectionLost_GracefullDisconnect_NotPossible = true;
                Disconnect();
            }
        }

        protected override string GetRemoteEP()
        {
            return "Lego USB";
        }

        private void StartReceive()
        {
            try
            {
                OzP_LegoUSB_StateObject state = new OzP_LegoUSB_StateObject();
                state.Stream = usbDev.Stream;

                // Reads into the state object's 64000-byte buffer, up to the device's input buffer
                // size.
                usbDev.Stream.BeginRead(state.Buffer, 0, usbDev.inputBufferSize, new AsyncCallback(ReceiveDataCallback), state);
            }
            catch
            {
                _connectionLost_GracefullDisconnect_NotPossible = true;
                Disconnect();
            }
        }

        private void ReceiveDataCallback(IAsyncResult ar)
        {
            try
            {
                OzP_LegoUSB_StateObject state = (OzP_LegoUSB_StateObject)ar.AsyncState;

                // A stream that is no longer readable ends the read loop without a disconnect.
                if (!state.Stream.CanRead)
                    return;

                int bytesRead = state.Stream.EndRead(ar);

                // Byte 0 is skipped; bytes 1 and 2 hold a little-endian length, and 2 is added to
                // cover the length field itself. For bytes 05 00 the length is 7, which needs at
                // least 8 bytes read, and bytes 1 to 7 become the PDU. The short cast turns a
                // 0x8000 field into -32766, which is dropped.
                if (bytesRead > 2)
                {
                    int length = (short)(state.Buffer[1] | (state.Buffer[2] << 8)) + 2;

                    if (length >= 0 && length <= bytesRead - 1)
                    {
                        byte[] buffer = new byte[length];
                        Buffer.BlockCopy(state.Buffer, 1, buffer, 0, buffer.Length);
                        OzPDUString pdu = new OzPDUString(buffer, length);

                        base.PerformDataReceivedOnThread(pdu);
                    }
                    else
                    {
                        OzLogger.Log(M.LogSource, LogLevel.Warning, "Invalid packet length " + length + " received on Lego USB connection, " + bytesRead + " bytes read. The packet was dropped.");
                    }
                    // The same state and buffer are reused for the next read once this packet has
                    // been copied out.
                    if (!state.Stream.CanRead) return;
                    usbDev.Stream.BeginRead(state.Buffer, 0, usbDev.inputBufferSize, new AsyncCallback(ReceiveDataCallback), state);
                    return;
                }
            }
            catch (Exception e)
            {
                string errorMessage = "Error on Lego USB connection '" + RemoteEndPoint + "', while receiving data. " + e.Message;
                OzLogger.Log(M.LogSource, LogLevel.Warning, errorMessage);
                _connectionLost_GracefullDisconnect_NotPossible = true;
                Disconnect(errorMessage);
                return;
            }

            // Reached only when a read returns two bytes or fewer, which closes the connection.
            string usbReturn0 = "USB read return 0. Closing lego USB connection.";
            OzLogger.Log(M.LogSource, LogLevel.Warning, usbReturn0);
            Disconnect(usbReturn0);
        }
    }
}
