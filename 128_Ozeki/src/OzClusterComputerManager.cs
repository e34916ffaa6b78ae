/*
 * Keeps the persistent list of cluster computers as a lazily created singleton and works out which
 * entries refer to this machine. An entry is local when its address is localhost, a loopback
 * address or a unicast address of any network interface here; MyComputer narrows several local
 * entries by the cluster HTTP server's port. Grid and GWF supply the computer-specific grid views.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.NetworkInformation;

namespace Ozeki
{
    /// <summary>
    /// The computers of the cluster, this one among them.
    /// </summary>
    public class OzClusterComputerManager : OzItemManager<OzClusterComputer>
    {
        private static OzClusterComputerManager _instance;
        private static readonly object _sync = new object();

        public static OzClusterComputerManager Instance
        {
            get
            {
                // Double-checked locking: the lock is taken only while no instance exists, and the
                // second check stops two threads from both constructing one.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzClusterComputerManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzClusterComputerManager()
        {
            MakePersistent("AppData", "Cluster", "Computers", "Computer_");
            // Runs once, through Instance, so this manager is registered once as the default for
            // cluster computers.
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzClusterComputer), this);
        }

        /// <summary>
        /// This computer: the one whose address is an address of this machine. Where more than one
        /// is (cluster services of one machine on several ports), the one whose port the cluster
        /// HTTP server listens on.
        /// </summary>
        public OzClusterComputer MyComputer
        {
            get
            {
                List<OzClusterComputer> local = Select().Query().Where(x => IsLocalAddress(x.IPAddress)).ToList();
                // Zero matches give null and one gives that entry, without consulting the HTTP
                // server.
                if (local.Count <= 1)
                {
                    return local.FirstOrDefault();
                }
                int port = OzClusterHTTPServer.Instance.Port;
                return local.FirstOrDefault(x => x.Port == port);
            }
        }

        /// <summary>
        /// The computers this machine may run the cluster service of, in the order of the list.
        /// </summary>
        public List<OzClusterComputer> LocalComputers()
        {
            return Select().Query().Where(x => IsLocalAddress(x.IPAddress)).ToList();
        }

        public static bool IsLocalAddress(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return false;
            }
            // Only this exact lowercase string matches; other host names fail the parse below and
            // count as not local.
            if (address == "localhost")
            {
                return true;
            }
            IPAddress ip;
            if (!System.Net.IPAddress.TryParse(address, out ip))
            {
                return false;
            }
            if (System.Net.IPAddress.IsLoopback(ip))
            {
                return true;
            }
            // Every interface is checked whatever its state, and every call enumerates them again.
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation a in ni.GetIPProperties().UnicastAddresses)
                {
                    if (a.Address.Equals(ip))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override OzGPC_Grid<OzClusterComputer> Grid(OzEntityDescription entityDescription = null, Expression<System.Func<OzClusterComputer, bool>> filter = null)
        {
            // Both parameters are ignored here.
            return new OzGPC_ComputersGrid(this);
        }

        protected override OzGPC_GWF<OzClusterComputer> GWF(OzEntityDescription entityDescription, Expression<System.Func<OzClusterComputer, bool>> filter = null)
        {
            OzGPC_ComputersGridWithForm gwf = new OzGPC_ComputersGridWithForm(new OzGPC_ComputersGrid(this));
            gwf.InitAdd("Add computer");
            return gwf;
        }
    }
}
