/*
 * Renders a CIMD2 PDU as a readable log line, with a leading STX shown as <stx>, a trailing ETX
 * shown as <etx>, and every tab shown as <tab>.
 */
using System;

namespace Ozeki
{
    public class OzLogFormatter_Cimd2 : OzLogFormatter_PlainText
    {
        public OzLogFormatter_Cimd2()
        {
        }

        public override string Format(object pdu)
        {
            string str;
            if(pdu is OzPDU) str = CyneTraStrings.ByteArrayToString(((OzPDU)pdu).Bytes);
            else str = pdu.ToString();
            // Only the first and last characters are checked. Control characters elsewhere stay as
            // they are.
            if(str.StartsWith( "\u0002" )) str =  "<stx>" + str.Substring( 1 );
            if(str.EndsWith( "\u0003" )) str =  str.Substring( 0, str.Length - 1 ) + "<etx>";
            str = str.Replace( "\t", "<tab>" );
            return str;
        }
    }
}
