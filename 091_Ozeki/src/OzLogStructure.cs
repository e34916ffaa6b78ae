using System;

namespace Ozeki
{
    /// <summary>
    /// A class that can log incoming data. See: OzLogFormatter_HexBytesAndPlainText
    /// for example: 53 20 20 54 4f 3a 20 3c 73 69 70 3a 31 38 31 40 31 39 32 2e31 36 38 2e 30 2e31 3a 35 30 36 30 3e 0d 0a 43 6f 6e 74 (S  TO: <sip:181@192.168.0.1:5060>..Cont)
    /// or: OzLogFormatter_PlainText
    /// for example: REGISTER sip:192.168.0.1:5060 SIP/2.0
    /// or OzLogFormatter_HexBytes
    /// for example: 53 20 20 54 4f 3a 20 3c 73 69 70 3a 31 38 31 40 31
    /// Then use the application console to see the logs.
    /// </summary>
    public class OzLogFormatter_HexBytesAndPlainText : OzLogFormatter
    {
        /// <inheritdoc/>
        public override string Format(object pdu)
        {
            // Output is the hex dump, then the readable text in parentheses. Non-PDU objects use
            // ToString, so a null pdu throws here.
            if (pdu is OzPDU)
            {
                string str = CyneTraStrings.CleanNonReadable(CyneTraStrings.ByteArrayToString(((OzPDU)pdu).Bytes));

                str = str.Trim();
                // When nothing is left after trimming, only the hex is written, without empty
                // parentheses.
                if (str.Length > 0)
                {
                    str = " (" + str + ")";
                }

                return CyneTraStrings.ToHexString(((OzPDU)pdu).Bytes) + str;
            }
            else
            {
                return pdu.ToString();
            }
        }
    }

        /// <summary>
    /// A class that can log incoming data. See: OzLogFormatter_HexBytes
    /// for example: 53 20 20 54 4f 3a 20 3c 73 69 70 3a 31 38 31 40 31
    /// Then use the application console to see the logs.
    /// See also: OzLogFormatter_HexBytesAndPlainText, OzLogFormatter_PlainText
    /// </summary>
    public class OzLogFormatter_HexBytes : OzLogFormatter
    {
        /// <summary>
        /// Returns with the pdu in a hex string.
        /// </summary>
        /// <param name="pdu">The data object to convert - OzPDU</param>
        /// <returns>the hex decoded string of the pdu</returns>        
        public override string Format(object pdu)
        {
            if (pdu is OzPDU)
            {
                // Only the hex dump, with no readable text appended.
                return CyneTraStrings.ToHexString(((OzPDU)pdu).Bytes);
            }
            else
            {
                return pdu.ToString();
            }
        }
    }

          /// <summary>
    /// A class that can log incoming data. See: OzLogFormatter_PlainText
    /// for example: REGISTER sip:192.168.0.1:5060 SIP/2.0
    /// Then use the application console to see the logs.
    /// The OzLogFormatter_HexBytes or the OzLogFormatter_HexBytesAndPlainText might be useful
    /// for logging as well. See those classes for an example.
    /// </summary>
    public class OzLogFormatter_PlainText : OzLogFormatter
    {        
        /// <summary>
        /// Returns with the pdu in a readable structure.
        /// </summary>
        /// <param name="pdu">The data object to convert - OzPDU</param>
        /// <returns>the human readable string of the pdu</returns>        
        public override string Format(object pdu)
        {
            if (pdu is OzPDU)
            {
                // The bytes are turned into text directly, without the CleanNonReadable pass used
                // by the combined formatter.
                return CyneTraStrings.ByteArrayToString(((OzPDU)pdu).Bytes);
            }
            else
            {
                return pdu.ToString();
            }
        }
    }
}
