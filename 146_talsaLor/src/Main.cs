/*
 * Forwards each incoming SMS to a WCF service whose URL is kept in a settings file and edited
 * through a menu form. OnInit loads the saved URL, registers the menu item and builds the channel,
 * while OnFormPost saves new settings and rebuilds it. OnMessageReceived sends through the shared
 * channel. Any exception sets fault and drops channelClient, so the next message reconnects before
 * sending.
 */
using System;
using System.Collections;
using System.IO;
using System.ServiceModel;
using ozApplicationAPI;

namespace talsaLor
{
    public class Main : OzApplicationEventsImpl
    {
        /// <summary>
        /// Serves both as the form key for loading and saving the settings file and as the
        /// "formName" entry returned to the host.
        /// </summary>
        private const string ConfigFormName = "talsaLor.SettingsForm";

        /// <summary>
        /// Both paths are set in OnInit, and OnFormPost saves to configFileName, so OnInit must run
        /// before any form post.
        /// </summary>
        private string configDir = "";
        private string configFileName = "";

        public Main() { }

        /// <summary>
        /// Reads the URL under the key "TEXTBHOST". GetString turns a missing entry into "", and
        /// ConnectToWcfService later rejects a null URL.
        /// </summary>
        private void SetConfigData(Hashtable configData)
        {
            serviceUrl = GetString(configData[ "textBHost".ToUpper() ]);
        }

        /// <summary>
        /// A new table is built on every call, so GetFormWithSettings can Add "formName" without a
        /// duplicate-key exception.
        /// </summary>
        private Hashtable GetConfigData()
        {
            return new Hashtable { { "textBHost", serviceUrl } };
        }

        public override void OnInit()
        {
            configDir = SmsServer.GetConfigDir();
            configFileName = configDir + Path.DirectorySeparatorChar + "WCFconfig.txt";
            // Without a saved file, serviceUrl stays null, so ConnectToWcfService logs the
            // missing-parameter warning and returns false.
            if (new FileInfo(configFileName).Exists)
            {
                SmsServer.LoadForm(ConfigFormName, configFileName, out var configData);
                SetConfigData(configData);
            }

            RegisterMenuItems();
            ConnectToWcfService();
        }

        /// <summary>
        /// Hides the General and ServicePeriod tabs. Every other name, including ones not listed,
        /// is shown.
        /// </summary>
        public override bool OnGetConfigFormTabVisibility(string tabName)
        {
            switch (tabName)
            {
                case "General": return false;
                case "ServicePeriod": return false;
                case "Logging": return true;
                case "Advanced": return true;
            }
            return true;
        }

        public override OzApplicationDescription OnGetDescription()
        {
            return new OzApplicationDescription
            {
                ServiceName = "SMS WCF",
                ServiceIcon80X56 = "user_smswcf.gif",
                ServiceDescription = "This is an SMS WCF service allows you to setup a Windows Communication Foundation (WCF) service, and receive SMS messages with it. You may also send reply messages. This option is popular among C#.Net developers." +
                                     "More information is available at: <a href='https://smsgateway.example/index.php?owpn=2669'>https://smsgateway.example/index.php?owpn=2669</a>",
                ServiceDescriptionShort = "An message forwarding application, which forward messages to a WCF service.",
                ServiceGroup = "Incoming SMS message processing and autoresponding services",
                LicenceName = "WCF"
            };
        }

        private void RegisterMenuItems()
        {
            // Register menu item WCF service settings with formhandling enabled
            SmsServer.RegisterMenuItem(name: "WCF service settings", menuItemFormHandleEnabled: true, configurable: true);
        }

        public override object OnMenuItemClick(string menuItemName)
        {
            if (menuItemName == "WCF service settings")
            {
                return GetFormWithSettings();
            }
            return "";
        }

        /// <summary>
        /// Order matters here: save to disk, apply in memory, rebuild the channel with the new URL,
        /// then return the refreshed form.
        /// </summary>
        public override object OnFormPost(Hashtable postData, string menuItemName)
        {
            if (menuItemName == "WCF service settings")
            {
                SmsServer.SaveForm(ConfigFormName, configFileName, postData);
                SetConfigData(postData);
                ConnectToWcfService();
                return GetFormWithSettings();
            }
            return "";
        }

        public Hashtable GetFormWithSettings()
        {
            var t = GetConfigData();
            t.Add("formName", ConfigFormName);
            return t;
        }

        /// <summary>
        /// Set when a send or dispatch throws, and cleared only by a successful
        /// ConnectToWcfService. It makes OnMessageReceived reconnect before the next send.
        /// </summary>
        private bool fault;

