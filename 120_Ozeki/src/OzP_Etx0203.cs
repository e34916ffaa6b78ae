/*
 * Frames messages as byte 2, payload, byte 3, and on receive extracts the payload of each complete
 * frame from a byte buffer kept across chunks. Each incoming chunk is appended under a lock, and
 * processInputBuffer runs repeatedly until it reports no further progress, delivering payloads
 * upward in arrival order. Sending adds the two framing bytes, and the submit-result callbacks
 * report a copy without them. PerformConnect empties the buffer, so a partial frame from an
 * earlier connection is never joined to new data.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// This class separates the data based on the <stx> and <etx> boundaries.
    /// In case of a fragmented data, it will reconstruct the data, and forward the complete data to the upper layer.
    /// </summary>
    [OzA_NiceTypeName("PDU extractor")]
    [DataContract(Name = "OzP_Etx0203", Namespace = "Ozeki")]
    public class OzP_Etx0203 : OzP
    {
        /// <summary>
        /// Serializes appends and frame extraction on inputBuffer when chunks arrive concurrently.
        /// </summary>
        private Object lockobject;
        /// <summary>
        /// Holds received bytes not yet consumed. Once the processing loop ends, it is either empty
        /// or starts with a 2 that still awaits its 3.
        /// </summary>
        private byte[] inputBuffer;

        public override string ProtocolName
        {
            get
            {
                return "Etx";
            }
        }

        public OzP_Etx0203() : base("P:Etx")
        {
            init();
        }

        public OzP_Etx0203(OzConf_P acc)
            : base(acc, "P:Etx (" + acc.Name + ")")
        {
            init();
        }

        private void init()
        {
            this.lockobject = new object();
            this.LogFormatter = new OzLogFormatter_Etx0203();
            this.inputBuffer = new byte[0];
        }

        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            lock (this.lockobject)
            {
                byte[] datab = ((OzPDU)data).Bytes;
                // Builds a new array holding the old buffer followed by the new chunk, so [2,65]
                // plus [66,3] gives [2,65,66,3].
                byte[] newInputBuffer = new byte[this.inputBuffer.Length + datab.Length];
                Buffer.BlockCopy(this.inputBuffer, 0, newInputBuffer, 0, this.inputBuffer.Length);
                Buffer.BlockCopy(datab, 0, newInputBuffer, this.inputBuffer.Length, datab.Length);
                this.inputBuffer = newInputBuffer;
                while (this.processInputBuffer()) ;
            }
            return PDUReceivedResultType.DoNothing;
        }

        /// <summary>
        /// Does one step of extraction. It returns true when the buffer changed and another pass
        /// may find more, and false when it must wait for data or nothing is left.
        /// </summary>
        private bool processInputBuffer()
        {
            int indexOfStx = Array.IndexOf<byte>(this.inputBuffer, 2);
            // Without any byte 2 nothing can start a frame, so the whole buffer is dropped,
            // including any 3-terminated bytes.
            if (indexOfStx == -1)
            {//No stx
                this.inputBuffer = new byte[0];
                return false;
            }
            // Bytes before the first 2 are discarded so the frame start sits at index 0.
            if (indexOfStx > 0)
            {//data begins with some other bytes
                byte[] nextInputBuffer = new byte[this.inputBuffer.Length - indexOfStx];
                Buffer.BlockCopy(this.inputBuffer, indexOfStx, nextInputBuffer, 0, nextInputBuffer.Length);
                this.inputBuffer = nextInputBuffer;
            }
            // The search starts at index 0 and the start byte is there, so a found 3 is at index 1
            // or later. Any 2 between the start and the 3 becomes part of the payload.
            int indexOfEtx = Array.IndexOf<byte>(this.inputBuffer, 3);
            if (indexOfEtx == -1)
            {//No more data
                return false;
            }
            //Separate one message, where stx index is 0.
            if (indexOfEtx == 1)
            {//Empty message, just discard it
                // A 2 followed directly by a 3 carries nothing, so both bytes are removed and
                // returning true lets the loop continue.
                byte[] newInputBuffer = new byte[this.inputBuffer.Length - 2];
                Buffer.BlockCopy(this.inputBuffer, 2, newInputBuffer, 0, newInputBuffer.Length);
                this.inputBuffer = newInputBuffer;
                return true;
            }
            //We have content, send it to upper layer
            byte[] data = new byte[indexOfEtx - 1];
            // The payload is everything between the 2 at index 0 and the 3. For example,
            // [9,2,65,66,3,2,67] was trimmed to [2,65,66,3,2,67], which gives payload [65,66] and
            // leaves [2,67] waiting for its 3.
            Buffer.BlockCopy(this.inputBuffer, 1, data, 0, data.Length);
            // The remainder's length subtracts the payload and both framing bytes.
            byte[] newb = new byte[this.inputBuffer.Length - (data.Length + 2)];
            Buffer.BlockCopy(this.inputBuffer, indexOfEtx + 1, newb, 0, newb.Length);
            this.inputBuffer = newb;
            // Delivery happens while the lock is still held and after the buffer has already been
            // shortened.
            this.CallOnDataReceived(new OzPDUString(data));
            return true;
        }


        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            OzPDU ozpdu = (OzPDU)data;
            byte[] inb = ozpdu.Bytes;
            // Payload [65] is sent as [2,65,3].
            byte[] b = new byte[inb.Length + 2];
            b[0] = 2;
            Buffer.BlockCopy(inb, 0, b, 1, inb.Length);
            b[inb.Length + 1] = 3;
            ozpdu = new OzPDUString(b);
            return this.SendDataToLayerBelow(ozpdu, out transferReferenceIDorErrorMessage);
        }

        protected override OzConnectionState PerformConnect()
        {
            this.inputBuffer = new byte[0];
            if (this.LayerBelow != null)
            {
                // Shares the log source of the layer below.
                this.M.LogSource = this.LayerBelow.M.LogSource;
            }
            return base.PerformConnect();
        }

        public override string ToString()
        {
            return "EtxPDUExtractor";
        }

        public override void CallOnSubmitFailed(object pdu, string errorMessage)
        {
            OzPDUString cleanpdu = this.removeStxAndEtxFromSubmittedPDU(pdu);
            base.CallOnSubmitFailed(cleanpdu, errorMessage);
        }

        public override void CallOnSubmitSuccessful(object pdu, string transferReferneceID)
        {
            OzPDUString cleanpdu = this.removeStxAndEtxFromSubmittedPDU(pdu);
            base.CallOnSubmitSuccessful(cleanpdu, transferReferneceID);
        }

        /// <summary>
        /// Expects the framed PDU built by PerformSendData and returns a new PDU without its first
        /// and last byte, so [2,65,3] is reported as [65].
        /// </summary>
        private OzPDUString removeStxAndEtxFromSubmittedPDU(object pdu)
        {
            OzPDUString p = (OzPDUString)pdu;
            byte[] original = p.Bytes;
            byte[] cleaned = new byte[original.Length - 2];
            Buffer.BlockCopy(original, 1, cleaned, 0, cleaned.Length);
            return new OzPDUString(cleaned);
        }
    }
}
