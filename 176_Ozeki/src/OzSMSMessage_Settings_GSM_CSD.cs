/*
 * Builds the GSM-CSD part of an OMA OTA settings message: the form-bound ISP properties below are
 * turned into a NAPDEF characteristic that is appended to the root XML element passed in by the
 * base class. SetNapAddress makes the ISP phone number the NapId when one is given, and the build
 * method writes that NapId into the NAPID parm. Three helpers turn the enum choices into the
 * protocol strings, and the build switches on them again to write parm values. Validate adds one
 * rule for these fields before handing over to the base validation.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// GSM-CSD variant of the OMA OTA settings message; the attributes give its display names,
    /// icons, form header and data contract name, and the DataMember properties are what gets
    /// serialized.
    /// </summary>
    [OzA_NiceTypeName("GSM-CSD Connection Details", ShortName = "GSM-CSD")]
    [OzA_Icon("OzSMSMessage_WAP_BrowserSettings_GSM_CSD.svg", Mini16x16 = "OzSMSMessage_Settings_GSM_CSDMini.png" )]
    [DataContract(Name = "OzSMSMessage_Settings_GSM_CSD", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "Compose an SMS with GSM-CSD connection details.")]
    public sealed class OzSMSMessage_Settings_GSM_CSD : OzSMSMessage_OMA_OTA_Settings
    {
        #region Constants

        /// <summary>
        /// Message type identifier string for this variant; the SMSMessageType property below
        /// reports the matching enum value.
        /// </summary>
        public const string MessageType = "SMS:WAPPUSH:OMAOTASETTINGS:GSMCSD";

        #endregion

        #region Sms Read-Only Properties

        /// <summary>
        /// Fixed for this class, so every instance reports the GSM-CSD settings type whatever its
        /// field values.
        /// </summary>
        public override Ozeki.OzSMSMessageType.Name SMSMessageType { get { return OzSMSMessageType.Name.SMS_WAPPUSH_OMAOTASETTINGS_GSMCSD; } }

        #endregion

        #region "Settings_GSM_CSD" Properties

        [DataMember]
        [OzA_Form("ConnectionType", Type = typeof(OzWapBrowserSettingsTextBox), InitParameters = new object[] { "GSM-CSD" }, TabPage = "General", Label = "Connection Type", GroupBox = "Connection Settings" )]
        public string ConnectionType { get; set; }

        /// <summary>
        /// Drives the whole NAPDEF output: when null or empty, the build adds nothing to the root.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_PhoneNumberEditor))]
        [OzA_List("IspPhoneNumber", Type = typeof(OzGPC_Label_PhoneNumber))]
        [OzA_Form("IspPhoneNumber", Type = typeof(OzGPC_PhoneNumberEditor), TabPage = "General", Label = "ISP Phone Number", CSSStyle = "width: 100%; display: flex;", GroupBox = "Connection Settings")]
        public string IspPhoneNumber { get; set; }

        /// <summary>
        /// As a field of an enum type it starts at Analogue, the first member, until set.
        /// </summary>
        [DataMember]
        [OzA_Form("IspCallType", Type = typeof(OzGPC_ComboBox_Enum<SmsCallType>), TabPage = "General", Label = "ISP Call Type", GroupBox = "Connection Settings")]
        public SmsCallType IspCallType { get; set; }

        /// <summary>
        /// Starts at Auto, the first member, which maps to AUTOBAUDING.
        /// </summary>
        [DataMember]
        [OzA_Form("IspCallSpeed", Type = typeof(OzGPC_ComboBox_Enum<SmsCallSpeed>), TabPage = "General", Label = "ISP Call Speed", GroupBox = "Connection Settings")]
        public SmsCallSpeed IspCallSpeed { get; set; }

        /// <summary>
        /// An empty username leaves out the whole NAPAUTHINFO block.
        /// </summary>
        [DataMember]
        [OzA_Form("IspUsername", Type = typeof(OzGPC_TextBox), TabPage = "General", Label = "ISP Username", GroupBox = "Connection Settings")]
        public string IspUsername { get; set; }

        /// <summary>
        /// Only written when a username is also present, since AUTHSECRET sits inside the
        /// NAPAUTHINFO block.
        /// </summary>
        [DataMember]
        [OzA_Form("IspPassword", Type = typeof(OzGPC_TextBox), TabPage = "General", Label = "ISP Password", GroupBox = "Connection Settings")]
        public string IspPassword { get; set; }

        [DataMember]
        [OzA_Form("IspLoginType", Type = typeof(OzGPC_ComboBox_Enum<SmsLoginType>), TabPage = "General", Label = "ISP Login Type", GroupBox = "Connection Settings")]
        public SmsLoginType IspLoginType { get; set; }

        #endregion

        #region Protected Methods

        /// <summary>
        /// A non-empty ISP phone number becomes the NAP identifier; otherwise the base class picks
        /// the NAP address.
        /// </summary>
        protected override void SetNapAddress()
        {
            if (!String.IsNullOrEmpty(IspPhoneNumber))
            {
                HasNapId = true;
                NapId = IspPhoneNumber;
            }
            else
            {
                base.SetNapAddress();
            }
        }

        /// <summary>
        /// Appends one NAPDEF characteristic to root, holding NAPID, NAME, BEARER, NAP-ADDRESS,
        /// NAP-ADDRTYPE, CALLTYPE, LINKSPEED, an optional INTERNET flag and an optional NAPAUTHINFO
        /// child.
        /// </summary>
        protected override void BuildXmlElementConcrateClassSpecific(ref Ozeki.WbXml.ozXMLElement root)
        {
            string ispPhoneNumber = IspPhoneNumber;
            string ispCallType = ConvertCallTypeToString();
            string ispCallSpeed = ConvertCallSpeedToString();
            string ispUsername = IspUsername;
            string ispPassword = IspPassword;
            // ConvertLoginTypeToString is not defined here, so it comes from the base class.
            string ispLoginType = ConvertLoginTypeToString(IspLoginType);

            // A null or empty number stops the build here.
            if (String.IsNullOrEmpty(ispPhoneNumber))
            {
                return;
            }

            #region characteristic, type="NAPDEF"

            Ozeki.WbXml.ozXMLElement chNapDef = new Ozeki.WbXml.ozXMLElement("characteristic");
            chNapDef.addAttribute("type", "NAPDEF");

            #region NAPID

            Ozeki.WbXml.ozXMLElement ppNapId = new Ozeki.WbXml.ozXMLElement("parm", true);
            ppNapId.addAttribute("name", "NAPID");
            // NapId is the value SetNapAddress sets, which is the ISP phone number whenever one is
            // given.
            ppNapId.addAttribute("value", NapId);
            chNapDef.addChild(ppNapId);

            #endregion

            #region NAME

            Ozeki.WbXml.ozXMLElement ppName = new Ozeki.WbXml.ozXMLElement("parm", true);
            ppName.addAttribute("name", "NAME");
            // The suffix keeps this NAP name apart from the settings name, e.g. NameOfSettings
            // "Office" gives "Office_CSD".
            ppName.addAttribute("value", NameOfSettings + "_CSD");
            chNapDef.addChild(ppName);

            #endregion

            #region BEARER

            Ozeki.WbXml.ozXMLElement ppBearer = new Ozeki.WbXml.ozXMLElement("parm", true);
            ppBearer.addAttribute("name", "BEARER");
            ppBearer.addAttribute("value", "GSM-CSD");
            chNapDef.addChild(ppBearer);

            #endregion

            #region NAP-ADDRESS

            Ozeki.WbXml.ozXMLElement ppNapAddress = new Ozeki.WbXml.ozXMLElement("parm", true);
            ppNapAddress.addAttribute("name", "NAP-ADDRESS");
            ppNapAddress.addAttribute("value", IspPhoneNumber);
            chNapDef.addChild(ppNapAddress);

            #endregion

            #region NAP-ADDRTYPE

            Ozeki.WbXml.ozXMLElement ppNapAddressType = new Ozeki.WbXml.ozXMLElement("parm", true);
            ppNapAddressType.addAttribute("name", "NAP-ADDRTYPE");
            // The NAP address is the dialled phone number, so its address type is fixed as E164.
            ppNapAddressType.addAttribute("value", "E164");
            chNapDef.addChild(ppNapAddressType);

            #endregion

            #region CALLTYPE

            Ozeki.WbXml.ozXMLElement ppCallType = new Ozeki.WbXml.ozXMLElement("parm", true);
            ppCallType.addAttribute("name", "CALLTYPE");
            // Maps the helper codes to protocol values: Analogue gives ANMOD and then
            // ANALOG-MODEM, ISDN gives V.110. Any other code leaves the parm without a value
            // attribute, but it is still added.
            switch (ispCallType)
            {
                case "ANMOD": ppCallType.addAttribute("value", "ANALOG-MODEM"); break;
                case "ISDN": ppCallType.addAttribute("value", "V.110"); break;
            }
            chNapDef.addChild(ppCallType);

            #endregion

            #region LINKSPEED

            Ozeki.WbXml.ozXMLElement ppLinkSpeed = new Ozeki.WbXml.ozXMLElement("parm", true);
            ppLinkSpeed.addAttribute("name", "LINKSPEED");
            // Holds the digits, e.g. S19200 gives "19200", or AUTOBAUDING for Auto; an unmapped
            // speed writes an empty value.
            ppLinkSpeed.addAttribute("value", ispCallSpeed);
            chNapDef.addChild(ppLinkSpeed);

            #endregion

            #region INTERNET

            // The INTERNET parm is written only when the base class reports no proxy id.
            if (HasProxyId == false)
            {
                Ozeki.WbXml.ozXMLElement ppInternet = new Ozeki.WbXml.ozXMLElement("parm", true);
                ppInternet.addAttribute("name", "INTERNET");
                chNapDef.addChild(ppInternet);
            }

            #endregion

            // NAPAUTHINFO is nested inside NAPDEF rather than added to root, so its credentials
            // belong to this access point.
            if (ispUsername != String.Empty)
            {
                #region characteristic, type="NAPAUTHINFO"

                Ozeki.WbXml.ozXMLElement chNapAuthInfo = new Ozeki.WbXml.ozXMLElement("characteristic");
                chNapAuthInfo.addAttribute("type", "NAPAUTHINFO");

                #region AUTHTYPE

                Ozeki.WbXml.ozXMLElement ppAuthType = new Ozeki.WbXml.ozXMLElement("parm", true);
                ppAuthType.addAttribute("name", "AUTHTYPE");
                ppAuthType.addAttribute("value", ispLoginType);
                chNapAuthInfo.addChild(ppAuthType);

                #endregion

                #region AUTHNAME

                Ozeki.WbXml.ozXMLElement ppAuthName = new Ozeki.WbXml.ozXMLElement("parm", true);
                ppAuthName.addAttribute("name", "AUTHNAME");
                ppAuthName.addAttribute("value", ispUsername);
                chNapAuthInfo.addChild(ppAuthName);

                #endregion

                #region AUTHSECRET

                // With a username but no password, the auth block carries only AUTHTYPE and
                // AUTHNAME.
                if (ispPassword != String.Empty)
                {
                    Ozeki.WbXml.ozXMLElement ppAuthSecret = new Ozeki.WbXml.ozXMLElement("parm", true);
                    ppAuthSecret.addAttribute("name", "AUTHSECRET");
                    ppAuthSecret.addAttribute("value", ispPassword);
                    chNapAuthInfo.addChild(ppAuthSecret);
                }

                #endregion

                chNapDef.addChild(chNapAuthInfo);

                #endregion
            }

            // Attached last, after all children, so the root receives the finished characteristic.
            root.addChild(chNapDef);

            #endregion


        }

        #endregion

        #region Process

        /// <summary>
        /// A password needs both a phone number and a username; if either is empty, the error
        /// message is set and the method returns without running the base validation and without
        /// adding to invalidValues.
        /// </summary>
        public override void Validate(System.Collections.Generic.List<OzInvalidValue> invalidValues, out string errorMessage)
        {
            if (IspPassword != String.Empty)
            {
                if (IspPhoneNumber == String.Empty || IspUsername == String.Empty)
                {
                    errorMessage = "If ISP User Password is typed then must be typed every fields in that section!";
                    return;
                }
            }

            // With no password, or with all three fields filled, only the base rules decide the
            // result.
            base.Validate(invalidValues, out errorMessage);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Produces the intermediate codes ANMOD or ISDN that the CALLTYPE switch in the build
        /// turns into protocol values.
        /// </summary>
        private string ConvertCallTypeToString()
        {
            switch(IspCallType)
            {
                case SmsCallType.Analogue: return "ANMOD";
                case SmsCallType.ISDN: return "ISDN";
                default: return String.Empty;
            }
        }

        /// <summary>
        /// Maps each speed member to its LINKSPEED text; Auto becomes AUTOBAUDING rather than a
        /// number.
        /// </summary>
        private string ConvertCallSpeedToString()
        {
            switch (IspCallSpeed)
            {
                case SmsCallSpeed.Auto: return "AUTOBAUDING";
                case SmsCallSpeed.S9600: return "9600";
                case SmsCallSpeed.S14400: return "14400";
                case SmsCallSpeed.S19200: return "19200";
                case SmsCallSpeed.S28800: return "28800";
                case SmsCallSpeed.S38400: return "38400";
                case SmsCallSpeed.S43200: return "43200";
                case SmsCallSpeed.S57600: return "57600";
                default: return String.Empty;
            }
        }

        #endregion

        #region Enum Types

        /// <summary>
        /// Two call types; the form shows them in a combo box through their nice names.
        /// </summary>
        public enum SmsCallType
        {
            [OzA_NiceTypeName("Analogue")]
            Analogue,

            [OzA_NiceTypeName("ISDN")]
            ISDN,
        }

        /// <summary>
        /// Eight speed choices, each matched one to one in ConvertCallSpeedToString.
        /// </summary>
        public enum SmsCallSpeed
        {
            [OzA_NiceTypeName("Auto")]
            Auto,

            [OzA_NiceTypeName("9600")]
            S9600,

            [OzA_NiceTypeName("14400")]
            S14400,

            [OzA_NiceTypeName("19200")]
            S19200,

            [OzA_NiceTypeName("28800")]
            S28800,

            [OzA_NiceTypeName("38400")]
            S38400,

            [OzA_NiceTypeName("43200")]
            S43200,

            [OzA_NiceTypeName("57600")]
            S57600
        }

        #endregion
    }
}
