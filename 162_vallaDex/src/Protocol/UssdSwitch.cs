/*
 * Body of the switch message: a SwitchMode byte, a zero-terminated MsIsdn, ServiceCode as a
 * four-byte uint and a zero-terminated USSD string, read and written in that order.
 */
using System.IO;
using System.Linq;
using vallaDex.Protocol.Components;
using vallaDex.Protocol.Helpers;

namespace vallaDex.Protocol
{
    public class UssdSwitch : UssdPdu
    {
        public byte SwitchMode { get; set; }
        public string MsIsdn { get; set; }
        public uint ServiceCode { get; set; }
        public string UssdString { get; set; }

        public UssdSwitch(UssdHeader header)
        {
            Header = header;
        }

        public override void DecodePdu(byte[] buffer, ref int index)
        {
            SwitchMode = Decoder.GetByte(buffer, ref index);
            MsIsdn = Decoder.GetOctetString(buffer, ref index);
            // Unlike the begin, continue and end bodies, ServiceCode here is a number, not a
            // string.
            ServiceCode = Decoder.GetUint(buffer, ref index);
            UssdString = Decoder.GetOctetString(buffer, ref index);
        }

        public override byte[] GetBytes()
        {
            using (var memoryStream = new MemoryStream())
            {
                // SwitchMode is a plain byte, written and read without conversion.
                memoryStream.WriteByte(SwitchMode);

                var bytes = Encoder.GetBytes(MsIsdn);
                memoryStream.Write(bytes, 0, bytes.Length);

                bytes = Encoder.GetBytes(ServiceCode);
                memoryStream.Write(bytes, 0, bytes.Length);

                // Example: MsIsdn 12 and UssdString ok give 1+3+4+3 = 11 body bytes, a 31-byte
                // message.
                bytes = Encoder.GetBytes(UssdString);
                memoryStream.Write(bytes, 0, bytes.Length);

                return memoryStream.ToArray();
            }
        }

        public override string ToString()
        {
            return string.Format("{0}, SwitchMode: {1}, MsIsdn: {2}, ServiceCode: {3}, UssdString: {4}",
                Header.ToString(), SwitchMode, MsIsdn, ServiceCode, UssdString);
        }
    }
}
