/*
 * Renders a framed message for logging by replacing its first and last character with <stx> and
 * <etx> tags.
 */
namespace Ozeki
{
    public class OzLogFormatter_Etx0203 : OzLogFormatter_PlainText
    {
        public OzLogFormatter_Etx0203() : base()
        {
        }


        public override string Format(object pdu)
        {
            string datastring;
            if (pdu is OzPDU)
            {
                datastring = CyneTraStrings.ByteArrayToString(((OzPDU)pdu).Bytes);
            }
            else
            {
               datastring = pdu.ToString();
            }

            // Math.Max keeps the length at zero for one-character input. A five-character frame
            // keeps characters 1 to 3 between the tags.
            datastring = "<stx>" + 
                datastring.Substring(1,Math.Max(datastring.Length - 2, 0)) +
                "<etx>";

            return datastring;
        }
    }
}
