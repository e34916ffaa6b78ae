/*
 * Frames messages with a trailing byte 3 and, on receive, splits the byte stream at each 3,
 * buffering incomplete data between chunks. Each chunk is appended under a lock, and
 * processInputBuffer runs until it makes no progress, delivering each payload upward. Outgoing
 * PDUs are copied with the terminator appended, and the original object is kept in Tag. The
 * submit-result callbacks report that original instead of the framed copy. PerformConnect clears
 * the buffer before connecting.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// This class separates the data based on the <etx> boundary.
    /// In case of a fragmented data, it will reconstruct the data, and forward the complete data to the upper layer.
    /// </summary>
    [OzA_NiceTypeName("PDU extractor")]
    [DataContract(Name = "OzP_Ext03", Namespace = "Ozeki")]
    public class OzP_Etx03 : OzP
    {
        /// <summary>
        /// Lock for the buffer updates in ProcessDataReceivedFromLayerBelow, created in init.
        /// </summary>
        private object _sync;

        /// <summary>
        /// Holds received bytes after the last consumed 3, waiting for their terminator.
        /// </summary>
        private byte[] _inputBuffer;

        public override string ProtocolName
        {
            get
            {
                return "Etx";
            }
        }

        public override string ToString()
        {
            return "EtxPDUExtractor";
        }

        protected override OzConnectionState PerformConnect()
        {
            this._inputBuffer = new byte[0];
            if (this.LayerBelow != null)
            {
                this.M.LogSource = this.LayerBelow.M.LogSource;
            }
            return base.PerformConnect();
        }

        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            lock (this._sync)
            {
                byte[] datab = ((OzPDU)data).Bytes;
                // Copies the old buffer and then the new chunk into a fresh array, so [65] plus
                // [66,3,67] gives [65,66,3,67].
                byte[] newInputBuffer = new byte[this._inputBuffer.Length + datab.Length];
                Buffer.BlockCopy(this._inputBuffer, 0, newInputBuffer, 0, this._inputBuffer.Length);
                Buffer.BlockCopy(datab, 0, newInputBuffer, this._inputBuffer.Length, datab.Length);
                this._inputBuffer = newInputBuffer;
                while (this.processInputBuffer())
                {
                }
            }
            return PDUReceivedResultType.DoNothing;
        }

        /// <summary>
        /// Returns true after consuming a frame or a stray terminator, and false when no 3 is
        /// buffered.
        /// </summary>
        private bool processInputBuffer()
        {
            int indexOfEtx = Array.IndexOf<byte>(this._inputBuffer, 3);
            if (indexOfEtx == -1)
            {
                return false;
            }
            // A 3 at the start ends an empty message, so only that byte is removed and nothing is
            // delivered.
            if (indexOfEtx == 0)
            {
                byte[] newb = new byte[this._inputBuffer.Length - 1];
                Buffer.BlockCopy(this._inputBuffer, 1, newb, 0, newb.Length);
                this._inputBuffer = newb;
                return true;
            }
            // For [65,66,3,67], the 3 at index 2 yields payload [65,66] and leaves [67] buffered.
            byte[] data = new byte[indexOfEtx];
            Buffer.BlockCopy(this._inputBuffer, 0, data, 0, data.Length);
            // The remainder's length excludes the payload and its terminator.
            byte[] remainingBuffer = new byte[this._inputBuffer.Length - (data.Length + 1)];
            Buffer.BlockCopy(this._inputBuffer, indexOfEtx + 1, remainingBuffer, 0, remainingBuffer.Length);
            this._inputBuffer = remainingBuffer;
            this.CallOnDataReceived(new OzPDUString(data));
            return true;
        }

        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            byte[] inb = ((OzPDU)data).Bytes;
            byte[] b = new byte[inb.Length + 1];
            Buffer.BlockCopy(inb, 0, b, 0, inb.Length);
            b[b.Length - 1] = 3;
            OzPDUString ozpdu = new OzPDUString(b);
            // Keeps the caller's PDU so the submit callbacks can report it unchanged rather than
            // the framed copy.
            ozpdu.Tag = data;
            return this.SendDataToLayerBelow(ozpdu, out transferReferenceIDorErrorMessage);
        }

        public override void CallOnSubmitFailed(object pdu, string errorMessage)
        {
            // Expects the framed PDU built by PerformSendData, whose Tag holds the original.
            base.CallOnSubmitFailed(((OzPDU)pdu).Tag, errorMessage);
        }

        public override void CallOnSubmitSuccessful(object pdu, string transferReferneceID)
        {
            base.CallOnSubmitSuccessful(((OzPDU)pdu).Tag, transferReferneceID);
        }

        public OzP_Etx03()
            : base("P:Etx")
        {
            this.init();
        }

        public OzP_Etx03(OzConf_P acc)
            : base(acc, "P:Etx (" + acc.Name + ")")
        {
            this.init();
        }

        /// <summary>
        /// Called from both constructors. It creates every field the receive path uses.
        /// </summary>
        private void init()
        {
            this._sync = new object();
            this._inputBuffer = new byte[0];
            this.LogFormatter = new OzLogFormatter_Etx03();
        }
    }
}
