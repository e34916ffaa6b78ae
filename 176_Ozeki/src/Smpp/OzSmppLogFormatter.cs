using System;
using System.Text;

namespace Ozeki.Smpp
{
    /// <summary>
    /// Writes an SMPP PDU in the communication log: its bytes in hex, then the header fields and
    /// the body fields. Data that is no whole SMPP PDU is written in hex (or as text).
    /// </summary>
    public class OzSmppLogFormatter : OzLogFormatter
    {
        public override string Format(object pdu)
        {
            OzPDU raw = pdu as OzPDU;
            if (raw == null)
                return pdu.ToString();
            byte[] bytes = raw.Bytes;
            if (bytes == null || bytes.Length < OzSmpp_PDUHeader.HEADERLENGTH)
                return CyneTraStrings.ToHexString(bytes);
            try
            {
                var header = new OzSmpp_PDUHeader();
                header.DecodeFast(bytes);
                byte[] bodyBytes = new byte[bytes.Length - OzSmpp_PDUHeader.HEADERLENGTH];
                Buffer.BlockCopy(bytes, OzSmpp_PDUHeader.HEADERLENGTH, bodyBytes, 0, bodyBytes.Length);
                OzSmpp_PDUSegment body = OzPDU_Smpp.DecodeBody(header.CommandId.EValue, bodyBytes);

                var sb = new StringBuilder();
                sb.AppendLine(CyneTraStrings.ToHexString(bytes));
                sb.AppendLine(CyneTraStrings.Trim(header.CommandLength.ToString()));
                sb.AppendLine(CyneTraStrings.Trim(header.CommandId.ToString()));
                sb.AppendLine(CyneTraStrings.Trim(header.CommandStatus.ToString()));
                sb.AppendLine(CyneTraStrings.Trim(header.SequenceNumber.ToString()));
                if (body != null)
                {
                    foreach (OzSmpp_PDUField field in body.Fields)
                        sb.AppendLine(CyneTraStrings.Trim(field.ToString()));
                }
                return sb.ToString();
            }
            catch (Exception)
            {
                return CyneTraStrings.ToHexString(bytes);
            }
        }
    }
}
