/*
 * Builds the Gmail setup instructions and a Gmail sending client whose settings come from a
 * Gmail-specific SMTP config. OzGPC_Gmail_Help assembles its headings and screenshots in its
 * constructor, and the client points to it through its OzA_Help attribute. The client also builds
 * a separate, more tightly styled guide in GetHelpGPC, which the Help form property calls on every
 * read. The constructors and CreateDefaultConfig put an OzConf_C_SmtpClient_Gmail into Config.
 * ConfigOfConnection casts Config back to that type, and the Username, Host, Security and
 * Authentication detail rows read their values through it.
 */
using System;
using System.Runtime.Serialization;
using System.Net.Mail;
using Ozeki;

namespace Ozeki {
    #region OzGPC_Gmail_Help
    /// <summary>
    /// Shows the Gmail help.
    /// </summary>
    public class OzGPC_Gmail_Help : OzGPC_List {
        /// <summary>
        /// Creates a new GPC instance of OzGPC_Gmail_Help.
        /// </summary>
        public OzGPC_Gmail_Help() {
            //
            // header
            OzGPC_Label label1 = new OzGPC_Label("<h1>Setting up your Gmail for Ozeki Dialer</h1>", OzGPC_Label.ContentMode.Html);

            //
            // text
            OzGPC_Label label2 = new OzGPC_Label("<p align=justify><b>To setup Google Mail for outgoing messages, you " +
                "need to login to your Gmail account and perform the following steps.</b></p>",
                OzGPC_Label.ContentMode.Html);
            // The CSS values are set first and CSSUpdate is called afterwards, the same order used
            // for every styled element in this file. Any new style assignment must go before the
            // CSSUpdate call.
            label2.CSS.Text.FontSize = "1.5em";
            label2.CSSUpdate();

            //
            // step 1 header
            OzGPC_Label label3 = new OzGPC_Label("<h2>Step 1: Click on 'My account'</h2>",
                OzGPC_Label.ContentMode.Html);

            //
            // step 1 image 1
            OzGPC_Image image1 = new OzGPC_Image("Resources/Images/SetGmail/click_MyAccount.png");

            //
            // step 2 header
            OzGPC_Label label4 = new OzGPC_Label("<h2>Step 2: Choose 'Connected apps and sites'</h2>",
                OzGPC_Label.ContentMode.Html);

            //
            // step 2 image 2
            OzGPC_Image image2 = new OzGPC_Image("Resources/Images/SetGmail/click_ConnectedApps.png");

            //
            // step 3 header
            OzGPC_Label label5 = new OzGPC_Label("<h2>Step 3: Turn 'Allow less secure apps' ON</h2>",
                OzGPC_Label.ContentMode.Html);

            //
            // step 3 image 3
            OzGPC_Image image3 = new OzGPC_Image("Resources/Images/SetGmail/allow_apps.png");
            // Only the last screenshot gets a 12px bottom margin, which leaves space below the end
            // of the guide.
            image3.CSS.Box.MarginBottom = "12px";
            image3.CSSUpdate();

            // add
            Add(label1);
            // The order of these Add calls is the display order: the header and intro come first,
            // then each step heading followed directly by its screenshot.
            Add(label2);
            Add(label3);
            Add(image1);
            Add(label4);
            Add(image2);
            Add(label5);
            Add(image3);
        }
    }
    #endregion

    #region OzC_EmailClient_Gmail
    /// <summary>
    /// The Gmail e-mail client.
    /// </summary>
    [OzA_Help(typeof(OzGPC_Gmail_Help))]
    [OzA_Icon("oz-emailclient-gmail.svg", Mini16x16="OzEmailClient_GmailMini.svg" )]
    [OzA_NiceTypeName("Gmail client", ShortName="Gmail")]
    [OzA_Description("This is an E-mail connection for Gmail. You can send e-mails through this connection to multiple recipients.", 
        DescriptionTitle="E-mail clients", Order=73)]
    [OzA_FormHeader(DescriptionLabel="Please enter your E-mail details for sending E-mail messages via Gmail.", GroupBoxWidth="500px")]
    [KnownType(typeof(OzConf_C_SmtpClient_Gmail))]
    [DataContract(Name="OzC_EmailClient_Gmail", Namespace="Ozeki")]
    public class OzC_EmailClient_Gmail : OzC_EmailClient, IOzSMSNetConnection, IOzMonitored {