        /// <summary>
        /// Copies the SMS fields into an OZmessage, mapping Receiver to Recipient, and calls the
        /// service synchronously. It returns true even when the reply is null. On an exception it
        /// faults and drops the channel, then returns false.
        /// </summary>
        private bool SendMessageToWcf(OzApplicationSMS sms)
        {
            try
            {
                // Create message for WCF service
                OZmessage sendWCFmessage = new OZmessage
                {
                    MessageId = sms.MessageId,
                    Sender = sms.Sender,
                    Recipient = sms.Receiver,
                    MessageData = sms.MessageData,
                    MessageType = sms.MessageType,
                };

                Log(OzAppWcfError.GetErrorMessage(OzAppWcfError.INFO_TRYING_SEND_MESSAGE) + serviceUrl);
                OZmessage receivedWCFmessage = channelClient.OnMessageReceived(sendWCFmessage);
                Log(OzAppWcfError.GetErrorMessage(OzAppWcfError.INFO_MESSAGE_SENT_SUCCESS));

                if (receivedWCFmessage != null)
                {
                    LogLow(OzAppWcfError.GetErrorMessage(OzAppWcfError.INFO_RETURNED_MESSAGE) + receivedWCFmessage.MessageData);
                }
                else
                {
                    LogLow(OzAppWcfError.INFO_RETURNED_MESSAGE.ToString() + "Received null, no data. ");
                }

                return true;
            }
            catch (Exception e)
            {
                fault = true;
                channelClient = null;
                LogLow(OzAppWcfError.GetErrorMessage(OzAppWcfError.ERROR_COULD_NOT_CONNECT) + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Has three cases. A healthy channel sends directly. A faulted state rebuilds and sends
        /// only if the connect succeeds. No channel and no fault means the URL was never accepted,
        /// so it warns and returns false.
        /// </summary>
        public override bool OnMessageReceived(OzApplicationSMS sms)
        {
            try
            {
                if (channelClient != null && !fault)
                {
                    return SendMessageToWcf(sms);
                }
                else if (fault)
                {
                    return ConnectToWcfService() && SendMessageToWcf(sms);
                }
                else
                {
                    Log(OzAppWcfError.GetErrorMessage(OzAppWcfError.WARN_TYPED_MISSED_PARAMETER));
                    return false;
                }
            }
            catch (Exception e)
            {
                fault = true;
                channelClient = null;
                LogLow(OzAppWcfError.GetErrorMessage(OzAppWcfError.ERROR_COULD_NOT_CONNECT) + e.Message);
                return false;
            }
        }

        private string serviceUrl;
        private IWcfServiceForNg channelClient;
        private EndpointAddress address;
        private System.ServiceModel.ChannelFactory<IWcfServiceForNg> factory;
        private WSHttpBinding binding;

        /// <summary>
        /// Builds a fresh binding, factory and channel on each call. A true result means the URI
        /// parsed and the channel was created. Network errors surface later, in SendMessageToWcf.
        /// </summary>
        private bool ConnectToWcfService()
        {
            try
            {
                if (serviceUrl != null && !serviceUrl.Equals("http://"))
                {
                    serviceUrl = serviceUrl.TrimStart(' ');
                    serviceUrl = serviceUrl.TrimEnd('/', ':', '.');

                    // A relative or malformed string makes Uri throw. The catch below returns
                    // false and leaves fault and channelClient unchanged.
                    address = new EndpointAddress(new Uri(serviceUrl));
                    binding = new WSHttpBinding();
                    factory = new System.ServiceModel.ChannelFactory<IWcfServiceForNg>(binding, address);
                    channelClient = factory.CreateChannel();
                    Log(OzAppWcfError.GetErrorMessage(OzAppWcfError.INFO_CONNECTED_TO) + address.Uri);

                    fault = false;
                    return true;
                }
                else
                {
                    Log(OzAppWcfError.GetErrorMessage(OzAppWcfError.WARN_TYPED_MISSED_PARAMETER));
                    return false;
                }
            }
            catch (Exception e)
            {
                LogLow(OzAppWcfError.GetErrorMessage(OzAppWcfError.ERROR_COULD_NOT_CONNECT) + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Message-level entries are written only when the server allows message logging. LogLow
        /// instead follows the communication-logging switch.
        /// </summary>
        private void Log(string message) { if (SmsServer.CanLogMsgs) SmsServer.Log(message); }

        private void LogLow(string message) { if (SmsServer.CanLogComm) SmsServer.Log(message); }

        /// <summary>
        /// Null becomes "". A non-string value makes the cast throw.
        /// </summary>
        private static string GetString(object o)
        {
            var v = (string) o;
            return v != null ? v : "";
        }
    }
}
