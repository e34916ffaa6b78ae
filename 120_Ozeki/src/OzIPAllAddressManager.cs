/*
 * Fills the item manager with the machine's local IP addresses when it is constructed. Off Mono,
 * it keeps only addresses that appear as the interface of some routing table entry. On Mono it
 * adds every address and sets each ID from a counter starting at 0, in list order.
 */
using System.Net;
using System.Collections.Concurrent;
using System.Linq;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzIPAllAddressManager : OzItemManager<OzIpAddress>
    {
        public OzIPAllAddressManager()
            : base()
        {
            GetIPListFromRoutingTable();
        }

        private void GetIPListFromRoutingTable()
        {
            List<IPAddress> AllIPAddress = OzNetworkInfo.Instance.GetIPAddresses();

            if (CyneTraWindows.IsRunningOnMono() == false)
            {
                // Routes are sorted by destination, then metric. Only whether a match exists is
                // used below, so the order does not change which addresses are added.
                IOrderedEnumerable<OzIpRoutingEntry> routes = OzIpRoutingTable.GetRoutes().OrderBy(s => s.NetworkDestination).ThenBy(x => x.Metric);

                foreach (IPAddress ip in AllIPAddress)
                {
                    // Interface and address are compared as strings, so a match needs identical
                    // text forms.
                    OzIpRoutingEntry routingEntry = routes.FirstOrDefault(x => x.Interface.ToString() == ip.ToString());
                    if (routingEntry != null)
                    {
                        OzIpAddress address = new OzIpAddress(ip.GetAddressBytes());
                        Add(address);
                    }
                }
                return;
            }
            else
            {
                // for mono-embedded platforms
                int cnt = 0;
                ConcurrentDictionary<string, OzIpAddress> dictIP = new ConcurrentDictionary<string, OzIpAddress>();
                foreach (IPAddress ip in AllIPAddress)
                {
                    OzIpAddress address = new OzIpAddress(ip.GetAddressBytes());
                    // With three addresses the IDs become "0", "1" and "2".
                    address.ID = cnt.ToString();
                    Add(address);
                    cnt++;
                }
            }
        }
    }
}
