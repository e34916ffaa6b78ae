/*
 * Builds a vCard business card SMS that is sent as binary data to the vCard application port. The
 * constructor creates one factory item per vCard field and adds the port UDH element.
 * EncodeMessageData calls ToVCardFormat, which first runs ChangeVersion to push the chosen Version
 * onto the factory and every OzVCardItem property, then joins each item's GetValue line between
 * BEGIN and END. Items with no data return empty strings, so they leave no line. The FullName
 * setter ties the name to FormattedName, so FormattedName must exist before FullName is set.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.Serialization;

// Add this library if you want to use OzA attributes
using Ozeki.GenericUi;

// Recommended to add this library if you want to use other messages in this framework too
using Ozeki.SMSGateway.UI;
using Ozeki.Libs.Win32;

namespace Ozeki
{
    #region Ozeki Messsage: OzSMSMessage_BusinessCard
    /// <summary>
    ///  SMS_VCARD 
    /// </summary>
    [OzA_NiceTypeName("Business Card (VCard) SMS", ShortName="Business Card")]
    [OzA_Icon("OzSMSMessage_BusinessCard.svg", Mini16x16 = "Message_BusinessCard.gif")]
    // Add <DataContractAttribute(Name = ..., Namespace = ...)> attribute for each class you want to serialize/deserialize.
    [DataContract(Name = "OzSMSMessage_BusinessCard", Namespace = "Ozeki")]
    //Header above submit form and samples
    [OzA_FormHeader(DisplayStyle = OzFormStyle.FullForm, DescriptionLabel = @"This is a type of message you can use to send an electronic business card to a mobile phone.It allows you to transfer information such as names and phone numbers, homepage URLs and dates of birthday to a vCard - aware mobile phone.")]
    public sealed class OzSMSMessage_BusinessCard : OzSMSMessage_Binary
    {
        #region Constants (Public)
        /// <summary>
        /// Port placed in the application port UDH element by the constructor.
        /// </summary>
        public const int WdpDestinationPortVCard = 0x23F4; // 9204
        public const string MessageType = @"SMS:VCARD";
        #endregion

        #region Variables (Protected)
        /// <summary>
        /// The backing field is the serialized member; the FullName property itself carries no
        /// DataMember.
        /// </summary>
        [DataMember]
        private OzVCardName _fullName;
        #endregion

        #region Properties (Public)
        /// <summary>
        /// Version chosen on the form; ChangeVersion copies it to all items before encoding, so it
        /// decides the format of the TEL, PHOTO and VERSION lines.
        /// </summary>
        [DataMember]
        [OzA_Form("Version", Label = "Version", Type = typeof(OzGPC_ComboBox_Enum<OzVCardItem.VCardVersion>), TabPage = "General", GroupBox = "Identification")]
        public OzVCardItem.VCardVersion Version { get; set; }

        // Add this attribute for every field you want to serialize
        [OzA_Form("FullName", TabPage = "General")]
        public OzVCardName FullName
        {
            get
            {
                return _fullName;
            }
            // The same name object is shared with FormattedName, so edits to the name parts show
            // in both the N line and the FN line. A null FormattedName would throw here.
            set
            {
                _fullName = value;
                FormattedName.Name = value;
            }
        }


        /// <returns>Message type as an <b>OzSMSMessageType.Name</b>.</returns>
        public override OzSMSMessageType.Name SMSMessageType
        {
            get { return OzSMSMessageType.Name.SMS_VCARD; }
        }

        /// <summary>
        /// Has no form field; its text is derived from the shared name object.
        /// </summary>
        [DataMember]
        public OzVCardFormattedName FormattedName
        {
            get;
            set;
        }

        /// <summary>
        /// Edited as plain text through OzGPC_VCardItem, which reads and writes the item's Number.
        /// </summary>
        [DataMember]
        [OzA_Form("Mobile", Label = "Mobile", Type = typeof(OzGPC_VCardItem), TabPage = "General", GroupBox = "Availability")]
        public OzVCardTelephone PhoneCell
        {
            get;
            set;
        }

        [DataMember]
        [OzA_Form("PhoneHome", Label = "Phone (Home)", Type = typeof(OzGPC_VCardItem), TabPage = "General", GroupBox = "Availability")]
        public OzVCardTelephone PhoneHome
        {
            get;
            set;
        }

        [DataMember]
        [OzA_Form("PhoneWork", Label = "Phone (Work)", Type = typeof(OzGPC_VCardItem), TabPage = "General", GroupBox = "Availability")]
        public OzVCardTelephone PhoneWork
        {
            get;
            set;
        }

        [DataMember]
        [OzA_Form("FaxHome", Label = "Fax (Home)", Type = typeof(OzGPC_VCardItem), TabPage = "General", GroupBox = "Availability")]
        public OzVCardTelephone FaxHome
        {
            get;
            set;
        }

        [DataMember]
        [OzA_Form("FaxWork", Label = "Fax (Work)", Type = typeof(OzGPC_VCardItem), TabPage = "General", GroupBox = "Availability")]
        public OzVCardTelephone FaxWork
        {
            get;
            set;
        }

        /// <summary>
        /// The same text control, here mapped to the email Address.
        /// </summary>
        [DataMember]
        [OzA_Form("EmailHome", Label = "Email (Home)", Type = typeof(OzGPC_VCardItem), TabPage = "General", GroupBox = "Availability")]
        public OzVCardEmail EmailHome
        {
            get;
            set;
        }

        [DataMember]
        [OzA_Form("EmailWork", Label = "Email (Work)", Type = typeof(OzGPC_VCardItem), TabPage = "General", GroupBox = "Availability")]
        public OzVCardEmail EmailWork
        {
            get;
            set;
        }

        [DataMember]
        [OzA_Form("Website URL", TabPage = "General")]
        public OzVCardUrl HomepageUrl
        {
            get;
            set;
        }

        [DataMember]
        [OzA_Form("Birthday", TabPage = "General")]
        public OzVCardBDay Birthday
        {
            get;
            set;
        }

        /// <summary>
        /// The same text control, mapped to the Note text.
        /// </summary>
        [DataMember]
        [OzA_Form("Note", Label = "Note", Type = typeof(OzGPC_VCardItem), TabPage = "General", GroupBox = "Additional")]
        public OzVCardNote Note
        {
            get;
            set;
        }

        [DataMember]
        [OzA_Form("Photo", TabPage="General")]
        public OzVCardPhoto Photo
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Every vCard property is created here, so ChangeVersion and ToVCardFormat can call them
        /// without null checks on a newly built message.
        /// </summary>
        public OzSMSMessage_BusinessCard()
        {
            UdhElements.Add(new OzUDHE_ApplicationPort(WdpDestinationPortVCard));

            // Must come before the FullName assignment, whose setter writes FormattedName.Name.
            FormattedName = OzVCardItemFactory.Instance.Create<OzVCardFormattedName>();
            FullName = OzVCardItemFactory.Instance.Create<OzVCardName>();
            PhoneCell = OzVCardItemFactory.Instance.Create<OzVCardTelephone>();
            // Only NumberType is set, so PlaceType keeps its default Home; in version 2.1 this
            // renders as "TEL;CELL;HOME:...".
            PhoneCell.NumberType = OzVCardTelephone.TelNumberType.Cell;
            PhoneHome = OzVCardItemFactory.Instance.Create<OzVCardTelephone>();
            PhoneHome.NumberType = OzVCardTelephone.TelNumberType.Voice;
            PhoneHome.PlaceType = OzVCardTelephone.TelPlaceType.Home;
            PhoneWork = OzVCardItemFactory.Instance.Create<OzVCardTelephone>();
            PhoneWork.NumberType = OzVCardTelephone.TelNumberType.Voice;
            PhoneWork.PlaceType = OzVCardTelephone.TelPlaceType.Work;
            FaxHome = OzVCardItemFactory.Instance.Create<OzVCardTelephone>();
            FaxHome.NumberType = OzVCardTelephone.TelNumberType.Fax;
            FaxHome.PlaceType = OzVCardTelephone.TelPlaceType.Home;
            FaxWork = OzVCardItemFactory.Instance.Create<OzVCardTelephone>();
            FaxWork.NumberType = OzVCardTelephone.TelNumberType.Fax;
            FaxWork.PlaceType = OzVCardTelephone.TelPlaceType.Work;
            EmailHome = OzVCardItemFactory.Instance.Create<OzVCardEmail>();
            EmailHome.Type = OzVCardEmail.EmailType.Home;
            EmailWork = OzVCardItemFactory.Instance.Create<OzVCardEmail>();
            EmailWork.Type = OzVCardEmail.EmailType.Work;
            HomepageUrl = OzVCardItemFactory.Instance.Create<OzVCardUrl>();
            Birthday = OzVCardItemFactory.Instance.Create<OzVCardBDay>();
            Photo = OzVCardItemFactory.Instance.Create<OzVCardPhoto>();
            Note = OzVCardItemFactory.Instance.Create<OzVCardNote>();
        }

        #region Methods (Public - abstract implements)
        protected override string ConvertToMessageText()
        {
            // The FN line with its "FN:" prefix removed, and the trailing CRLF kept. Prefix "Dr",
            // Given "A" and Family "B" give "Name: Dr A B\r\n", and an empty name gives "Name: ".
            return @"Name: " + this.FormattedName.GetValue().Replace("FN:", "");
        }

        public override string EncodeMessageData()
        {
            StringBuilder sb = new StringBuilder();
            // Turns the literal two-character sequences backslash-r and backslash-n into real CR
            // and LF, so escapes typed into fields become line breaks.
            string vcard = ToVCardFormat().Replace(@"\" + "r", '\r'.ToString());
            vcard = vcard.Replace(@"\" + "n", '\n'.ToString());
            // Encoding.Default is the platform's default code page; each resulting byte is widened
            // to one char, so MessageData carries one char per byte value.
            byte[] chars_as_bytes = System.Text.Encoding.Default.GetBytes(vcard);
            
            for(int i=0; i< chars_as_bytes.Length; i++)
                sb.Append((char)chars_as_bytes[i]);

            MessageData = sb.ToString();
            return MessageData;
        }

        protected override OzGPC GetDescriptionGPC()
        {
            OzGPC_List holderList = new OzGPC_List();

            // The label is built from the "Name: ..." text through CyneTraStrings.Substring with
            // 30 and is added before the preview icon.
            holderList.Add(new OzGPC_Label(CyneTraStrings.Substring(ConvertToMessageText(), 30)));
            holderList.Add(GetPreviewIconGPC());
            holderList.Orientation = OzListItemType.Horizontal;
            holderList.ItemDistance = "5px";

            return holderList;
        }
        #endregion

        #region Methods (Private)
        private string ToVCardFormat()
        {
            // Must run first: it sets the factory Version used by the next line's Create, and the
            // Version of every item read below.
            ChangeVersion();
            OzVCardVersion versionItem = OzVCardItemFactory.Instance.Create<OzVCardVersion>();
            StringBuilder sb = new StringBuilder();

            // Lines appear in this fixed order. Each item returns its own CRLF-terminated line or
            // nothing, and END:VCARD is written without a trailing CRLF.
            sb.Append(@"BEGIN:VCARD" + "\r\n");
            sb.Append(versionItem.GetValue()); // VERSION:X.X
            sb.Append(this.FullName.GetValue()); // N
            sb.Append(this.FormattedName.GetValue()); // FN
            sb.Append(this.PhoneCell.GetValue());
            sb.Append(this.PhoneHome.GetValue());
            sb.Append(this.PhoneWork.GetValue());
            sb.Append(this.FaxHome.GetValue());
            sb.Append(this.FaxWork.GetValue());
            sb.Append(this.EmailHome.GetValue());
            sb.Append(this.EmailWork.GetValue());
            sb.Append(this.HomepageUrl.GetValue());
            sb.Append(this.Birthday.GetValue());
            sb.Append(this.Photo.GetValue());
            sb.Append(this.Note.GetValue()); // NOTE:xyz
            sb.Append(@"END:VCARD");
            
            return sb.ToString();
        }

        void ChangeVersion()
        {
            OzVCardItemFactory.Instance.Version = this.Version;

            Type baseV = typeof(OzVCardItem);
            // Reflection over this type's public properties picks each property whose type derives
            // from OzVCardItem, so a new vCard property is covered without editing this method.
            // IsSubclassOf excludes OzVCardItem itself, so a property of exactly that type would
            // be skipped.
            foreach (var item in this.GetType().GetProperties())
            {
                if (item.PropertyType.IsSubclassOf(baseV))
                {
                    (item.GetValue(this, null) as OzVCardItem).Version = this.Version;
                }
            }
        }
        #endregion
    }
    #endregion
}
