/*
 * Defines a binary SMS whose user data is entered as hexadecimal text, plus the validator used on
 * its UDH and UD fields. Form input goes through OzValidator_BinaryXmlUd, which strips whitespace
 * and accepts only an even count of hex digits. EncodeMessageData then turns UD into MessageData
 * with one char per byte, while ConvertToMessageText renders all four fields as an XML-style
 * string. Udh is validated and shown in the description but is not part of the encoded data here.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;

// Add this library if you want to use OzA attributes
using Ozeki.GenericUi;

namespace Ozeki
{
    /// <summary>
    /// Only hexadecimal digits are allowed, and their number must be even.
    /// </summary>
    public class OzValidator_BinaryXmlUd : OzValidator
    {
        #region Fields
        /// <summary>
        /// Text of the last failed check; both descriptions return it, and a successful validation
        /// does not reset it.
        /// </summary>
        private string _errorMessage;
        /// <summary>
        /// Field name placed in the messages, such as "UDH" or "UD" from the validator attribute
        /// parameters.
        /// </summary>
        private string _variable;
        #endregion

        #region Override Methods and Properties (OzValidator)
        /// <summary>
        /// Message returned to the requesting GUI client.
        /// </summary>
        public override string ShortDescription
        {
            get { return _errorMessage; }
        }

        /// <summary>
        /// Long message returned to the requesting GUI client.
        /// </summary>
        public override string LongDescription
        {
            get { return _errorMessage; }
        }

        /// <summary>
        /// Whitespace is removed before both checks, so "0a 1B" becomes "0a1B", which is all hex
        /// with length 4 and passes. "0g" fails the character check and "abc" fails the even-length
        /// check. The message goes to _errorMessage, not to the out parameter, which stays empty.
        /// </summary>
        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";

            Regex removeWhitespacesRegex = new Regex(@"\s+");
            string cleaned_string = removeWhitespacesRegex.Replace(param.ToString(), string.Empty);

            Regex hexNumberRegex = new Regex(@"[^a-fA-F0-9]+");

            if (hexNumberRegex.IsMatch(cleaned_string))
            {
                _errorMessage = "Required characters in " + _variable + ": a-f, A-F, 0-9";
                return false;
            }

            if (cleaned_string.Length % 2 != 0)
            {
                _errorMessage = "Length of " + _variable + " must be an even number!";
                return false;
            }
            return true;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves the field name empty in the messages.
        /// </summary>
        public OzValidator_BinaryXmlUd()
            : this(string.Empty)
        { }

        public OzValidator_BinaryXmlUd(string variable)
        {
            _errorMessage = string.Empty;
            _variable = variable;
        }
        #endregion
    }
    #region Ozeki Messsage: OzSMSMessage_BinaryXML
    [OzA_NiceTypeName("Binary XML SMS")]

    [OzA_Icon("OzSMSMessage_BinaryXML.svg", Mini16x16 = "Message_Binary.gif")]
    // Add <DataContractAttribute(Name = ..., Namespace = ...)> attribute for each class you want to serialize/deserialize.
    [DataContract(Name = "OzSMSMessage_BinaryXML", Namespace = "Ozeki")]
    //Header above submit form and samples
    [OzA_FormHeader(DisplayStyle = OzFormStyle.FullForm, DescriptionLabel = @"You can specify the binary message data in XML format")]
    public sealed class OzSMSMessage_BinaryXML : OzSMSMessage_Binary
    {
        #region Constants (Public)
        public const string MessageType = @"SMS:BINARY:XML";
        #endregion

        #region Properties (Public)
        /// <summary>
        /// Pid and Dcs use integer text boxes but are stored as strings and copied unchanged into
        /// the XML text.
        /// </summary>
        [DataMember]
        [OzA_Form("Pid", Label = "PID", Type = typeof(OzGPC_TextBox), GroupBox = "Sms settings", InitParameters = new object[] { TextBoxType.Integer }, TabPage = "General")]
        public string Pid { get; set; }

        [DataMember]
        [OzA_Form("Dcs", Label = "DCS", Type = typeof(OzGPC_TextBox), GroupBox = "Sms settings", InitParameters = new object[] { TextBoxType.Integer }, TabPage = "General")]
        public string Dcs { get; set; }

        /// <summary>
        /// Validated under the name "UDH"; it feeds only the description and the message text, not
        /// MessageData.
        /// </summary>
        [DataMember]
        [OzA_Form("Udh", Label = "UDH", Type = typeof(OzGPC_TextArea), InitParameters = new object[] { "udh", "", "", 2, 35, 415, true}, GroupBox = "Sms settings", CSSStyle = "width: 100%", TabPage = "General"),
        OzA_Validator(typeof(OzValidator_BinaryXmlUd), Parameters=new object[]{ "UDH" })]
        public string Udh { get; set; }

        /// <summary>
        /// Validated under the name "UD"; this is the field EncodeMessageData converts into bytes.
        /// </summary>
        [DataMember]
        [OzA_Form("Ud", Label = "UD", Type = typeof(OzGPC_TextArea), InitParameters = new object[] { "ud", "", "", 5, 35, 415, true }, GroupBox = "Sms settings", CSSStyle = "width: 100%", TabPage = "General"),
        OzA_Validator(typeof(OzValidator_BinaryXmlUd), Parameters = new object[] { "UD" })]
        public string Ud { get; set; }

        /// <returns>Message type as an <b>OzSMSMessageType.Name</b>.</returns>
        public override OzSMSMessageType.Name SMSMessageType
        {
            get { return OzSMSMessageType.Name.SMS_BINARY_XML; }
        }
        #endregion

        #region Methods (Public - abstract implements)

        protected override OzGPC GetDescriptionGPC()
        {
            OzGPC_List holderList = new OzGPC_List();
            holderList.Orientation = OzListItemType.Horizontal;
            holderList.ItemDistance = "5px";

            // The label text joins both hex fields and goes through CyneTraStrings.Substring with
            // 30 before it is placed beside the preview icon.
            holderList.Add(new OzGPC_Label(CyneTraStrings.Substring("UDH: " + Udh + ", UD: " + Ud, 30)));
            holderList.Add(GetPreviewIconGPC());
            return holderList;
        }

        protected override string ConvertToMessageText()
        {
            // Values are inserted as they are, so a null field produces an empty element.
            return string.Format("<sms><pid>{0}</pid><dcs>{1}</dcs><udh>{2}</udh><ud>{3}</ud></sms>", Pid, Dcs, Udh, Ud);
        }

        public override string EncodeMessageData()
        {
            try
            {
                Regex removeWhitespacesRegex = new Regex(@"\s+");
                // Whitespace is stripped as in the validator, and then each pair of hex digits
                // becomes one value: "0A FF" gives 10 and 255.
                string cleaned_string = removeWhitespacesRegex.Replace(Ud, string.Empty);

                int[] vals = new int[cleaned_string.Length / 2];
                for (int i = 0; i < cleaned_string.Length; i += 2)
                {
                    vals[i / 2] = int.Parse(cleaned_string.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                }

                StringBuilder s_builder = new StringBuilder();
                for (int i = 0; i < vals.Length; i++)
                {
                    s_builder.Append((char)vals[i]);
                }

                // Each value from 0 to 255 becomes one char, so MessageData holds one char per
                // byte.
                MessageData = s_builder.ToString();
            }
            catch (Exception)
            {

            }

            // If Ud is null, has an odd digit count or contains a non-hex pair, the exception is
            // swallowed and the previous MessageData is returned.
            return MessageData;
        }


        #endregion
    }
    #endregion
}