        #region OzC Implementation

        /// <summary>
        /// Gets the system provider help GPC.
        /// </summary>
        /// <returns>GPC</returns>
        public override OzGPC GetHelpGPC() {
            // A new list is created on each call, so the panels built by separate calls share no
            // state.
            OzGPC_List list = new OzGPC_List();

            //
            // header
            OzGPC_Label label1 = new OzGPC_Label("<b>Setting up Google Mail for Ozeki</b>", OzGPC_Label.ContentMode.Html);

            //
            // text
            OzGPC_Label label2 = new OzGPC_Label("This guide gives instructions on how to setup Google Mail for outgoing messages.");

            //
            // login
            OzGPC_Label label3 = new OzGPC_Label("Please <b>login to gmail.com</b> and perform the following steps:",
                OzGPC_Label.ContentMode.Html);

            //
            // header
            OzGPC_Label label4 = new OzGPC_Label("<b>STEP 1: Click on 'My account'</b>", OzGPC_Label.ContentMode.Html);
            // All three step headings use 16px, so they stand out from the plain-text intro lines.
            label4.CSS.Text.FontSize = "16px";
            label4.CSSUpdate();
			
			//
            // image
            OzGPC_Image image1 = new OzGPC_Image("Resources/Images/SetGmail/click_MyAccount.png");
			// Each screenshot has a light grey border and 100% width, capped at 407px. This cap
			// matches the max-width in the CSSStyle of the Help property's OzA_Form attribute, so
			// an image shrinks with a narrow panel but never grows past the panel's maximum.
			image1.CSS.Border.Border="1px solid #cecece";
            image1.CSS.Box.Width="100%";
            image1.CSS.Box.MaxWidth="407px";
            image1.CSSUpdate();

            //
            // header
            OzGPC_Label label5 = new OzGPC_Label("<b>STEP 2: Click on 'Connected apps & sites'</b>", OzGPC_Label.ContentMode.Html);
            label5.CSS.Text.FontSize = "16px";
            label5.CSSUpdate();

            //
            // image
            OzGPC_Image image2 = new OzGPC_Image("Resources/Images/SetGmail/click_ConnectedApps.png");
			image2.CSS.Border.Border="1px solid #cecece";
            image2.CSS.Box.Width="100%";
            image2.CSS.Box.MaxWidth="407px";
            image2.CSSUpdate();

            //
            // header
            OzGPC_Label label6 = new OzGPC_Label("<b>STEP 3: Allow less secure apps</b>", OzGPC_Label.ContentMode.Html);
            label6.CSS.Text.FontSize = "16px";
            label6.CSSUpdate();

            //
            // image
            OzGPC_Image image3 = new OzGPC_Image("Resources/Images/SetGmail/allow_apps.png");
            // This screenshot gets the same border and width rules as the other two, plus a bottom
            // margin, because it is the last element in the list.
            image3.CSS.Box.MarginBottom = "12px";
			image3.CSS.Border.Border="1px solid #cecece";
            image3.CSS.Box.Width="100%";
            image3.CSS.Box.MaxWidth="407px";
            image3.CSSUpdate();

            //
            // add
            list.Add(label1);
            // Each step heading is added right before its own screenshot. If the order changes,
            // images will appear under the wrong step.
            list.Add(label2);
            list.Add(label3);
            list.Add(label4);
            list.Add(image1);
            list.Add(label5);
            list.Add(image2);
            list.Add(label6);
            list.Add(image3);

            //
            // return
            return list;
        }

