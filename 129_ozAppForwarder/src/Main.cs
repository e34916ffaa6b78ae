using ozApplicationAPI;
using System;
using System.Linq;

namespace ozAppForwarder
{
    /// <summary>
    /// Forwarding service: each received SMS is passed back to the server for sending through
    /// another connection.
    /// </summary>
    public class Main : OzApplicationEventsImpl
    {
        public override bool OnGetConfigFormTabVisibility(string tabName)
        {
            switch (tabName)
            {
                // General and ServicePeriod tabs are hidden; every other tab, including names not
                // listed, stays visible.
                case "General":
                    return false;
                case "ServicePeriod":
                    return false;
                case "Logging":
                    return true;
                case "Advanced":
                    return true;

                // Unknown tab names default to visible, so a new tab shows unless it is added here
                // as false.
                default:
                    return true;
            }
        }

        public override OzApplicationDescription OnGetDescription()
        {
            return new OzApplicationDescription()
            {
                ServiceName = "Forwarder", //This is the title of the service application.
                ServiceDescription = "This service allows yout to forwarder an SMS message coming in on one service provider connection to another service provider connection. When an SMS goes through this service, the originator and the recipient addresses are not changed. For more information about installation and configuration of this service please visit: <a href=https://ozekisms.com/index.php?owpn=2670>https://ozekisms.com/index.php?owpn=2670</a>", //This should be the full description of the service software.
                ServiceIcon80X56 = "user_forwarder.gif", //This is an icon file which has to be 80x56 pixels in gif format.
                ServiceDescriptionShort = "This is an SMS forwarder service, that can be used to forward messages from one service provider to another.", //This is the short description of the service software.
                ServiceGroup = "Application interfaces", //This is a group name used to categorize the application service software.
                LicenceName = "FWD" // This is the Short name of the application which is used in the licence system to be able to uniquelly identify the service.
            };
        }

        /// <summary>
        /// On this event we have a chance to send the received
        /// message to the SmsServer to let it forward it to the actual forwarded address.
        /// </summary>
        public override bool OnMessageReceived(OzApplicationSMS sms)
        {
            try
            {
                // The message object is handed over unchanged, so sender and recipient stay as
                // received; the server does the actual forwarding.
                SmsServer.SendMessage(sms);
                return true;
            }
            catch (Exception)
            {

                // Any exception from sending is swallowed here and reported only as false to the
                // caller.
                return false;
            }
        }
    }
}
