using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace prireFen
{
    class OzWebServiceHost
    {
        System.Uri baseAddress;
        ServiceHost host;
        Boolean running;
        String endpointname;
        Type intf;
        Type impl;
        // error code handler
        public OzError MyError;

        public void SetBaseaddress(String url)
        {
            // The URL is split at the last slash, so "a/b/Notify" gives base "a/b/" and endpoint
            // "Notify". With no slash the base is empty and the Uri constructor throws. A trailing
            // slash leaves the endpoint name empty.
            int position = url.LastIndexOf("/");

            string rightPart = url.Substring(0, position + 1);
            endpointname = url.Substring(position + 1);
            baseAddress = new Uri(rightPart);
        }
        public void Start()
        {
            try
            {
                // Create the ServiceHost.
                impl = typeof(ParlayXImplReceiveSms);
                intf = typeof(SmsNotificationBinding);
                HostWithServiceHost(baseAddress);

                running = true;
            }
            catch
            {
                // All failures are passed on to the caller. Setting running to false keeps Stop from
                // closing the host.
                running = false;
                // handle the exception
                if (host != null)
                {
                    // Abort is used rather than Close, because a host that failed to open may be
                    // faulted and Close would throw.
                    host.Abort();
                }
                throw;
            }



        }

        void HostWithServiceHost(Uri shBaseAddress)
        {

            host = new ServiceHost(impl,
                                   shBaseAddress);

            BasicHttpBinding bind = new BasicHttpBinding();

            host.AddServiceEndpoint(intf, bind, endpointname);

            // Add a service behavior to our implementation to enable Metadata publishing.
            ServiceMetadataBehavior smd = new ServiceMetadataBehavior();
            // Explicitly set the service availablity over HTTP GET
            smd.HttpGetEnabled = true;
            host.Description.Behaviors.Add(smd);

            // Open comes last because endpoints and behaviors cannot be added once the host is
            // open.
            host.Open();
        }

        public void Stop()
        {
            try
            {
                if (running && host != null)
                {
                    host.Close();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
