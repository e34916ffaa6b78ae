/*
 * Holds one SMPP PDU as a header segment plus a body segment, either built from existing parts or
 * decoded from raw bytes. Building from parts puts the header and then the body into the inherited
 * Fields list, so the segment's encoding emits header bytes followed by body bytes. Decoding from
 * bytes reads only the header and keeps the rest as a raw copy. The static DecodeBody turns such
 * body bytes into a typed body, choosing the class by command id. A lazily created tag dictionary
 * carries extra per-PDU values and is emptied on dispose.
 */
using System;
using System.Collections.Concurrent;

namespace Ozeki.Smpp
{
    public class OzPDU_Smpp : OzSmpp_PDUSegment
    {
        /// <summary>
        /// Attribute to store the original byte array of the body part of the PDU
        /// </summary>
        private byte[] BodyBytes;

        /// <summary>
        /// The body of the PDU
        /// </summary>
        public OzSmpp_PDUSegment Body;

        /// <summary>
        /// The header of the PDU
        /// </summary>
        public OzSmpp_PDUHeader Header;

        /// <summary>
        /// The position of the PDU in the original 
        /// PDU bytes. Used when the PDU has been decoded
        /// from bytes.
        /// </summary>
        private int PduPosition;

        /// <summary>
        /// Has the header been decoded successfully?
        /// </summary>
        private bool decodeHeaderSuccessful;

        /// <summary>
        /// The dictionary is created on first read, so PDUs that never use tags allocate nothing;
        /// SafeDispose clears it and drops the reference, after which the next read creates a fresh
        /// empty one.
        /// </summary>
        [OzA_NiceTypeName("Tags")]
        public virtual ConcurrentDictionary<string, object> Tags => _tags ?? (_tags = new ConcurrentDictionary<string, object>());

        private ConcurrentDictionary<string, object> _tags;

        /// <summary>
        /// Constructor with no parameters.
        /// </summary>
        public OzPDU_Smpp() { }


        /// <summary>
        /// Constructor with header parameters. The body tag will be empty.
        /// </summary>
        /// <param name="header">The pdu header</param>
        public OzPDU_Smpp(OzSmpp_PDUHeader header)
        {
            Header = header;
            // Body starts as an empty segment with no fields, so it encodes to zero bytes until
            // fields are added to it.
            Body = new OzSmpp_PDUSegment();
            // Order matters: the inherited encoding walks Fields in list order, giving header
            // bytes then body bytes. CommandLength is used as it stands in the header and is not
            // recomputed here.
            Fields.Add(Header);
            Fields.Add(Body);
        }


        /// <summary>
        /// Constructor with header and body parameters. 
        /// </summary>
        /// <param name="header">The pdu header</param>
        /// <param name="body">The pdu body</param>
        public OzPDU_Smpp(OzSmpp_PDUHeader header, OzSmpp_PDUSegment body)
        {
            // Both parts are stored by reference, so later changes to the passed header or body
            // show up in this PDU's encoding.
            Header = header;
            Body = body;
            Fields.Add(Header);
            Fields.Add(Body);
        }


        /// <summary>
        /// Decodes a PDU from byte array
        /// </summary>
        /// <param name="pdu">The PDU bytes</param>
        public OzPDU_Smpp(byte[] pdu)
        {
            // The array is kept by reference; the header decode below reads it starting at
            // PduPosition, which begins at 0.
            OriginalBytes = pdu;
            Body = new OzSmpp_PDUSegment();
            Header = new OzSmpp_PDUHeader();

            // PduPosition ends just past the last header field that decoded, and on failure
            // errorMessage holds the failing field's reason.
            decodeHeaderSuccessful = Header.Decode(OriginalBytes, ref PduPosition, ref errorMessage);
            if (!decodeHeaderSuccessful)
            {
                // A failed header decode is only logged, with the whole PDU in hex; construction
                // carries on and the body copy below is still made.
                OzLogger.Log(OzFeatureSMS.Instance.LogSource, LogLevel.Error, "Could not decode PDU header of PDU '" + CyneTraStrings.ToHexString(OriginalBytes) + "'. " + errorMessage);
            }

            // Everything from PduPosition to the end becomes BodyBytes; for example, if the header
            // decode leaves PduPosition at 16 in a 30-byte PDU, BodyBytes gets 14 bytes.
            BodyBytes = new byte[OriginalBytes.Length - PduPosition];
            Buffer.BlockCopy(OriginalBytes, PduPosition, BodyBytes, 0, BodyBytes.Length);

        }

