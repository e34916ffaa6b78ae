using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// An IP address together with the network adapter it is assigned to.
    /// </summary>
    [DataContract(Name = "OzIpAddressWithAdapter", Namespace = "Ozeki")]
    public class OzIpAddressWithAdapter : OzIpAddress
    {
        public OzManagedNetworkInterface Adapter { get; set; }

        [OzA_List("Adapter")]
        public string AdapterName
        {
            get { return Adapter == null ? string.Empty : Adapter.Name; }
        }

        /// <summary>
        /// Removes the address from its adapter with netsh (the counterpart of adding it) and
        /// drops it from the adapter's list; true when netsh ended without error.
        /// </summary>
        public bool Release()
        {
            if (Adapter == null || string.IsNullOrEmpty(IPAddress)) return false;
            try
            {
                var startInfo = new ProcessStartInfo("netsh") { CreateNoWindow = true, UseShellExecute = false };
                foreach (string argument in new[] { "interface", "ip", "delete", "address", Adapter.Name, IPAddress })
                {
                    startInfo.ArgumentList.Add(argument);
                }
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    if (process.ExitCode != 0) return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            Adapter.IPAddresses.Remove(this, false);
            return true;
        }
    }
}
