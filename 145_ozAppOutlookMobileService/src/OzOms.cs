/*
 * Implements a WCF service contract with four SOAP operations in the OMS namespace, each taking
 * and returning XML as a string. A single instance handles all calls. It is built from the SMS
 * server API and the settings hashtable from Main.GetFormWithSettings, so it sees the settings
 * that were in force when the host started. GetServiceInfo reports the configured name, address
 * and limits. GetUserInfo and DeliverXms check credentials against the configured username and
 * password, and DeliverXms turns each recipient and message pair into an SMS. On an exception,
 * each operation logs it and returns an empty string.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.ServiceModel;
using System.Collections;
using ozApplicationAPI;

namespace ozAppOutlookMobileService
{
	/// <summary>
	/// UseSynchronizationContext = false lets calls run on WCF threads instead of being marshalled
	/// to a UI thread's synchronization context.
	/// </summary>
	[ServiceContract(Namespace = "http://schemas.microsoft.com/office/Outlook/2006/OMS")]
	[ServiceBehavior(Name = "ozOMS",
                     Namespace = "http://schemas.microsoft.com/office/Outlook/2006/OMS",
                     InstanceContextMode = InstanceContextMode.Single,
                     UseSynchronizationContext = false)]
    class OzOms
    {
        /// <summary>
        /// Settings snapshot keyed by control name, including the derived tbMaxLength2b.
        /// </summary>
        private Hashtable settings;

        public OzOms(IApplication smsServer, Hashtable settings)
        {
            this.smsServer = smsServer;
            this.settings = settings;
        }

        /// <summary>
        /// Drops the references. The Log methods check smsServer for null because of this.
        /// </summary>
        ~OzOms()
        {
            this.smsServer = null;
            this.settings = null;
        }

        [OperationContract(Action = "http://schemas.microsoft.com/office/Outlook/2006/OMS/GetServiceInfo")]
        public string GetServiceInfo()
        {
            string serviceInfo = string.Empty;
            try
            {
                StringBuilder xml = new StringBuilder();
                xml.Append(@"<?xml version=""1.0"" encoding=""utf-16""?>");
                xml.Append(@"<serviceInfo xmlns=""http://schemas.microsoft.com/office/Outlook/2006/OMS"">");
                xml.Append(@" <serviceProvider>{0}</serviceProvider>");
                xml.Append(@" <serviceUri>{1}</serviceUri>");
                xml.Append(@" <signUpPage>{1}</signUpPage>");
                xml.Append(@" <localName>{0}</localName>");
                xml.Append(@" <englishName>{0}</englishName>");
                xml.Append(@" <authenticationType>Other</authenticationType>");
                xml.Append(@" <supportedService>");
                xml.Append(@"  <SMS_SENDER maxRecipientsPerMessage=""{2}"" maxMessagesPerSend=""{3}"" maxSbcsPerMessage=""{4}"" maxDbcsPerMessage=""{5}"" />");
                xml.Append(@" </supportedService>");
                xml.Append(@"</serviceInfo>" + "\n");
                
                // {0} fills the provider and both name elements, and {1} fills the service and
                // sign-up URIs. For example, a length of "140" gives maxSbcsPerMessage and
                // maxDbcsPerMessage both "140", while a non-numeric length gives the second one
                // "70".
                serviceInfo = String.Format(xml.ToString(), settings["tbServiceName"], settings["tbServiceAddress"], settings["tbMaxRecipients"], settings["tbMaxMessages"], settings["tbMaxLength"], settings["tbMaxLength2b"]);
                LogLow(String.Format("GetServiceInfoResponse: {0}", serviceInfo));
            }
            catch (Exception ex)
            {
                Log(String.Format("Exception @ GetServiceInfoResponse: {0}", ex.Message));
                LogLow(String.Format("StackTrace @ GetServiceInfoResponse: {0}", ex.StackTrace));
            }

            return serviceInfo;
        }

        [OperationContract(Action = "http://schemas.microsoft.com/office/Outlook/2006/OMS/GetUserInfo")]
        public string GetUserInfo(string xmsUser)
        {
            string userInfo = string.Empty;

            try
            {
                StringBuilder xml = new StringBuilder();
                xml.Append(@"<?xml version=""1.0"" encoding=""utf-16""?>");
                xml.Append(@"<userInfo xmlns=""http://schemas.microsoft.com/office/Outlook/2006/OMS"">");
                xml.Append(@" <replyPhone></replyPhone>");
                xml.Append(@" <smtpAddress></smtpAddress>");
                xml.Append(@" <error code=""{0}""{1}/>");
                xml.Append(@"</userInfo>");

                // The user element XML and the configured credentials go to User. IsValidUser then
                // picks the error code "ok" or "invalidUser" with failure severity.
                User u = new User(xmsUser, settings["tbUsername"].ToString(), settings["tbPassword"].ToString());
                userInfo = u.IsValidUser() ?
                    String.Format(xml.ToString(), "ok", "") :
                    String.Format(xml.ToString(), "invalidUser", @" severity=""failure""");

                // The received XML is logged with its password masked.
                LogLow(String.Format("GetUserInfoReceived: {0}", HidePassword(xmsUser)));
                LogLow(String.Format("GetUserInfoResponse: {0}", userInfo));
            }
            catch (Exception ex)
            {
                Log(String.Format("Exception @ GetUserInfo: {0}", ex.Message));
                LogLow(String.Format("StackTrace @ GetUserInfo: {0}", ex.StackTrace));
            }

            return userInfo;
        }

        [OperationContract(Action = "http://schemas.microsoft.com/office/Outlook/2006/OMS/DeliverXms")]
        public string DeliverXms(string xmsData)
        {
            string response = string.Empty;

            try
            {
                // Parse XMS
                Message xms = new Message(xmsData);

                // Build response to server
                StringBuilder xml = new StringBuilder();
            
                xml.Append(@"<?xml version=""1.0"" encoding=""utf-16""?> ");
                xml.Append(@"<xmsResponse xmlns=""http://schemas.microsoft.com/office/Outlook/2006/OMS"">");
                xml.Append(@" <error code=""{0}""{1}/>");
                xml.Append(@"</xmsResponse>");

                // Validate user
                User u = new User(xms.UserId, xms.Password, settings["tbUsername"].ToString(), settings["tbPassword"].ToString());
                // Valid credentials send recipients times messages SMS, recipient by recipient.
                // For example, 2 recipients and 3 content elements give 6 SendMessage calls. If
                // one call throws, earlier messages have already been sent and the response stays
                // empty.
                if (u.IsValidUser())
                {
                    foreach (string phone in xms.Recipients)
                    {
                        foreach (string msg in xms.Messages)
                        {
                            OzApplicationSMS sms = new OzApplicationSMS {
                                Receiver     = phone,
                                Sender       = xms.ReplyPhone,
                                MessageData  = msg
                            };
                            smsServer.SendMessage(sms);
                        }
                    }

                    response = String.Format(xml.ToString(), "ok", "");
                }
                else
                {
                    response = String.Format(xml.ToString(), "invalidUser", @" severity=""failure""");
                }

                LogLow(String.Format("DeliverXmsReceived: {0}", HidePassword(xmsData)));
                LogLow(String.Format("DeliverXmsResponse: {0}", response));
            }
            catch (Exception ex)
            {
                Log(String.Format("Exception @ DeliverXms: {0}", ex.Message));
                LogLow(String.Format("StackTrace @ DeliverXms: {0}", ex.StackTrace));
            }

            return response;
        }

        [OperationContract(Action = "http://schemas.microsoft.com/office/Outlook/2006/OMS/SendXms")]
        public string SendXms(string xmsData)
        {
            // Both actions share the same handling and response.
            return DeliverXms(xmsData);
        }
        
        private static string HidePassword(string xmsText)
        {
            // Masks every password element's content, non-greedily, across lines and in any letter
            // case. For example, "<password>abc</password>" becomes "<password>***</password>",
            // and null becomes "".
            return Regex.Replace(xmsText ?? "", "<password>.*?</password>", "<password>***</password>",
                                 RegexOptions.Singleline | RegexOptions.IgnoreCase);
        }

        private void Log(string message)
        {
            if (this.smsServer != null && this.smsServer.CanLogMsgs)
            {
                this.smsServer.Log(message);
            }
        }

        private void LogLow(string message)
        {
            if (this.smsServer != null && this.smsServer.CanLogComm)
            {
                this.smsServer.Log(message);
            }
        }

        /// <summary>
        /// Set in the constructor and cleared by the finalizer.
        /// </summary>
        private IApplication smsServer;
    }
}
