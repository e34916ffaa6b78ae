/*
 * Builds the help page for the HTTP SMS client: a title, an explanatory label, and a table of the
 * keywords substituted into the HTTP request template, each with a description and an example. The
 * constructor calls createTitle before createTable, so the title and label enter the list ahead of
 * the table. HeadElements adds a stylesheet whose name matches the CSS class given to the table.
 * The table starts with a header row, then gives one row per keyword, where each AddRow() call is
 * followed by three label cells for the keyword, its description and its example.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzGPC_SMSClient_Http_Help:OzGPC_List
    {
        protected override List<OzHtmlHead> HeadElements()
        {
            // Keeps the inherited head elements and appends the stylesheet to them; building a new
            // list instead of calling base.HeadElements() would drop the inherited ones.
            List<OzHtmlHead> hs = base.HeadElements();
            hs.Add(new OzHtmlHead_CSS("OzHttpClientTableHelp.css"));
            return hs;
        }
        public OzGPC_SMSClient_Http_Help()
        {
            createTitle();
            createTable();
        }
        private void createTitle()
        {
            this.Add_Title("HTTP SMS Client Help");
            // This one label covers the encoding and request method rules that apply to every
            // keyword in the table.
            this.Add_Label("The following keywords will be substituted into the HTTP request template before, the HTTP request is sent. Data can be sent using HTTP GET or HTTP POST requests. In both cases the content should be urlencoded using UTF8 encoding. If you use HTTP POST, the content type should be x-www-form-urlencoded. both http:// and https:// URLs are supported.");
        }
        private void createTable()
        {
            // The three header cells set the columns, so every keyword row below adds exactly
            // three items in the order keyword, description, example.
            OzGPC_TableHeaderRow hr = new OzGPC_TableHeaderRow();
            hr.AddHead("Keyword");
            hr.AddHead("Description");
            hr.AddHead("Example");

            OzGPC_Table t = new OzGPC_Table();
            // The class name matches the stylesheet added in HeadElements.
            t.AddClass("OzHttpClientTableHelp");
            t.AddRow(hr);

            t.AddRow();
            t.AddItem_Label("$recipient");
            t.AddItem_Label("The recipient mobile number the message is sent to. The value will be urlencoded using UTF8 encoding.");
            // The example shows the leading plus sign urlencoded as %2B.
            t.AddItem_Label("<i>value: +36201111111<br>url encoded: %2B36201111111</i>");


            t.AddRow();
            t.AddItem_Label("$originator");
            t.AddItem_Label("The sender id. This number will appear in the from field of the SMS message. This will be a phone number or an alphanumeric string. The value will be urlencoded using UTF8 encoding.");
            t.AddItem_Label("<i>value: +36202222222<br>url encoded: %2B2222222</i>");

            t.AddRow();
            t.AddItem_Label("$messagedata");
            t.AddItem_Label("This is the message text. The value will be urlencoded using UTF8 encoding.");
            // The example shows a space in the message text becoming + when urlencoded.
            t.AddItem_Label("<i>Hello world</i><br>url encoded:Hello+world");

            t.AddRow();
            t.AddItem_Label("$messageid");
            t.AddItem_Label("A unique message ID, that identifies the submitted message.");
            t.AddItem_Label("<i>F317EBC6</i>");

            t.AddRow();
            t.AddItem_Label("$ud");
            // $ud and $udh split the user data, so the body and the header are offered as separate
            // hex strings.
            t.AddItem_Label("The user data without the user data header in hex string format.");
            t.AddItem_Label("<i>E8329BFD4697D9EC37<br>8-bit octets  representing 7-bit data, 'hellohello'</i>");

            t.AddRow();
            t.AddItem_Label("$udh");
            t.AddItem_Label("This is the user data header in hex string format.");
            // The example cell breaks the header down byte by byte, from the length byte to the
            // segment number.
            t.AddItem_Label("<i>050003AA0301<BR>05:UDH length<BR>00:Multipart segmentation<BR>03:length<BR>AA:Reference<BR>03:Total number of segments<BR>01:Segment number</i>");

            t.AddRow();
            t.AddItem_Label("$dcs");
            t.AddItem_Label("This is the DCS (Data coding scheme) field of the SMS in hex format.");
            // Hex and integer keywords come in pairs for DCS, PID, UDL and MR; for example, 6C is
            // 108 and FF is 255.
            t.AddItem_Label("<i>6C</i>");

            t.AddRow();
            t.AddItem_Label("$dcsint");
            t.AddItem_Label("This is the DCS (Data coding scheme) field of the SMS in integer format.");
            t.AddItem_Label("<i>108</i>");

            t.AddRow();
            t.AddItem_Label("$pid");
            t.AddItem_Label("This is the PID (Protocol identifier) field of the SMS in hex format.");
            t.AddItem_Label("<i>FF</i>");

            t.AddRow();
            t.AddItem_Label("$pidint");
            t.AddItem_Label("This is the PID (Protocol identifier) field of the SMS in integer format.");
            t.AddItem_Label("<i>255</i>");

            t.AddRow();
            t.AddItem_Label("$udl");
            t.AddItem_Label("This is the UDL (User data length) field in hex format. It contains the length of the udh and ud combined.");
            t.AddItem_Label("<i>A0</i>");

            t.AddRow();
            t.AddItem_Label("$udlint");
            t.AddItem_Label("This is the UDL (User data length) field in integer format. It contains the length of the udh and ud combined.");
            t.AddItem_Label("<i>100</i>");

            t.AddRow();
            t.AddItem_Label("$mr");
            t.AddItem_Label("This is the MR (Message reference) field in hex format.");
            t.AddItem_Label("<i>00</i>");

            t.AddRow();
            t.AddItem_Label("$mrint");
            t.AddItem_Label("This is the MR (Message reference) field in integer format.");
            t.AddItem_Label("<i>0</i>");
            
            t.AddRow();
            t.AddItem_Label("$srrtext");
            // Each boolean field (SRR, UDHI, RP, RD) has a text keyword giving true or false and
            // an integer keyword giving 1 or 0.
            t.AddItem_Label("This is the SRR (Status report request) field in text format. This is a boolean field. it is either true or false");
            t.AddItem_Label("<i>true</i>");

            t.AddRow();
            t.AddItem_Label("$srrint");
            t.AddItem_Label("This is the SRR (Status report request) field in integer format. This is a boolean field. it is either 1 or 0");
            t.AddItem_Label("<i>1</i>");

            t.AddRow();
            t.AddItem_Label("$udhitext");
            t.AddItem_Label("This is the UDHI (User data header indication) field in text format. This is a boolean field. it is either true or false");
            t.AddItem_Label("<i>true</i>");

            t.AddRow();
            t.AddItem_Label("$udhiint");
            t.AddItem_Label("This is the UDHI (User data header indication) field in integer format. This is a boolean field. it is either 1 or 0");
            t.AddItem_Label("<i>1</i>");

            t.AddRow();
            t.AddItem_Label("$rptext");
            t.AddItem_Label("This is the RP (Reply path) field in text format. This is a boolean field. it is either true or false");
            t.AddItem_Label("<i>false</i>");

            t.AddRow();
            t.AddItem_Label("$rpint");
            t.AddItem_Label("This is the RP (Reply path) field in integer format. This is a boolean field. it is either 1 or 0");
            t.AddItem_Label("<i>0</i>");
            
            t.AddRow();
            t.AddItem_Label("$vp");
            t.AddItem_Label("This is the VP (validity period) field in hex format. It's content is determined by the VPF field.");
            t.AddItem_Label("<i>00</i>");

            t.AddRow();
            t.AddItem_Label("$vpfint");
            t.AddItem_Label("This is the VPF (validity period format) field in integer format. This determines the content of the VP field");
            // The example cell lists the four VPF values, 0 to 3, that decide what $vp holds.
            t.AddItem_Label("<i>0<br>0: TP-VP field not present<BR>1: TP-VP field present.Enhanced format(7 octets)<BR>2: TP-VP field present.Relative format(one octet)<BR>3: TP-VP field present.Absolute format(7 octets)</i>");
            
            t.AddRow();
            t.AddItem_Label("$vpftext");
            t.AddItem_Label("This is the VPF (validity period format) field in integer format. This determines the content of the VP field.");
            t.AddItem_Label("<i>NotPresent<BR>Relative<BR>Enhanced<BR>Absolute</i>");

            t.AddRow();
            t.AddItem_Label("$rdint");
            t.AddItem_Label("This is the RD (Reject duplicates) field in integer format. It is bool, it is either 1 or 0");
            t.AddItem_Label("<i>1</i>");

            t.AddRow();
            t.AddItem_Label("$rdtext");
            t.AddItem_Label("This is the RD (Reject duplicates) field in text format. It is bool, it is either true or false");
            t.AddItem_Label("<i>true</i>");

            t.AddRow();
            t.AddItem_Label("$mtint");
            t.AddItem_Label("This is the MT (Message type) field in integer format.");
            // The example lists message type codes 0 to 3, and $mttext gives the same field as a
            // name.
            t.AddItem_Label("<i>0<BR>0: SMS_DELIVER<BR>1: SMS_SUBMIT_REPORT<BR>2: SMS_STATUS_REPORT<BR>3: RESERVED</i>");

            t.AddRow();
            t.AddItem_Label("$mttext");
            t.AddItem_Label("This is the MT (Message type) field in text format.");
            t.AddItem_Label("<i>Deliver</i>");

            t.AddRow();

            // The finished table is added last, after the title and label from createTitle.
            Add<OzGPC_Table>(t);
        }
    }
}
