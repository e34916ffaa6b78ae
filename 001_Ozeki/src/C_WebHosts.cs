/*
 * Hosts the two inbound SOAP notification services of an SMS Sunrise connection over WCF, one
 * class per service. Each host is set up by SetBaseaddress, which splits a full URL into a base
 * address and an endpoint name. Start then opens it and Stop closes it, and an empty URL turns
 * both into no-ops. Start builds a ServiceHost for a fixed implementation and contract, with a
 * BasicHttpBinding endpoint, HTTP-GET metadata and exception details kept out of faults. The
 * implementation instances that WCF creates hold no reference to the connection, so they find it
 * through the static Instance and Instances of OzC_SMSSunrise.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;

namespace Ozeki {
    /// <summary>
    /// SetBaseaddress must run before Start, because Start reads baseAddress and endpointname and
    /// only SetBaseaddress fills them; C supplies the log source for every message.
    /// </summary>
    class OzWebServiceHost_notifySmsDeliveryReceipt {
        public Uri baseAddress;
        public OzC_SMSSunrise C;
        ServiceHost host;

        Type intf;
        Type impl;
        string endpointname;
        string url;
        /// <summary>
        /// Set only after host.Open succeeded, so Stop closes only a host that actually opened.
        /// </summary>
        bool running;


        public void SetBaseaddress(string specUrl) {
            if (string.IsNullOrEmpty(specUrl)) {
                url = string.Empty;
                return;
            }
            url = specUrl;
            int n = specUrl.LastIndexOf("/");
            string bp = specUrl.Substring(0, n + 1);
            endpointname = specUrl.Substring(n + 1);
            baseAddress = new System.Uri(bp);
        }

        public void Start() {
            if (string.IsNullOrEmpty(url))
                return;

            try {
                impl = typeof(implSmsNotification_notifySmsDeliveryReceipt);
                intf = typeof(SmsNotification_notifySmsDeliveryReceipt);

                HostWithServiceHost(baseAddress);

                running = true;
                OzLogger.Log(C.LogSource, LogLevel.Information, "Webhost " + endpointname + " started and is listening on " + url + ".");
            } catch (Exception e) {
                running = false;
                if(host != null)
                    host.Abort();
                OzLogger.Log(C.LogSource, LogLevel.Error, "Webhost " + endpointname + " startup failed on " + url + ". " + e.Message);
            }

        }

        void HostWithServiceHost(Uri shBaseAddress) {

            // Instantiate new ServiceHost  
            host = new ServiceHost(impl, new Uri[] { shBaseAddress });
            
            BasicHttpBinding basic = new BasicHttpBinding();

            // The endpoint address is relative, so it resolves against the base address back to
            // the full URL given to SetBaseaddress.
            host.AddServiceEndpoint(intf, basic, endpointname);

            ServiceMetadataBehavior smb = new ServiceMetadataBehavior();
            // Serves the service's WSDL over HTTP GET at the base address.
            smb.HttpGetEnabled = true;
            host.Description.Behaviors.Add(smb);

            // The debug behavior is edited in place when present and added otherwise. Either way,
            // faults sent to the caller carry a generic message instead of the exception text
            // thrown by the implementation.
            ServiceDebugBehavior sdb = host.Description.Behaviors.Find<ServiceDebugBehavior>();

            if (sdb == null) {
                host.Description.Behaviors.Add(new ServiceDebugBehavior() { IncludeExceptionDetailInFaults = false });
            } else {
                sdb.IncludeExceptionDetailInFaults = false;
            }

            //We are all done, so open the ServiceHost  
            host.Open();
        }

        /// <summary>
        /// Does nothing unless Start opened the host; a failing Close is logged and swallowed,
        /// leaving running true.
        /// </summary>
        public void Stop() {
            if (string.IsNullOrEmpty(url))
                return;

            try {
                if (running && host != null) {
                    host.Close();
                    running = false;
                    OzLogger.Log(C.LogSource, LogLevel.Information, "Webhost " + endpointname + " stopped and is listening on " + url + ".");
                }
            } catch (Exception e) {
                OzLogger.Log(C.LogSource, LogLevel.Error, "Webhost " + endpointname + " stop failed on " + url + ". " + e.Message);
            }

        }





    }




    /// <summary>
    /// Same lifecycle as the delivery receipt host, but it serves the message reception contract.
    /// </summary>
    class OzWebServiceHost_notifySmsReception {
        public Uri baseAddress;
        public OzC_SMSSunrise C;
        ServiceHost host;

        Type intf;
        Type impl;
        string endpointname;
        string url;
        bool running;

        public void SetBaseaddress(string specUrl) {
            if (string.IsNullOrEmpty(specUrl)) {
                url = string.Empty;
                return;
            }
            url = specUrl;
            int n = specUrl.LastIndexOf("/");
            string bp = specUrl.Substring(0, n + 1);
            endpointname = specUrl.Substring(n + 1);
            baseAddress = new System.Uri(bp);
        }

        public void Start() {
            if (string.IsNullOrEmpty(url))
                return;

            try {
                impl = typeof(ImplSmsNotification_notifySmsReception);
                intf = typeof(SmsNotification_notifySmsReception);

                HostWithServiceHost(baseAddress);

                running = true;
                OzLogger.Log(C.LogSource, LogLevel.Information, "Webhost " + endpointname + " started and is listening on " + url + ".");
            } catch (Exception e) {
                running = false;
                if (host != null)
                    host.Abort();
                OzLogger.Log(C.LogSource, LogLevel.Error, "Webhost " + endpointname + " startup failed on " + url + ". " + e.Message);
            }

        }

        void HostWithServiceHost(Uri shBaseAddress) {

            // Instantiate new ServiceHost  
            host = new ServiceHost(impl, new Uri[] { shBaseAddress });

            BasicHttpBinding basic = new BasicHttpBinding();

            host.AddServiceEndpoint(intf, basic, endpointname);

            ServiceMetadataBehavior smb = new ServiceMetadataBehavior();
            smb.HttpGetEnabled = true;
            host.Description.Behaviors.Add(smb);

            ServiceDebugBehavior sdb = host.Description.Behaviors.Find<ServiceDebugBehavior>();

            if (sdb == null) {
                host.Description.Behaviors.Add(new ServiceDebugBehavior() { IncludeExceptionDetailInFaults = false });
            } else {
                sdb.IncludeExceptionDetailInFaults = false;
            }

            //We are all done, so open the ServiceHost  
            host.Open();
        }

        public void Stop() {
            if (string.IsNullOrEmpty(url))
                return;

            try {
                if (running && host != null) {
                    host.Close();
                    running = false;
                    OzLogger.Log(C.LogSource, LogLevel.Information, "Webhost " + endpointname + " stopped and is listening on " + url + ".");
                }
            } catch (Exception e) {
                OzLogger.Log(C.LogSource, LogLevel.Error, "Webhost " + endpointname + " stop failed on " + url + ". " + e.Message);
            }
        }
    }
}
