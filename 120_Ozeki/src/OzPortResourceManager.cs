/*
 * Keeps its own record of TCP and UDP ports handed out by the inherited port manager and combines
 * it with the operating-system check when deciding whether a port is free. Ports obtained through
 * RequestServerPort and RegisterClientPort are recorded, and ReleasePort removes them.
 * IsPortAvailable may release a recorded port that the system reports free again. Recorded ports
 * can be shown as admin grids, and the single shared instance is reached through Instance and can
 * be replaced with SetInstance.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Ozeki.Libs.Oml;

namespace Ozeki
{
    public class OzPortResourceManager : OzPortResourceManager_Mini
    {
        /// <summary>
        /// A transport without a registry entry counts as free. A recorded port counts as free only
        /// when system checks are on, the OS check is available and it reports the port free, and
        /// then the stale record is released. An unrecorded port counts as free unless that same OS
        /// check reports it busy. For example, a recorded TCP port checked with checkSystemPorts
        /// false is always reported as taken.
        /// </summary>
        public override bool IsPortAvailable(ProtocolType transport, int port, bool checkSystemPorts = true)
        {
            if (!this._portRegistry.ContainsKey(transport))
            {
                return true;
            }
            if (this.ContainsPort(transport, port))
            {
                if (checkSystemPorts && OzPortResourceManager_Mini.PortAvailabilityProvidedByOS)
                {
                    bool flag = this.IsNetworkPortAvailable(transport, port);
                    OzPortHandler port2 = this.GetPort(transport, port);
                    if (flag)
                    {
                        this.ReleasePort(port2);
                        return true;
                    }
                }
                return false;
            }
            return !checkSystemPorts || !OzPortResourceManager_Mini.PortAvailabilityProvidedByOS || this.IsNetworkPortAvailable(transport, port);
        }

        /// <summary>
        /// Only a TCP port that the base check reports busy gets a second chance through
        /// TryToRecyclePort. UDP results pass through unchanged.
        /// </summary>
        public override bool IsNetworkPortAvailable(ProtocolType type, int port)
        {
            bool flag = base.IsNetworkPortAvailable(type, port);
            if (!flag && type == ProtocolType.Tcp)
            {
                flag = this.TryToRecyclePort(port, type);
            }
            return flag;
        }

        /// <summary>
        /// Hook for subclasses, where returning true marks the port free. This version never frees
        /// anything.
        /// </summary>
        protected virtual bool TryToRecyclePort(int port, ProtocolType type)
        {
            return false;
        }

        /// <summary>
        /// Ignores a null handler, and removes a handler only when its transport's collection
        /// reports the handler's ID.
        /// </summary>
        public override void ReleasePort(OzPortHandler handler)
        {
            if (handler == null || this._portRegistry == null)
            {
                return;
            }
            lock (this._portRegistry)
            {
                if (this._portRegistry.ContainsKey(handler.Transport))
                {
                    if (this._portRegistry[handler.Transport].ContainsKey(handler.ID))
                    {
                        this._portRegistry[handler.Transport].Remove(handler);
                    }
                }
            }
        }

        private bool ContainsPort(ProtocolType transport, int port)
        {
            return this._portRegistry != null && this.GetPort(transport, port) != null;
        }

        /// <summary>
        /// Returns the first record with the given port number. The ConcurrentDictionary indexer
        /// throws for a transport without an entry, so only Tcp or Udp may be passed, and
        /// IsPortAvailable checks the key first.
        /// </summary>
        private OzPortHandler GetPort(ProtocolType transport, int port)
        {
            if (this._portRegistry == null)
            {
                return null;
            }
            lock (this._portRegistry)
            {
                return this._portRegistry[transport].FirstOrDefault((OzPortHandler x) => x.Port == port);
            }
        }

        /// <summary>
        /// Builds an admin grid over the recorded TCP ports, titled "Used TCP ports". Selection
        /// checkboxes and the remove action are hidden, and the box display is turned off.
        /// </summary>
        public OzGPC_Grid<OzPortHandler> CreateTCPGrid()
        {
            OzGPC_Grid<OzPortHandler> ozGPC_Grid = this._portRegistry[ProtocolType.Tcp].Admin(OzAdminType.Grid) as OzGPC_Grid<OzPortHandler>;
            OzGPC_Label ozGPC_Label = new OzGPC_Label("Used TCP ports");
            ozGPC_Label.Class = "GridTitleLabel";
            ozGPC_Grid.Display.Title = ozGPC_Label;
            ozGPC_Grid.FilterManager.CheckBoxesVisible = new OzVisibility?(OzVisibility.Hidden);
            ozGPC_Grid.Display.RemoveVisible = OzVisibility.Hidden;
            ozGPC_Grid.CSS.Box.Display = new BoxDisplay?(BoxDisplay.None);
            return ozGPC_Grid;
        }

        /// <summary>
        /// Same as CreateTCPGrid, but for the UDP record.
        /// </summary>
        public OzGPC_Grid<OzPortHandler> CreateUDPGrid()
        {
            OzGPC_Grid<OzPortHandler> ozGPC_Grid = this._portRegistry[ProtocolType.Udp].Admin(OzAdminType.Grid) as OzGPC_Grid<OzPortHandler>;
            OzGPC_Label ozGPC_Label = new OzGPC_Label("Used UDP ports");
            ozGPC_Label.Class = "GridTitleLabel";
            ozGPC_Grid.Display.Title = ozGPC_Label;
            ozGPC_Grid.FilterManager.CheckBoxesVisible = new OzVisibility?(OzVisibility.Hidden);
            ozGPC_Grid.Display.RemoveVisible = OzVisibility.Hidden;
            ozGPC_Grid.CSS.Box.Display = new BoxDisplay?(BoxDisplay.None);
            return ozGPC_Grid;
        }

        /// <summary>
        /// Lets the base pick and reserve the port, then records it, passing a null from the base
        /// straight through. If recording fails, a warning is logged and null is returned.
        /// </summary>
        public override OzPortHandler RequestServerPort(object owner, ProtocolType protocol, int prefered = -1, bool checkSystemPorts = true, bool dynamicPort = true)
        {
            OzPortHandler ozPortHandler = base.RequestServerPort(owner, protocol, prefered, checkSystemPorts, dynamicPort);
            if (ozPortHandler == null)
            {
                return null;
            }
            if (this.AddPort(ozPortHandler))
            {
                return ozPortHandler;
            }
            OzLogger.Log(this.LogSource, LogLevel.Warning, string.Concat(new string[]
            {
                "Unknown error occured while registering ",
                prefered.ToString(),
                " ",
                protocol.ToString(),
                "port for ",
                ozPortHandler.OwnerName
            }));
            return null;
        }

        /// <summary>
        /// Records the base's handler and returns it whether or not recording succeeds.
        /// </summary>
        public override OzPortHandler RegisterClientPort(object owner, ProtocolType transport, int port)
        {
            OzPortHandler ozPortHandler = base.RegisterClientPort(owner, transport, port);
            this.AddPort(ozPortHandler);
            return ozPortHandler;
        }

        /// <summary>
        /// Returns false for a null handler or for a transport that has no record. The lock keeps
        /// concurrent adds and removes on the collection in order.
        /// </summary>
        private bool AddPort(OzPortHandler handler)
        {
            if (handler == null || this._portRegistry == null)
            {
                return false;
            }
            lock (this._portRegistry)
            {
                if (!this._portRegistry.ContainsKey(handler.Transport))
                {
                    return false;
                }
                this._portRegistry[handler.Transport].Add(handler);
                return true;
            }
        }

        /// <summary>
        /// Replaces the shared instance, for example with a subclass that overrides
        /// TryToRecyclePort, for every later read of Instance.
        /// </summary>
        public static void SetInstance(OzPortResourceManager instance)
        {
            _instance = instance;
        }

        /// <summary>
        /// Creates the default instance on first use and repeats the null check inside the lock, so
        /// concurrent first callers share one object. An instance set earlier through SetInstance
        /// is kept.
        /// </summary>
        public static OzPortResourceManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzPortResourceManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Registers exactly the Tcp and Udp record collections. These two keys decide which
        /// transports are tracked.
        /// </summary>
        public OzPortResourceManager()
        {
            this._portRegistry = new ConcurrentDictionary<ProtocolType, OzItemManager<OzPortHandler>>();
            this._tcpPorts = new OzItemManager<OzPortHandler>();
            this._udpPorts = new OzItemManager<OzPortHandler>();
            this._portRegistry.TryAdd(ProtocolType.Tcp, this._tcpPorts);
            this._portRegistry.TryAdd(ProtocolType.Udp, this._udpPorts);
        }

        /// <summary>
        /// Lock used only while the shared instance is created.
        /// </summary>
        private static readonly object _sync = new object();

        /// <summary>
        /// Maps a transport to its record and also serves as the lock for compound checks and
        /// edits.
        /// </summary>
        private ConcurrentDictionary<ProtocolType, OzItemManager<OzPortHandler>> _portRegistry;

        /// <summary>
        /// The same collection object as the registry's Tcp entry.
        /// </summary>
        private OzItemManager<OzPortHandler> _tcpPorts;

        /// <summary>
        /// The same collection object as the registry's Udp entry.
        /// </summary>
        private OzItemManager<OzPortHandler> _udpPorts;

        private static OzPortResourceManager _instance;
    }
}
