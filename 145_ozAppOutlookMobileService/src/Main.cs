/*
 * Hosts a SOAP web service inside the SMS server application and lets an administrator configure
 * it from a settings form. OnInit loads saved values from oms.txt in the server's config
 * directory, registers the settings menu item and starts the host. OnFormPost saves the posted
 * values, applies them and restarts the host. The settings live in seven string fields:
 * SetConfigData fills them from a form hashtable, and GetConfigData turns them back into a
 * hashtable keyed by control name. StartService first calls OnShutdown to close an opened host,
 * then builds a new one around an OzOms instance that gets a snapshot of the settings, so a change
 * only takes effect through a restart.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Windows.Forms;
using System.ServiceModel;
using System.ServiceModel.Description;
using ozApplicationAPI;

namespace ozAppOutlookMobileService
{
	public class Main : OzApplicationEventsImpl
	{
        /// <summary>
        /// Name passed to LoadForm and SaveForm, and returned under "formName" so the settings form
        /// can be identified.
        /// </summary>
        private const string ConfigFormName = "ozAppOutlookMobileService.ConfigForm";

        /// <summary>
        /// Set in OnInit. Empty until then, so saving before OnInit would use a path without a
        /// directory.
        /// </summary>
        private string configDir = "";
        private string configFileName = "";

        /// <summary>
        /// Defaults used until a saved file or a form post replaces them. All values stay strings;
        /// only the message length is parsed, in GetConfigData.
        /// </summary>
        private string serviceAddress = "https://127.0.0.1/";
        private string serviceName    = "Ozeki OMS";
        private string maxRecipients  = "100";
        private string maxMessages    = "20";
        private string maxLength      = "140";
        private string username       = "omsuser";
        private string password       = "omspass";

        /// <summary>
        /// Currently hosted service. It is null until StartService creates one, and is set back to
        /// null when OnShutdown closes an opened host.
        /// </summary>
        private ServiceHost srv = null;
        
        /// <summary>
        /// Reads each value under the upper-case form of its control name, e.g. "TBSERVICEADDRESS".
        /// A missing key becomes "" through GetString, and an empty address later makes new Uri
        /// throw inside StartService, which leaves no host running.
        /// </summary>
        private void SetConfigData(Hashtable configData)
        {
            this.serviceAddress = GetString(configData["tbServiceAddress".ToUpper()]);
            this.serviceName    = GetString(configData["tbServiceName".ToUpper()]);
            this.maxRecipients  = GetString(configData["tbMaxRecipients".ToUpper()]);
            this.maxMessages    = GetString(configData["tbMaxMessages".ToUpper()]);
            this.username       = GetString(configData["tbUsername".ToUpper()]);
            this.password       = GetString(configData["tbPassword".ToUpper()]);
            this.maxLength      = GetString(configData["tbMaxLength".ToUpper()]);
        }

        private Hashtable GetConfigData()
        {
            // Keys keep their mixed-case control names because OzOms reads them in this form, e.g.
            // settings["tbServiceName"].
            Hashtable hConfigData = new Hashtable
            {
                { "tbServiceAddress", this.serviceAddress },
                { "tbServiceName",    this.serviceName    },
                { "tbMaxRecipients",  this.maxRecipients  },
                { "tbMaxMessages",    this.maxMessages    },
                { "tbUsername",       this.username       },
                { "tbPassword",       this.password       },
                { "tbMaxLength",      this.maxLength      }
            };

            int maxLengthInt;
            // Derives the value for the second message-length limit. For example, "140" gives
            // "140", while a non-numeric value such as "" falls back to "70".
            if (!int.TryParse(maxLength, out maxLengthInt))
            {
                maxLengthInt = 70;
            }
            
            hConfigData.Add("tbMaxLength2b", maxLengthInt.ToString());

            return hConfigData;
        }
        
        public override void OnInit()
        {
            this.configDir      = SmsServer.GetConfigDir();
            this.configFileName = this.configDir + Path.DirectorySeparatorChar + "oms.txt";

            FileInfo fiFile = new FileInfo(configFileName);
            // With no saved file, the field defaults stay in effect.
            if (fiFile.Exists)
            {
                Hashtable htData;
                SmsServer.LoadForm(ConfigFormName, configFileName, out htData);
                SetConfigData(htData);
            }
            
            RegisterMenuItems();
            // Runs after loading, so the first host already uses the saved address and limits.
            StartService();  
        }

        /// <summary>
        /// Hides the server's General and ServicePeriod tabs for this application and shows every
        /// other tab.
        /// </summary>
        public override bool OnGetConfigFormTabVisibility(string tabName)
        {
            switch (tabName)
            {
                case "General":       return false;
                case "ServicePeriod": return false;
                case "Logging":       return true;
                case "Advanced":      return true;
                
                default:              return true;
            }
        }
        
        public override OzApplicationDescription OnGetDescription()
        {
            return new OzApplicationDescription {
                ServiceName              = "Outlook Mobile Service user",
                ServiceIcon80X56         = "oms.gif",
                ServiceDescription       = @"Outlook Mobile Service is a feature of Microsoft Office Outlook 2007 that lets you 
        send text messages as well as multimedia messages to a mobile device from  
        Outlook in a manner similar to e-mail messages. If you setup this service, you can provide 
mobile messaging service to Outlook 2007 clients. For more information please visit 
<a href=https://sms-vendor.example/index.php?owpn=2597>https://sms-vendor.example/index.php?owpn=2597</a>",
                
                ServiceDescriptionShort  = "Outlook Mobile Service to send text messages from within Outlook.",
                ServiceGroup             = "Providing SMS service to 3rd party clients",
                LicenceName              = "OMS"
            };
        }
        
        private void RegisterMenuItems()
        {
            SmsServer.RegisterMenuItem("OMS settings", true, true);
        }

        /// <summary>
        /// For the registered settings item, returns the current settings plus formName; any other
        /// item gets an empty string.
        /// </summary>
        public override object OnMenuItemClick(string menuItemName)
        {
            if (menuItemName == "OMS settings")
            {
                return GetFormWithSettings();
            }
            
            return "";
        }

        public override object OnFormPost(Hashtable postData, string menuItemName)
        {
            if (menuItemName == "OMS settings")
            {
                // The posted hashtable is saved as-is and then applied, so the file and the fields
                // hold the same values.
                this.SmsServer.SaveForm(ConfigFormName, this.configFileName, postData);
                SetConfigData(postData);
                // Must follow SetConfigData, because StartService reads the fields and hands OzOms
                // a fresh settings snapshot.
                StartService();
                return GetFormWithSettings();
            }
            return "";
        }

        /// <summary>
        /// Builds a new hashtable on each call, so adding formName never changes earlier snapshots.
        /// OzOms also receives the formName entry.
        /// </summary>
        public Hashtable GetFormWithSettings()
        {
            Hashtable htData = GetConfigData();
            htData.Add("formName", ConfigFormName);

            return htData;
        }

        public override void OnShutdown()
        {
            try
            {
                // Closes the host only when it is Opened. A host in any other state is left alone,
                // and srv keeps referring to it until StartService replaces it.
                if ((srv != null)&&(srv.State == CommunicationState.Opened))
                {
                    srv.Close();
                    srv = null;
                    Log("Service stopped");
                }
            }
            catch(Exception ex)
            {                 
                Log("Exception @ onShutdown(): " + ex.Message);
                LogLow("StackTrace @ onShutdown(): " + ex.StackTrace);
                
                // Walks the whole chain of inner exceptions, logging each message in turn.
                for ( Exception ex1 = ex.InnerException; ex1 != null; ex1 = ex1.InnerException )
                {
                    Log("Inner Exception of the previous Exception: " + ex1.Message);
                }
            }
        }
        
        private void StartService()
        {
            try
            {
                OnShutdown();

                if (!serviceAddress.Equals("https://"))
                {
                    Log(String.Format("Service start: {0}", serviceAddress));

                    Uri adressUrl = new Uri(serviceAddress);

                    // One OzOms object serves every call. ServiceHost only accepts an instance
                    // this way because OzOms declares InstanceContextMode.Single.
                    var omsService = new OzOms(this.SmsServer, GetFormWithSettings());
                    srv = new ServiceHost(omsService, adressUrl);

                    srv.Closed  += new EventHandler(HostClosed);
                    srv.Closing += new EventHandler(HostClosing);
                    srv.Faulted += new EventHandler(HostFaulted);
                    srv.Opened  += new EventHandler(HostOpened);
                    srv.Opening += new EventHandler(HostOpening);

                    // Publishes service metadata over HTTPS GET at the same address as the
                    // endpoint.
                    ServiceMetadataBehavior mdb = new ServiceMetadataBehavior();
                    mdb.HttpsGetEnabled         = true;
                    mdb.HttpsGetUrl             = new Uri(serviceAddress);

                    srv.Description.Behaviors.Add(mdb);

                    // Transport security mode means the basic HTTP endpoint runs over HTTPS.
                    BasicHttpBinding hb =
                        new BasicHttpBinding(BasicHttpSecurityMode.Transport);

                    srv.AddServiceEndpoint(typeof(OzOms), hb, adressUrl);

                    srv.Open();
                }
            }
            catch (Exception ex)
            {
                Log("Exception @ startService(): " + ex.Message);
                LogLow("StackTrace @ startService(): " + ex.StackTrace);
                
                for (Exception ex1 = ex.InnerException; ex1 != null; ex1 = ex1.InnerException)
                {
                    Log("Inner Exception of the previous Exception: " + ex1.Message);
                }
            }
        }

        private void HostClosed(object sender, EventArgs e)
        {
            LogLow("Host closed.");
        }
        
        private void HostClosing(object sender, EventArgs e)
        {
            LogLow("Host closing...");
        }

        private void HostFaulted(object sender, EventArgs e)
        {
            LogLow("Host faulted.");
        }

        private void HostOpened(object sender, EventArgs e)
        {
            LogLow("Host opened:");
            
            // Logs each endpoint's listen URI and then the host state, so the actual address shows
            // up in the communication log.
            foreach (ServiceEndpoint se in srv.Description.Endpoints)
            {
                LogLow(se.ListenUri.ToString());
            }

            LogLow(srv.State.ToString());
        }

        private void HostOpening(object sender, EventArgs e)
        {
            LogLow("Host opening...");
        }

        /// <summary>
        /// Writes to the server log only when message logging is enabled. LogLow writes to the same
        /// log, but depends on the communication-logging switch.
        /// </summary>
        private void Log(string message)
        {
            if (this.SmsServer.CanLogMsgs)
            {
                this.SmsServer.Log(message);
            }
        }

        private void LogLow(string message)
        {
            if (this.SmsServer.CanLogComm)
            {
                this.SmsServer.Log(message);
            }
        }
        
        /// <summary>
        /// Turns a missing (null) entry into "". Any non-null value is cast to string.
        /// </summary>
        private static string GetString(object o)
        {
            return (string)o ?? "";
        }
    }
}
