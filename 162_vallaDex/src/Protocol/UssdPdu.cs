/*
 * Base for every message and the single entry point for turning bytes into a typed message and
 * back. Decode reads the 20-byte header, picks the subclass from CommandId and lets it read its
 * body from the same running index. Encode asks the message for its body, sets the header length
 * to match and joins header and body. Subclasses handle only body fields, not the header.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using vallaDex.Protocol.Components;

namespace vallaDex.Protocol
{
    public abstract class UssdPdu
    {
        public UssdHeader Header { get; set; }

        public static UssdPdu Decode(byte[] buffer)
        {
            // Decoding always starts at offset 0, so the buffer must begin with a header; index
            // then sits at 20 for the body.
            var index = 0;
            var header = UssdHeader.Decode(buffer, ref index);

            UssdPdu ussdPdu;

            switch (header.CommandId)
            {
                case CommandId.UssdBind:
                    ussdPdu = new UssdBind(header);
                    ussdPdu.DecodePdu(buffer, ref index);
                    break;

                case CommandId.UssdBindResp:
                    ussdPdu = new UssdBindResp(header);
                    ussdPdu.DecodePdu(buffer, ref index);
                    break;

                case CommandId.UssdUnBind:
                    ussdPdu = new UssdUnBind(header);
                    ussdPdu.DecodePdu(buffer, ref index);
                    break;

                case CommandId.UssdUnBindResp:
                    ussdPdu = new UssdUnBindResp(header);
                    ussdPdu.DecodePdu(buffer, ref index);
                    break;

                case CommandId.UssdShake:
                    ussdPdu = new UssdShake(header);
                    ussdPdu.DecodePdu(buffer, ref index);
                    break;

                case CommandId.UssdShakeResp:
                    ussdPdu = new UssdShakeResp(header);
                    ussdPdu.DecodePdu(buffer, ref index);
                    break;

                case CommandId.UssdBegin:
                    ussdPdu = new UssdBegin(header);
                    ussdPdu.DecodePdu(buffer, ref index);
                    break;

                case CommandId.UssdContinue:
                    ussdPdu = new UssdContinue(header);
                    ussdPdu.DecodePdu(buffer, ref index);
                    break;

                case CommandId.UssdEnd:
                    ussdPdu = new UssdEnd(header);
                    ussdPdu.DecodePdu(buffer, ref index);
                    break;

                case CommandId.UssdAbort:
                    ussdPdu = new UssdAbort(header);
                    ussdPdu.DecodePdu(buffer, ref index);
                    break;

                case CommandId.UssdSwitch:
                    ussdPdu = new UssdSwitch(header);
                    ussdPdu.DecodePdu(buffer, ref index);
                    break;

                case CommandId.UssdChargeInd:
                    ussdPdu = new UssdChargeInd(header);
                    ussdPdu.DecodePdu(buffer, ref index);
                    break;

                case CommandId.UssdChargeIndResp:
                    ussdPdu = new UssdChargeIndResp(header);
                    ussdPdu.DecodePdu(buffer, ref index);
                    break;

                // Any CommandId without a case, including numbers outside the enum, stops decoding
                // here.
                default:
                    throw new InvalidDataException("USSD PDU type not recognized.");
            }

            return ussdPdu;
        }

        public static byte[] Encode(UssdPdu pdu)
        {
            using (var memoryStream = new MemoryStream())
            {
                // The body is built first because its size is needed for the header's length
                // field.
                var pduBytes = pdu.GetBytes();
                var headerBytes = pdu.Header.GetBytes();

                // Example: a shake message has an empty body, so length is 20; a 10-byte bind body
                // gives 30.
                var length = (uint)(20 + pduBytes.Length);

                var buffer = new byte[length];
                // This writes into the caller's header object, so after Encode its CommandLength
                // holds the full message size.
                pdu.Header.CommandLength = length;
                headerBytes = pdu.Header.GetBytes();

                memoryStream.Write(headerBytes, 0, headerBytes.Length);
                memoryStream.Write(pduBytes, 0, pduBytes.Length);

                // The stream holds exactly length bytes, so the copy fills the whole array.
                Array.Copy(memoryStream.ToArray(), buffer, memoryStream.Length);

                return buffer;
            }
        }

        public abstract void DecodePdu(byte[] buffer, ref int index);

        public abstract byte[] GetBytes();

        /// <summary>
        /// Declared here instead of overriding object.ToString, so each subclass's text is reached
        /// through a UssdPdu-typed reference.
        /// </summary>
        public abstract string ToString();
    }
}
