/*
 * Renders a message for logging with its last character replaced by an <etx> tag.
 */
namespace Ozeki
{
    public class OzLogFormatter_Etx03 : OzLogFormatter_PlainText
    {
        public OzLogFormatter_Etx03() : base()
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

            // A three-character frame keeps its first two characters and then gets the tag. A
            // PDU's bytes are turned into text before this step.
            datastring = datastring.Substring(0, datastring.Length - 1) +
                "<etx>";

            return datastring;
        }
    }
}
