/*
 * Builds GPRS connection settings that are sent as an OMA OTA settings SMS. SetNapAddress makes
 * the access point name the NAP id when one is set. BuildXmlElementConcrateClassSpecific adds a
 * NAPDEF characteristic to the settings XML root. Validate checks the password rule before running
 * the base validation. With no access point name, the NAP id falls back to the base behavior and
 * no NAPDEF is written.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ozeki;
using Ozeki.WbXml;

namespace Ozeki
{
    [OzA_NiceTypeName("GPRS Connection Details", ShortName = "GPRS")]
    [OzA_Icon("OzSMSMessage_WAP_BrowserSettings_GPRS.svg", Mini16x16 = "OzSMSMessage_Settings_GPRSMini.png")]
    [DataContract(Name = "OzSMSMessage_Settings_GPRS", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "Compose an SMS with GPRS connection details.")]
    public sealed class OzSMSMessage_Settings_GPRS : OzSMSMessage_OMA_OTA_Settings
    {
        public const string MessageType = "SMS:WAPPUSH:OMAOTASETTINGS:GPRS";

        /// <summary>
        /// The form box gets GSM-GPRS as its init parameter, but the XML below writes GSM-GPRS as
        /// BEARER whatever this field holds.
        /// </summary>
        [DataMember]
        [OzA_Form("ConnectionType", Type = typeof(OzWapBrowserSettingsTextBox), Label = "Connection Type", InitParameters = new object[]{"GSM-GPRS"}, TabPage = "General", GroupBox = "Connection Settings")]
        public String ConnectionType { get; set; }

        [DataMember]
        [OzA_Form("GprsAccessPointName", Type = typeof(OzGPC_TextBox), Label = "GPRS AP Name", TabPage = "General", Popup = "GPRS Access Point Name", GroupBox = "Connection Settings")]
        public String GprsAccessPointName { get; set; }

        [DataMember]
        [OzA_Form("GprsUserName", Type = typeof(OzGPC_TextBox), Label = "GPRS Username", TabPage = "General", GroupBox = "Connection Settings")]
        public String GprsUserName { get; set; }
        
        [DataMember]
        [OzA_Form("GprsUserPassword", Type = typeof(OzGPC_TextBox), Label = "GPRS Password", TabPage = "General", GroupBox = "Connection Settings")]
        public String GprsUserPassword { get; set; }

        [DataMember]
        [OzA_Form("GprsLoginType", Type = typeof(OzGPC_ComboBox_Enum<SmsLoginType>), TabPage = "General", Label = "GPRS Login Type", GroupBox = "Connection Settings")]
        public SmsLoginType GPRSLoginType { get; set; }

        public override OzSMSMessageType.Name SMSMessageType
        {
            get { return OzSMSMessageType.Name.SMS_WAPPUSH_OMAOTASETTINGS_GPRS; }
        }

        /// <summary>
        /// A null or empty name leaves HasNapId and NapId to the base method. Otherwise the name
        /// becomes the id and the base method is not called.
        /// </summary>
        protected override void SetNapAddress()
        {
            if (!String.IsNullOrEmpty(GprsAccessPointName))
            {
                HasNapId = true;
                NapId = GprsAccessPointName;
                return;
            }
            base.SetNapAddress();
        }

        protected override void BuildXmlElementConcrateClassSpecific(ref ozXMLElement root)
        {
            String gprsAccessPointName = GprsAccessPointName;
            String gprsUserName = GprsUserName;
            // Converted up front, but used only inside the NAPAUTHINFO block.
            String gprsLoginType = ConvertLoginTypeToString(GPRSLoginType);
            // A null or empty name stops here, as the field was never
            // filled in.
            if (String.IsNullOrEmpty(gprsAccessPointName))
            {
                return;
            }
            ozXMLElement ozTemp = new ozXMLElement("characteristic");
            ozTemp.addAttribute("type", "NAPDEF");

            // NAPID takes NapId, which SetNapAddress sets to the access point name when there is
            // one. NAME appends GPRS to NameOfSettings, so Office becomes OfficeGPRS.
            ozXMLElement NAPID = new ozXMLElement("parm", true);
            NAPID.addAttribute("name", "NAPID");
            NAPID.addAttribute("value", NapId);
            ozTemp.addChild(NAPID);

            ozXMLElement NAME = new ozXMLElement("parm", true);
            NAME.addAttribute("name", "NAME");
            NAME.addAttribute("value", NameOfSettings + "GPRS");
            ozTemp.addChild(NAME);

            ozXMLElement BEARER = new ozXMLElement("parm", true);
            BEARER.addAttribute("name", "BEARER");
            BEARER.addAttribute("value", "GSM-GPRS");
            ozTemp.addChild(BEARER);

            // NAP-ADDRESS repeats the access point name, and the following NAP-ADDRTYPE is APN.
            ozXMLElement NAPADDRESS = new ozXMLElement("parm", true);
            NAPADDRESS.addAttribute("name", "NAP-ADDRESS");
            NAPADDRESS.addAttribute("value", GprsAccessPointName);
            ozTemp.addChild(NAPADDRESS);

            ozXMLElement NAPADDRTYPE = new ozXMLElement("parm", true);
            NAPADDRTYPE.addAttribute("name", "NAP-ADDRTYPE");
            NAPADDRTYPE.addAttribute("value", "APN");
            ozTemp.addChild(NAPADDRTYPE);

            // The INTERNET marker is added only when no proxy id is present.
            if (!this.HasProxyId)
            {
                ozXMLElement INTERNET = new ozXMLElement("parm", true);
                INTERNET.addAttribute("name", "INTERNET");
                ozTemp.addChild(INTERNET);
            }

            // Authentication data is written only when the user name is not the empty string. The
            // secret is added only when the password is also not the empty string, so a user name
            // alone produces only AUTHTYPE and AUTHNAME.
            if (gprsUserName != "")
            {
                ozXMLElement NAPAUTHINFO = new ozXMLElement("characteristic");
                NAPAUTHINFO.addAttribute("type", "NAPAUTHINFO");

                ozXMLElement AUTHTYPE = new ozXMLElement("parm", true);
                AUTHTYPE.addAttribute("name", "AUTHTYPE");
                AUTHTYPE.addAttribute("value", gprsLoginType);
                NAPAUTHINFO.addChild(AUTHTYPE);

                ozXMLElement AUTHNAME = new ozXMLElement("parm", true);
                AUTHNAME.addAttribute("name", "AUTHNAME");
                AUTHNAME.addAttribute("value", gprsUserName);
                NAPAUTHINFO.addChild(AUTHNAME);

                String PPGauthSecret = GprsUserPassword;
                if (PPGauthSecret != "")
                {
                    ozXMLElement AUTHSECRET = new ozXMLElement("parm", true);
                    AUTHSECRET.addAttribute("name", "AUTHSECRET");
                    AUTHSECRET.addAttribute("value", PPGauthSecret);
                    NAPAUTHINFO.addChild(AUTHSECRET);
                }

                ozTemp.addChild(NAPAUTHINFO);
            }
            // The finished NAPDEF, with all its children, is attached to the root passed by
            // reference.
            root.addChild(ozTemp);
        }

        /// <summary>
        /// A password given without an access point name or user name sets errorMessage and returns
        /// at once, skipping the base checks. For example, password x with name internet and an
        /// empty user gives the error. In every other case the base Validate sets errorMessage.
        /// </summary>
        public override void Validate(List<OzInvalidValue> invalidValues, out string errorMessage)
        {
            if (this.GprsUserPassword != String.Empty)
            {
                if (this.GprsAccessPointName == String.Empty || this.GprsUserName == String.Empty)
                {
                    errorMessage = "If GPRS User Password is type then must be typed every fields in that section!";
                    return;
                }
            }
            base.Validate(invalidValues, out errorMessage);
        }
    }
}
