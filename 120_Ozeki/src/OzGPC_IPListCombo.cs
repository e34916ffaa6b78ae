/*
 * A combo box listing this computer's IP addresses, which rebuilds its options whenever the
 * network environment changes. InitCombo subscribes to the singleton event and DisposeNow
 * unsubscribes. FillOptions clears the list and adds each address as a string. Both platform
 * helpers read the same address list from the network info singleton and differ only in which side
 * of the Unix-like check they accept.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Ozeki.A.SystemFrameworks.Pace.Plain;
using Ozeki.A.SystemFrameworks.Pace.Plain.Html;

namespace Ozeki
{
    public class OzGPC_IPListCombo : OzGPC_ComboBox<OzIpAddress>
    {
        protected override void InitCombo(string? name,
            string nulloptionValue, IEnumerable<OzIpAddress>? options,
            Func<string, string>? valueToLabel = null)
        {
            // Basic form initialization
            base.InitCombo(name, nulloptionValue, options, valueToLabel);

            // Refresh the list whenever the network environment changes
            OzFeatureMyComputer.Instance.OnNetworkEnvironmentChanged += Instance_OnNetworkEnvironmentChanged;
        }

        /// <summary>
        /// This removes the handler added in InitCombo, so the singleton event stops calling into a
        /// disposed combo.
        /// </summary>
        protected override void DisposeNow()
        {
            OzFeatureMyComputer.Instance.OnNetworkEnvironmentChanged -= Instance_OnNetworkEnvironmentChanged;
        }

        /// <summary>
        /// The options are rebuilt before Refresh so that the redraw shows the new list rather than
        /// the old one.
        /// </summary>
        private void Instance_OnNetworkEnvironmentChanged(object sender, EventArgs e)
        {
            // Refresh the options first
            FillOptions();
            // Refresh the options which must be displayed
            Refresh();
        }

        protected override void FillOptions(Expression<Func<OzIpAddress, bool>>? filter = null)
        {
            // Clear the options
            Clear();
            
            // Get the IP addresses of this computer
            var ips = this.GetIPListFromRoutingTable();

            foreach (var ip in ips)
            {
                AddOption(ip);
            }
        }

        /// <summary>
        /// One helper returns false on Unix-like systems and the other on all other systems, so the
        /// empty fallback list is reached only if neither accepts.
        /// </summary>
        private List<string> GetIPListFromRoutingTable()
        {

            if (GetIPListFromRoutingTable_windows(out var resultIPs_windows))
                return resultIPs_windows;
            if (GetIPListFromRoutingTable_Mono(out var resultIPs_Mono))
                return resultIPs_Mono;
            return new List<string>();
        }

        private bool GetIPListFromRoutingTable_windows(out List<string> ips)
        {
            // The out list is assigned before the early return, so the caller gets an empty list
            // instead of an unassigned one.
            ips = new List<string>();
            if (CyneTraWindows.IsRunningOnUnixLikeSystem())
                return false;
            var allIP = OzNetworkInfo.Instance.GetIPAddresses();
            // Each address is converted with ToString, so the options hold text rather than
            // address objects.
            ips = allIP
                .Select(x => x.ToString())
                .ToList();
            return true;
        }

        private bool GetIPListFromRoutingTable_Mono(out List<string> ips)
        {
            ips = new List<string>();

            if (!CyneTraWindows.IsRunningOnUnixLikeSystem())
                return false;

            var allIP = OzNetworkInfo.Instance.GetIPAddresses();
            ips = allIP
                .Select(x => x.ToString())
                .ToList();

            return true;
        }      
    }
}
