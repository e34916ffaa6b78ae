/*
 * Chat connection that answers text commands and injects messages into the delivery engine. In
 * tries the help handler first. If the connection has the subscribers power, it then tries the
 * subscription handler, and after that the config command, which replies with the configuration
 * form as plain text. Anything else returns Unknown. The outgoing helpers stamp the sending
 * connection and station, fill a default recipient from OzConf_C_Chat.ToAddressOutgoing, turn off
 * reports and hand the message to Msg.Out. The file also declares an e-mail messaging connection
 * that logs to file.
 */
using System;
using System.Text;
using System.IO;

using System.Runtime.Serialization;

#nullable enable
namespace Ozeki
{
 [Serializable]
 [DataContract(Name = "OzC_Chat", Namespace = "Ozeki")]
 [OzA_NiceTypeName("Chat connection", ShortName = "Chat")]
 [OzA_Description("This is a Chat API connection.")]
 [OzA_Icon(@"ChatClient_top_menu.png")]
 public class OzC_Chat:OzC, IOzMH_Help, IOzMH_SubscriptionHandler
 {
        public const string MSG_Read = "read";
        /// <summary>
        /// Typed view of Config. The cast throws if Config holds some other configuration type,
        /// which is why CreateDefaultConfig installs an OzConf_C_Chat.
        /// </summary>
        public OzConf_C_Chat Conf_C_Chat
        {
            get
            {
                return (OzConf_C_Chat)this.Config;
            }
            set
            {
                this.Config = value;
            }
        }

        protected override void CreateDefaultConfig()
        {
            this.Config = new OzConf_C_Chat();
        }

        /// <summary>
        /// Returns without doing anything when the subscribers power is absent, so callers need not
        /// check for it first.
        /// </summary>
        protected void SubscribeForResponse(OzMessage m)
        {
            if (!this.PowerHost.HasPower<OzPowerSubscribers>())
            {
                return;
            }
            this.PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.Subscribe(m, false);
        }

        public void Out_ToEngine(string str)
        {
            OzMessage m = new OzMessage();
            // str must not be null. The text becomes a fresh message that goes through the same
            // address lookup as caller-built messages.
            m.Text = str.ToString();
            this.Out_ToEngine_AddressLookup(m);
        }

        public void Out_ToEngine(OzMessage msg)
        {
            this.Out_ToEngine_AddressLookup(msg);
        }
        private void Out_ToEngine_AddressLookup(OzMessage m)
        {
            string toaddr;
            // A missing setting becomes an empty string, so ToAddress is never set to null here.
            toaddr = this.Conf_C_Chat.ToAddressOutgoing ?? "";
            m.FromConnection = this.ID;
            // "%" is treated like an empty sender station. Both are replaced with this computer's
            // station ID.
            if (string.IsNullOrEmpty(m.FromStation) || m.FromStation == "%")
            {
                m.FromStation = OzFeatureMyComputer.StationID;
            }
            // When no target connection is given, both ToConnection and ToStation are reset to
            // empty together.
            if (string.IsNullOrEmpty(m.ToConnection))
            {
                m.ToConnection = "";
                m.ToStation = "";
            }
            // The configured default applies only when the caller left ToAddress empty. An
            // explicit address always wins.
            if (string.IsNullOrEmpty(m.ToAddress))
            {
                m.ToAddress = toaddr;
            }
            // Every message sent through these helpers goes out with submit and delivery reports
            // switched off.
            m.IsSubmitReportRequested = false;
            m.IsDeliveryReportRequested = false;
            this.Msg.Out(m);
        }

        /// <summary>
        /// Sends content back toward the connection that routed the task. The message text is the
        /// HTML with tags stripped. The original HTML travels in the HtmlBody tag, and the original
        /// sender's address travels in the To tag.
        /// </summary>
        protected void Out_ToEngine(OzMessageDeliveryTask task, string messageContent)
        {
            string connectionId = task.RoutingResult.FromConnectionID;
            OzMessage messageOut = new OzMessage(this.ID, this.ID, connectionId, connectionId, CyneTraStrings.HTMLRemoveTags(messageContent));
            messageOut.Tags.AddTag("HtmlBody", messageContent);
            messageOut.Tags.AddTag("To", task.Message.FromAddress);
            this.Msg.Out(messageOut);
        }

     



        /// <summary>
        /// Renders the configuration form page and takes its body before the form is disposed, so
        /// the returned string stays valid.
        /// </summary>
        private string createConfigFormHTML()
         {
            OzFormFactory_DropMsgBox c = new OzFormFactory_DropMsgBox("Configuration", "Configuration complated", "", "");
            OzGPC_GForm gFor = c.Create(Config, null, null);
            gFor.ActionType = OzGPC_GForm.OzGFormActionType.Modify;
            OzHttpRespPage r = gFor.Index();
            gFor.Dispose();
            return r.Body;
        }

        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            string msgtxt = task.Message.Text;
            // Help commands are checked first, so they take precedence over subscription and
            // config commands.
            OzProcResult result = OzMH_Help.In(this, msgtxt, task.Message);
            if (result == OzProcResult.Processed)
                return OzProcResult.Processed;
            if (PowerHost.HasPower<OzPowerSubscribers>())
            {
                result = OzMH_SubscriptionHandler.In(this, task);
                if (result == OzProcResult.Processed)
                    return OzProcResult.Processed;
            }
            // config form
            if (msgtxt.ToLower() == MSG_Config)
            {
                // Tags are stripped because the reply goes back as chat text, not as a page.
                string config = CyneTraStrings.HTMLRemoveTags(createConfigFormHTML());
                Msg.Reply(task.Message, config);
                return OzProcResult.Processed;
            }
            // Unknown tells the caller this connection did not handle the message.
            return OzProcResult.Unknown;
        }

        /// <summary>
        /// Subscription commands appear in the help only when the subscribers power is present,
        /// matching what In accepts.
        /// </summary>
        public virtual string GetHelpMsg()
        {

            StringBuilder sb = new StringBuilder("Available commands:<BR>\r\n" +
                "-----------------------------<BR>\r\n" +
                "<B>help</B><BR>\r\n");

            if (PowerHost.HasPower<OzPowerSubscribers>())
            {
                sb.Append(OzMH_SubscriptionHandler.GetHelp());
            }
            return sb.ToString();
        }

    }

    [Serializable]
    [OzA_NiceTypeName("E-mail client connection", ShortName = "E-mail")]
    [OzA_Description("Create an e-mail network connections.")]
    [OzA_Icon(@"OzEmailClient.svg")]
    [DataContract(Name = "OzC_Messaging_Email", Namespace = "Ozeki")]
    public class OzC_Messaging_Email : OzC_Messaging
    {
        /// <summary>
        /// The connection's description in the connection list; the e-mail clients show their server.
        /// </summary>
        public virtual OzGPC Description => null;

        protected override bool IsLogToFile()
        {
            // E-mail connections always write their log to file.
            return true;
        }
    }

}
