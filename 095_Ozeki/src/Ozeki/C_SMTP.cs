/*
 * Defines the SMTP e-mail client connection and a Test button for checking an SMTP configuration.
 * The connection reads its settings through an SMTP configuration object, and its endpoint name is
 * the server's host and port. GetTestGPC binds the OzGPC_Email_Test panel to the connection. The
 * button builds a temporary client from a configuration, starts it, and sends a fixed "Hello
 * world!" message to the sender's own address. It then reports the outcome by running
 * emailpreviewfunction in the page with a base64-encoded HTML summary.
 */
using Ozeki.Common;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzC_EmailClient_SMTP", Namespace = "Ozeki")]
    [KnownType(typeof(OzConf_C_EmailClient_SMTP))]
    [OzA_NiceTypeName("SMTP client", ShortName = "SMTP")]
    [OzA_Description("Connect to an E-mail server using SMTP. You can send e-mails through this connection to multiple recipients.", Order = 70, DescriptionTitle = "E-mail clients")]
    [OzA_Icon("oz-emailclient-smtp.svg", Mini16x16 = "email@_TypeIcon.svg")]
    [OzA_FormHeader(DescriptionLabel = "Please enter the E-mail (SMTP) connection details to send E-mails.", GroupBoxWidth = "500px")]

    public class OzC_EmailClient_SMTP : OzC_EmailClient, IOzSMSNetConnection, IOzMonitored
    {
        protected override void CreateDefaultConfig()
        {
            this.Config = new OzConf_C_EmailClient_SMTPTest();
        }

        /// <summary>
        /// Typed view of Config that hides the base property; the form shows it on the General tab.
        /// </summary>
        [OzA_Form("Config", TabPage = "General")]
        public new OzConf_C_EmailClient_SMTP  ConfigOfConnection => (OzConf_C_EmailClient_SMTP)Config;



        public OzC_EmailClient_SMTP() { }
        public OzC_EmailClient_SMTP(OzConf_C_EmailClient_SMTP config)
        {

            Config = config;
        }
        public override OzGPC GetTestGPC()
        {
            return new OzGPC_Email_Test(this);

        }
        [OzA_Details_ControlTable("Host", Section = "Connection", Name = "SMTP Host")]
        public string Host
        {
            get
            {
                // Joins host and port, e.g. host "mailhost" with port 25 gives "mailhost:25";
                // EndpointName returns the same text.
                return ConfigOfConnection.SMTPServer.Host + ":" + ConfigOfConnection.SMTPServer.Port.ToString();
            }
        }

        public override string EndpointName { get => Host; }
    }
    /// <summary>
    /// Test button for an SMTP configuration; the configuration must be given through the second
    /// constructor, since CallOnClick reads it.
    /// </summary>
    public class OzGPC_EmailTestButton : OzGPC_Submit
    {
        /// <summary>
        /// Set by CallOnClick and read by getContentBody, which shows it as both From and To, so it
        /// must be assigned before the summary is built.
        /// </summary>
        private string _emailAddress;
        private OzConf_C_EmailClient_SMTP _emailConfig;
        protected override List<OzHtmlHead> HeadElements()
        {
            var list = base.HeadElements();
            list.Add(new OzHtmlHead_Script("Input.js"));
            list.Add(new OzHtmlHead_CSS("simplealerts.css"));
            return list;
        }
        public OzGPC_EmailTestButton() : base("Test")
        {
            Class = "OzBlueControlButton OzControlButton";
        }
        public OzGPC_EmailTestButton(OzConf_C_EmailClient_SMTP emailconfig) : this()
        {
            _emailConfig = emailconfig;
        }
        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {

            try
            {
                var client = new OzC_EmailClient_SMTP(_emailConfig);
                // The temporary client logs to the same log source as the configuration, so test
                // results appear next to that connection's log entries.
                client.M.LogSource = _emailConfig.M.LogSource;
                client.Start();
                var form = new OzFormFactory().Create(client);
                form.ModifySubmit(e);
                // The test mail goes to the sender itself: FromEmail if set, otherwise the SMTP
                // user name, e.g. an empty FromEmail with user name "tester" sends to "tester".
                _emailAddress = string.IsNullOrEmpty(_emailConfig.AddressFrom.FromEmail) ? _emailConfig.SMTPServer.Username : _emailConfig.AddressFrom.FromEmail;
                var testEmail = new OzEmailMessageWithTo() { To = _emailAddress, Subject = "Test email", MessageText = "Hello world!" };
                bool isresult = client.Send(testEmail, out string errorMessage);
                // The HTML is base64-encoded because it is placed inside a single-quoted
                // JavaScript string, and the base64 alphabet has no quotes or line breaks that
                // could end that string.
                e.Response.ExecuteInCurrentResponse("emailpreviewfunction('" + getContentBody(isresult, errorMessage) + "', 'Testing')");
                form.Dispose();
            }
            catch (Exception ex)
            {
                // An exception from building, starting or sending is reported through the same
                // preview call, with its message.
                e.Response.ExecuteInCurrentResponse("emailpreviewfunction('" + getContentBody(false, ex.Message) + "', 'Testing')");

            }
            return base.CallOnClick(e);
        }
        /// <summary>
        /// Builds the result summary: a header, a table of From, To, Subject and Message, then a
        /// result row with a green or red image and the text; the message box repeats the fixed
        /// "Hello world!" text that CallOnClick sends.
        /// </summary>
        private string getContentBody(bool isresult, string errorMessage)
        {
            string image = isresult ? "green_connected.png" : "red_disconnected.png";
            string result = isresult ? "Success." : "Error occured during test. " + errorMessage;
            var list = new OzGPC_List()
            {
                ItemDistance = "5px"
            };
            list.CSS.Box.MarginLeft = "20px";
            list.CSSUpdate();
            var label_header = new OzGPC_Label("Sending test email.", "14px");
            label_header.CSS.Box.Margin = "auto";
            label_header.CSS.Box.MarginBottom = "5px";
            label_header.CSSUpdate();
            var messageBox = new OzGPC_TextAreaReadyonly("", "Hello world!", "", 6, 35, 135, true);
            messageBox.CSS.Basic.Resize = BasicUIResize.None;
            messageBox.CSS.Box.Height = "30px";
            messageBox.CSSUpdate();
            var img = new OzGPC_Image(image);
            img.CSS.Box.Height = "15px";
            img.CSSUpdate();
            var resultList = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" };
            resultList.AddItems(new OzGPC_Label("Result:", true), img, new OzGPC_Label(result));
            var table = new OzGPC_Table();
            var row1 = new OzGPC_TableRow();
            row1.AddTableData(new OzGPC_Label("From:", true), TextAlign.Right);
            row1.AddTableData(new OzGPC_Label(_emailAddress));
            var row2 = new OzGPC_TableRow();
            row2.AddTableData(new OzGPC_Label("To:", true), TextAlign.Right);
            row2.AddTableData(new OzGPC_Label(_emailAddress));
            var row3 = new OzGPC_TableRow();
            row3.AddTableData(new OzGPC_Label("Subject:", true), TextAlign.Right);
            row3.AddTableData(new OzGPC_Label("Test email"));
            var row4 = new OzGPC_TableRow();
            row4.AddTableData(new OzGPC_Label("Message:", true), 1).VerticalAlign(BoxVerticalAlign.Top);
            row4.AddTableData(messageBox, 1);
            table.AddRow(row1);
            table.AddRow(row2);
            table.AddRow(row3);
            table.AddRow(row4);
            list.AddItems(label_header, table, resultList);
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(list.GetHTML()));
        }
    }
}
