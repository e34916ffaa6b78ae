/*
 * A label that shows the default IP address and replaces it from network address change events
 * until it is disposed.
 */
using Ozeki.A.SystemFrameworks.Pace.Plain.Html;

namespace Ozeki
{
    public class OzGPC_MyIPAddress : OzGPC_Label
    {
        public OzGPC_MyIPAddress()
        {
            InitNetworkInformation();
        }

        private void InitNetworkInformation()
        {
            // The handler is attached here, and Dispose removes it before base disposal.
            OzNetworkInfo.Instance.OnNetworkAddressChanged += OzNetworkInfo_OnNetworkAddressChanged;
            //IPAddress
            if (OzNetworkInfo.Instance.DefaultIP == null)
            {
                // Shown until the address change handler provides the IP
                Text =  "Cannot determine IP address";
            }
            else
            {
                Text = OzNetworkInfo.Instance.DefaultIP.ToString();
            }
        }

        private void OzNetworkInfo_OnNetworkAddressChanged(object sender, OzEventArgs<string> e)
        {
            // The event item is already a string, so it is compared directly with the displayed
            // text, and Refresh runs only on a real change.
            var ipAddress = e.Item;
            // Nothing if IP fot changed
            if (Text != ipAddress)
            {
                Text = ipAddress;
                Refresh();
            }
        }


        private void disposeNetworkInformation()
        {
            OzNetworkInfo.Instance.OnNetworkAddressChanged -= OzNetworkInfo_OnNetworkAddressChanged;
        }

        public override void Dispose()
        {
            // Unsubscribing first means the network singleton keeps no reference to this label
            // after disposal.
            disposeNetworkInformation();
            base.Dispose();
        }
    }
}