        /// <summary>
        /// Only the tag dictionary is released here.
        /// </summary>
        protected override void SafeDispose()
        {
            if (_tags != null)
            {
                _tags.Clear();
                _tags = null;
            }
        }

        #region Static methods

        /// <summary>
        /// Maps a command id to the body class that decodes it, passing the raw body bytes to that
        /// class's constructor. Commands without a case return null, so callers must check the
        /// result before use.
        /// </summary>
        public static OzSmpp_PDUSegment DecodeBody(OzSmpp_CommandId.Name command, byte[] pdubodybytes)
        {
            OzSmpp_PDUSegment pduBody = null;

            switch (command)
            {
                case OzSmpp_CommandId.Name.bind_transmitter:
                    pduBody = new PDUBody_BIND_TRANSMITTER(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.bind_transmitter_resp:
                    pduBody = new PDUBody_BIND_TRANSCEIVER_RESP(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.bind_receiver:
                    pduBody = new PDUBody_BIND_RECEIVER(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.bind_receiver_resp:
                    pduBody = new PDUBody_BIND_RECEIVER_RESP(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.bind_transceiver:
                    pduBody = new PDUBody_BIND_TRANSCEIVER(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.bind_transceiver_resp:
                    pduBody = new PDUBody_BIND_TRANSCEIVER_RESP(pdubodybytes);
                    break;
                
                case OzSmpp_CommandId.Name.alert_notification:
                    pduBody = new PDUBody_ALERT_NOTIFICATION(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.data_sm:
                    pduBody = new PDUBody_DATA_SM(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.data_sm_resp:
                    pduBody = new PDUBody_DATA_SM_RESP(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.enquire_link:
                    pduBody = new PDUBody_ENQUIRE_LINK(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.enquire_link_resp:
                    pduBody = new PDUBody_ENQUIRE_LINK_RESP(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.outbind:
                    pduBody = new PDUBody_OUTBIND(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.submit_sm:
                    pduBody = new PDUBody_SUBMIT_SM(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.submit_sm_resp:
                    pduBody = new PDUBody_SUBMIT_SM_RESP(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.unbind:
                    pduBody = new PDUBody_UNBIND(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.unbind_resp:
                    pduBody = new PDUBody_UNBIND_RESP(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.deliver_sm:
                    pduBody = new PDUBody_DELIVER_SM(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.deliver_sm_resp:
                    pduBody = new PDUBody_DELIVER_SM_RESP(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.broadcast_sm:
                    pduBody = new PDUBody_BROADCAST_SM(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.broadcast_sm_resp:
                    pduBody = new PDUBody_BROADCAST_SM_RESP(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.cancel_sm:
                    pduBody = new PDUBody_CANCEL_SM(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.cancel_sm_resp:
                    pduBody = new PDUBody_CANCEL_SM_RESP(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.generic_nack:
                    pduBody = new PDUBody_GENERIC_NACK(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.query_sm:
                    pduBody = new PDUBody_QUERY_SM(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.query_sm_resp:
                    pduBody = new PDUBody_QUERY_SM_RESP(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.submit_multi:
                    pduBody = new PDUBody_SUBMIT_MULTI(pdubodybytes);
                    break;
                case OzSmpp_CommandId.Name.submit_multi_resp:
                    pduBody = new PDUBody_SUBMIT_MULTI_RESP(pdubodybytes);
                    break;
            }

            return pduBody;
        }

        #endregion
    }
}
