/*
 * Sets up a Gmail sending connection on top of the shared e-mail client base. Both constructors
 * and CreateDefaultConfig put an OzConf_C_SmtpClient_Gmail into Config, and ConfigOfConnection
 * casts it back so the read-only detail properties can show the SMTP host, port, security and
 * authentication. Each read of Help rebuilds a step-by-step setup guide through GetHelpGPC, and
 * GetTestGPC hands the connection itself to an e-mail test control.
 */
using Ozeki.Common;
using System;
using System.Net.Sockets;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// KnownType lets the DataContract serializer accept an OzConf_C_SmtpClient_Gmail as the
    /// runtime type behind Config, which both constructors store there.
    /// </summary>
    [OzA_Help(typeof(OzGPC_Gmail_Help))]
    [OzA_Icon("oz-emailclient-gmail.svg", Mini16x16 = "OzEmailClient_GmailMini.svg")]
    [OzA_NiceTypeName("Gmail client", ShortName = "Gmail")]
    [OzA_Description("This is an E-mail connection for Gmail. You can send e-mails through this connection to multiple recipients.",
        DescriptionTitle = "E-mail clients", Order = 73)]
    [OzA_FormHeader(DescriptionLabel = "Please enter your E-mail details for sending E-mail messages via Gmail.",
        GroupBoxWidth = "500px")]
    [KnownType(typeof(OzConf_C_SmtpClient_Gmail))]
    [DataContract(Name = "OzC_EmailClient_Gmail", Namespace = "Ozeki")]
    public class OzC_EmailClient_Gmail : OzC_EmailClient, IOzSMSNetConnection, IOzMonitored
    {
        /// <summary>
        /// Builds a new list on each call. Each image has a 1px grey border and scales to full
        /// width, capped at 407px, which matches the CSSStyle cap on the Help property.
        /// </summary>
        public override OzGPC GetHelpGPC()
        {
            OzGPC_List gpcContainer = new OzGPC_List();

            OzGPC_Label labelAssistTitle = new OzGPC_Label("<b>Setting up Google Mail for Ozeki</b>");
            OzGPC_Label labelAssistExp = new OzGPC_Label("This guide gives instructions on how to setup Google Mail for outgoing messages.");

            OzGPC_Label labelInstructions1 = new OzGPC_Label("Please <b>login to gmail.com</b> and perform the following steps:");

            OzGPC_Label labelStep1Title = new OzGPC_Label("<b>STEP 1: Click on 'My account'</b>");
            labelStep1Title.CSS.Text.FontSize = "16px";
            labelStep1Title.CSSUpdate();
            OzGPC_Image imageStep1Pic = new OzGPC_Image("Resources/Images/SetGmail/click_MyAccount.png");
            imageStep1Pic.CSS.Border.Border = "1px solid #cecece";
            imageStep1Pic.CSS.Box.Width = "100%";
            imageStep1Pic.CSS.Box.MaxWidth = "407px";
            imageStep1Pic.CSSUpdate();
            
            OzGPC_Label labelStep2Title = new OzGPC_Label("<b>STEP 2: Click on 'Connected apps & sites'</b>");
            labelStep2Title.CSS.Text.FontSize = "16px";
            labelStep2Title.CSSUpdate();
            OzGPC_Image imageStep2Pic = new OzGPC_Image("Resources/Images/SetGmail/click_ConnectedApps.png");
            imageStep2Pic.CSS.Border.Border = "1px solid #cecece";
            imageStep2Pic.CSS.Box.Width = "100%";
            imageStep2Pic.CSS.Box.MaxWidth = "407px";
            imageStep2Pic.CSSUpdate();

            OzGPC_Label labelStep3Title = new OzGPC_Label("<b>STEP 3: Allow less secure apps</b>");
            labelStep3Title.CSS.Text.FontSize = "16px";
            labelStep3Title.CSSUpdate();
            OzGPC_Image imageStep3Pic = new OzGPC_Image("Resources/Images/SetGmail/allow_apps.png");
            // Only the last screenshot gets a bottom margin, which spaces the guide from whatever
            // follows it.
            imageStep3Pic.CSS.Box.MarginBottom = "12px";
            imageStep3Pic.CSS.Border.Border = "1px solid #cecece";
            imageStep3Pic.CSS.Box.Width = "100%";
            imageStep3Pic.CSS.Box.MaxWidth = "407px";
            imageStep3Pic.CSSUpdate();

            // Controls appear in the order they are added: heading, explanation and login hint,
            // then the title and image for each of steps 1 to 3.
            gpcContainer.Add(labelAssistTitle);
            gpcContainer.Add(labelAssistExp);
            gpcContainer.Add(labelInstructions1);
            gpcContainer.Add(labelStep1Title);
            gpcContainer.Add(imageStep1Pic);
            gpcContainer.Add(labelStep2Title);
            gpcContainer.Add(imageStep2Pic);
            gpcContainer.Add(labelStep3Title);
            gpcContainer.Add(imageStep3Pic);

            return gpcContainer;
        }

        /// <summary>
        /// Each read calls GetHelpGPC, so the form receives a freshly built control tree rather
        /// than a shared instance.
        /// </summary>
        [OzA_Form("Help", Type = typeof(OzGPC_Container), Label = "", LabelPosition = OzA.LabelPosition.After, 
            Order = 1001, CSSStyle = "width: 100%; max-width: 407px;", TabPage = "Help")]
        public OzGPC Help
        {
            get
            {
                return GetHelpGPC();
            }
        }

        /// <summary>
        /// base() runs first, and then the Gmail configuration replaces any Config the base set, so
        /// the cast in ConfigOfConnection succeeds.
        /// </summary>
        public OzC_EmailClient_Gmail():base()
        {
            Config = new OzConf_C_SmtpClient_Gmail();
        }

        public OzC_EmailClient_Gmail(OzConf_C_SmtpClient_Gmail config):base()
        {
            Config = config;
        }

        /// <summary>
        /// Supplies the Gmail configuration type when a default is needed, which keeps Config
        /// castable in ConfigOfConnection.
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_C_SmtpClient_Gmail();
        }

        /// <summary>
        /// Typed view of Config. The cast throws InvalidCastException if Config holds any other
        /// configuration type, and the constructors and CreateDefaultConfig here store only the
        /// Gmail type.
        /// </summary>
        public OzConf_C_SmtpClient_Gmail ConfigOfConnection
        {
            get { return (OzConf_C_SmtpClient_Gmail)Config; }
        }

        public override OzGPC GetTestGPC()
        {
            return new OzGPC_Email_Test(this);
        }

        /// <summary>
        /// These four read-only properties fill the Connection section of the details table, and
        /// all of them read through ConfigOfConnection.
        /// </summary>
        [OzA_Details_ControlTable("Username", Name = "Username", Section = "Connection")]
        public string Username
        {
            get { return ConfigOfConnection.Username; }
        }

        /// <summary>
        /// Joins host and port with a colon: for example, host mail.example and port 465 give
        /// mail.example:465.
        /// </summary>
        [OzA_Details_ControlTable("Host", Name = "Host", Section = "Connection")]
        public string Host
        {
            get { return ConfigOfConnection.SMTPServer.Host + ":" + ConfigOfConnection.SMTPServer.Port; }
        }

        /// <summary>
        /// Security and Authentication pass their enum values to OzA_NiceTypeName.Get, the
        /// attribute type that gives enum members their display names elsewhere in these files.
        /// </summary>
        [OzA_Details_ControlTable("Security", Name = "Security", Section = "Connection")]
        public string Security
        {
            get { return OzA_NiceTypeName.Get(ConfigOfConnection.SMTPServer.Security); }
        }

        [OzA_Details_ControlTable("Authentication", Name = "Authentication", Section = "Connection")]
        public string Authentication
        {
            get { return OzA_NiceTypeName.Get(ConfigOfConnection.SMTPServer.Authentication); }
        }
    }
}
