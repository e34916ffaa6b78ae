/*
 * Splits an incoming text stream into messages at each end marker from an OzConf_P_Etx. Fragments
 * are buffered until a marker arrives, and an optional leading start marker is stripped. Outgoing
 * text gets both markers added, and the submit-result callbacks strip them again before reporting
 * upward. Received data flows from ProcessDataReceivedFromLayerBelow to passToUpperLayer to
 * extractDataString, which loops back through the receive path until no complete message remains
 * buffered. ConfEtx casts Config on every use, so the config must be an OzConf_P_Etx.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// This class separates the data based on the etx boundary.
    /// 
    /// In case of a fragmented data, it will reconstruct the data, and forward the complete data to the upper layer.
    /// </summary>
    [OzA_NiceTypeName("PDU extractor")]
    [DataContract(Name = "OzP_Etx", Namespace = "Ozeki")]
    public class OzP_Etx : OzP
    {

        /// <summary>
        /// Holds received text not yet split into messages, including any trailing fragment after
        /// the last end marker, between calls.
        /// </summary>
        StringBuilder inputBuffer;
        List<byte[]> inputBytes;

        public override string ProtocolName
        {
            get
            {
                return "Etx";
            }
        }

        public OzP_Etx()
            : base("P:Etx")
        {
            init();
        }

        public OzP_Etx(OzConf_P acc)
            : base(acc, "P:Etx (" + acc.Name + ")")
        {
            init();
        }

        void init()
        {
            LogFormatter = new OzLogFormatter_PlainText();
            inputBuffer = new StringBuilder();
            inputBytes = new List<byte[]>();
        }

        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            // The cast requires the layer below to deliver an OzPDUString.
            string str = ((OzPDUString)data).ToString();
            
            if (str.Length > 0)
            {
                inputBuffer.Append(str);
            }
            
            // The whole buffer is searched, so a marker split across two chunks is found once both
            // chunks have arrived.
            if (!inputBuffer.ToString().Contains(ConfEtx.etx))
            { // Keep buffering input until we encounter an etx segment
                return PDUReceivedResultType.DoNothing;
            }

            passToUpperLayer();
            return PDUReceivedResultType.DoNothing;
        }

        /// <summary>
        /// Delivers the first complete message. If text remains, it feeds an empty PDU back into
        /// the receive path, so each further complete message is delivered in turn and a trailing
        /// fragment stays buffered.
        /// </summary>
        private void passToUpperLayer()
        {
            OzPDUString pdu = extractDataString();
            CallOnDataReceived(pdu);
            if (inputBuffer.Length > 0)
            {
                object pduobj = new OzPDUString("");
                ProcessDataReceivedFromLayerBelow(ref pduobj);
            }
        }

        /// <summary>
        /// Cuts the buffer at the first end marker and drops the marker itself. With end marker CR
        /// LF, a buffer holding A, CR LF, B yields message "A" and leaves "B" buffered. A leading
        /// start marker is removed when one is configured.
        /// </summary>
        private OzPDUString extractDataString()
        {
            string b = inputBuffer.ToString();
            int index = b.IndexOf(ConfEtx.etx);
            string pdustr = b.Substring(0, index);
            string rest = b.Substring(index + ConfEtx.etx.Length);

            if (!string.IsNullOrEmpty(ConfEtx.stx) && pdustr.StartsWith(ConfEtx.stx))
            {
                pdustr = pdustr.Substring(ConfEtx.stx.Length);
            }

            inputBuffer.Clear();
            inputBuffer.Append(rest);

            return new OzPDUString(pdustr);
        }

        /// <summary>
        /// Frames outgoing text as start marker, payload, end marker, and leaves out the start
        /// marker when it is null or empty.
        /// </summary>
        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            string d = data.ToString();

            OzPDUString pdu;
            if (!string.IsNullOrEmpty(ConfEtx.stx))
            {
                pdu = new OzPDUString(ConfEtx.stx + d + ConfEtx.etx);
            }
            else
            {
                pdu = new OzPDUString(d + ConfEtx.etx);
            }
            return SendDataToLayerBelow(pdu, out transferReferenceIDorErrorMessage);
        }

        public OzConf_P_Etx ConfEtx
        {
            get
            {
                return (OzConf_P_Etx)Config;
            }
        }

        /// <summary>
        /// Builds a config whose end marker is that single character, with no start marker.
        /// </summary>
        public static OzConf_P_Etx CreateConfig(char etx)
        {
            return new OzConf_P_Etx(etx.ToString());
        }

        public static OzConf_P_Etx CreateConfig(string etx)
        {
            return new OzConf_P_Etx(etx);
        }

        public override string ToString()
        {
            return "EtxPDUExtractor";
        }

        /// <summary>
        /// Takes over the log source of the layer below, so both layers log under the same source.
        /// </summary>
        protected override OzConnectionState PerformConnect()
        {
            if (LayerBelow != null)
            {
                M.LogSource = LayerBelow.M.LogSource;
            }
            return base.PerformConnect();
        }

        /// <summary>
        /// Strips the framing before reporting the failure, so the reported PDU matches the text
        /// the caller submitted.
        /// </summary>
        public override void CallOnSubmitFailed(object pdu, string errorMessage)
        {
            removeStxAndEtxFromSubmittedPDU(pdu);
            base.CallOnSubmitFailed(pdu, errorMessage);
        }

        public override void CallOnSubmitSuccessful(object pdu, string transferReferneceID)
        {
            removeStxAndEtxFromSubmittedPDU(pdu);
            base.CallOnSubmitSuccessful(pdu, transferReferneceID);
        }

        /// <summary>
        /// Edits the submitted PDU's Str in place, removing a trailing end marker and then a
        /// leading start marker. For example, "A" sent as "A" plus CR LF is reported back as "A".
        /// </summary>
        private void removeStxAndEtxFromSubmittedPDU(object pdu)
        {
            OzPDUString p = (OzPDUString)pdu;
            if(p.Str.EndsWith(ConfEtx.etx))
            {
                p.Str = p.Str.Substring(0, p.Str.Length - ConfEtx.etx.Length);
            }
            if(!string.IsNullOrEmpty(ConfEtx.stx) && p.Str.StartsWith(ConfEtx.stx))
            {
                p.Str = p.Str.Substring(ConfEtx.stx.Length);
            }
        }
    }
}