        /// <summary>
        /// Gets the help GPC.
        /// </summary>
        /// <value>GPC of the help</value>
        [OzA_Form("Help", Type=typeof(OzGPC_Container), Label="", LabelPosition= OzA.LabelPosition.Before, 
            Order=1001, CSSStyle="width: 100%; max-width: 407px;",  TabPage="Help")]
        public OzGPC Help { 
            // Nothing is cached here: every read of Help runs GetHelpGPC again and returns a new
            // panel tree.
            get { return GetHelpGPC(); }
        }
        #endregion

        #region Construct / Free

        /// <summary>
        /// Constructs a new OzC_EmailClient_Gmail instance, using default parameters.
        /// </summary>
        public OzC_EmailClient_Gmail() :
            base() {
                // The base constructor runs first. The Gmail-specific config is assigned
                // afterwards, so the ConfigOfConnection cast works on a default-constructed
                // client.
                Config = new OzConf_C_SmtpClient_Gmail();
        }

        /// <summary>
        /// Constructs a new OzC_EmailClient_Gmail instance, using the Config specified.
        /// </summary>
        /// <param name="config">OzConf_C_SmtpClient_Gmail config</param>
        public OzC_EmailClient_Gmail(OzConf_C_SmtpClient_Gmail config) : 
            base() {
            // The given config is stored without a null check. If it is null, ConfigOfConnection
            // returns null and the detail getters below throw when they read its members.
            Config = config;
        }

        #endregion

        #region OzC_EmailClient Implementation

        /// <summary>
        /// Create Default Config
        /// </summary>
        protected override void CreateDefaultConfig() {
            // The replacement must be the Gmail config type. A config of any other type would make
            // the cast in ConfigOfConnection throw InvalidCastException.
            Config = new OzConf_C_SmtpClient_Gmail();
        }

        /// <summary>
        /// Gets the ConfigOfConnection field.
        /// </summary>		
        /// <value>Config that this ConnectionBase uses.</value>
        [OzA_Form("Config", TabPage = "General")]
        public new OzConf_C_SmtpClient_Gmail ConfigOfConnection {
            // The `new` modifier hides the base member with a strongly typed version. It does an
            // explicit cast, so it fails if Config holds a non-Gmail config.
            get { return (OzConf_C_SmtpClient_Gmail) Config; }
        }
        
        /// <summary>
        /// Gets the test GPC.
        /// </summary>
        /// <value>The e-mail test GPC.</value>
        public override OzGPC GetTestGPC() {
            // The test panel is given this client, so it tests the connection against the client's
            // current config.
            return new OzGPC_Email_Test(this);
        }

        /// <summary>
        /// Gets the username.
        /// </summary>
        /// <value>Username.</value>
        [OzA_Details_ControlTable("Username", Name="Username", Section="Connection")]
        public string Username { 
            // The value is read from the live config on each access, so a config edit shows up
            // without rebuilding the client.
            get { return ConfigOfConnection.Username; }
        }

        /// <summary>
        /// Gets the SMTP server.
        /// </summary>
        /// <value>SMTP server.</value>
        [OzA_Details_ControlTable("Host", Name="Host", Section="Connection")]
        public string Host {
            // The result joins host and port with a colon. For example, host "smtp.gmail.com" and
            // port 587 give "smtp.gmail.com:587".
            get { return ConfigOfConnection.SMTPServer.Host + ":" + ConfigOfConnection.SMTPServer.Port; }
        }

        /// <summary>
        /// Gets the security type.
        /// </summary>
        /// <value>security type.</value>
        [OzA_Details_ControlTable("Security", Name="Security", Section="Connection")]
        public string Security {
            // The security enum value is turned into its OzA_NiceTypeName display text rather than
            // its raw member name.
            get { return OzA_NiceTypeName.Get(ConfigOfConnection.SMTPServer.Security); }
        }

        /// <summary>
        /// Gets the authentication method.
        /// </summary>
        /// <value>Authentication method.</value>
        [OzA_Details_ControlTable("Authentication", Name="Authentication", Section="Connection")]
        public string Authentication {
            // The authentication enum value is converted the same way, to its nice type name for
            // the details table.
            get { return OzA_NiceTypeName.Get(ConfigOfConnection.SMTPServer.Authentication); }
        }

        #endregion

    }
    #endregion

}
