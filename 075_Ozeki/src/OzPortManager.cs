using System;
using System.Linq;
using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// Port manager to manage hardware device connected to serial ports
    /// </summary>
    [OzA_NiceTypeName("Serial ports")]
    [OzA_Icon("serial_usb.svg")]
    [OzA_Description("Configure the ports in your system")]
    public class OzPortManager : OzItemManager<OzP>
    {
        public const string Icon = "serial_usb.svg";

        public OzConf_Port PortConfig;

        private bool started = false;

        private Thread stopThread;

        /// <summary>
        /// Constructor for the OzPortManager
        /// </summary>
        private OzPortManager()
        {

            // The log source is set first, because later steps and all log calls of this manager
            // write to it.
            M.LogSource = OzLogSource.Create("PortManager");

            // Holds the same config object the settings page edits, so Autoconnect changes apply
            // without a restart.
            PortConfig = OzConfigManager.Instance.SelectByType<OzConf_Port>();

            // Ports are saved and reloaded, so the manager may already hold ports from earlier
            // runs before ConnectToPorts runs.
            MakePersistent("Communication", "Ports", "port");

        }

        /// <summary>
        /// Destructor for the OzPortManager
        /// </summary>
        ~OzPortManager()
        {

        }

        /// <summary>
        /// Returns an array of the names of the registered ports.
        /// </summary>
        /// <returns>names of the registered ports</returns>
        public string[] GetPortNameList()
        {
            return Select().Select(x => x.Name).ToArray();
        }

        /// <summary>
        /// Presents connected ports, and connects to them if configured.
        /// Called on startup, to add ports and protocols if they are missing
        /// </summary>
        public string[] ConnectToPorts()
        {
            // The system port list is read once and used both to add ports and to disable stored
            // ports that are now missing.
            string[] currentSerialPorts = OzSerialPortList.GetPortList();

            foreach (string available_port in currentSerialPorts)
            {
                IOzSerialPort foundPort = AddOrFindPort(available_port);

                // A stored port that was disabled when it was absent is enabled again here when it
                // reappears.
                foundPort.Enabled = OzEnabledType.Enabled;

                AddProtocol(available_port);

                // The port's own ConnectOnStartup or the global Autoconnect is enough to connect.
                if (foundPort.ConnectOnStartup || PortConfig.Autoconnect)
                {
                    ConnectToPort(foundPort);
                }

            }

            OzQuery<OzP> ports = Select();

            foreach (OzP port in ports.Query())
            {
                // Stored ports not present on the system, such as unplugged devices, stay in the
                // list but are disabled rather than removed.
                if (!currentSerialPorts.Contains(port.Name))
                {
                    port.Enabled = OzEnabledType.Disabled;
                }
            }

            // Returned so port discovery starts from the same list and does not report these ports
            // as new.
            return currentSerialPorts;
        }

        /// <summary>
        /// Connects to the port defined by the name
        /// </summary>
        /// <param name="portName">the name of the port</param>
        public void ConnectToPort(string portName)
        {
            IOzSerialPort port = GetPort(portName) as IOzSerialPort;
            ConnectToPort(port);
        }

        /// <summary>
        /// Connects to the port
        /// </summary>
        /// <param name="port">the port</param>
        public void ConnectToPort(IOzSerialPort port)
        {
            // A memory log cache is created for the port's log source before connecting, so
            // messages from the connect attempt can be kept.
            OzLogConsumerMemCache.Create(port.LogSource);

            // An already connected port is only logged at debug level, so calling this more than
            // once has no further effect.
            if (port.ConnectionState == (byte)ConnectionState.Connected)
            {
                OzLogger.Log(M.LogSource, LogLevel.Debug, String.Format("Port {0} is already open", port.Name));
                return;
            }

            port.Connect();
        }

        /// <summary>
        /// Gets a port by its name
        /// </summary>
        /// <param name="portName">the name of te port</param>
        private OzP GetPort(string portName)
        {
            return Select().Where(x => x.Name == portName).First();
        }

        /// <summary>
        /// Adds a port to the manager by name.
        /// If already in the manager, it returns the port.
        /// </summary>
        /// <param name="portName">The Name of the port.</param>
        public IOzSerialPort AddOrFindPort(string portName)
        {
            // Returns the existing port if one has this name. New ports take their
            // ConnectOnStartup from Autoconnect at the time they are created.
            OzP port = GetPort(portName);
            if (port == null)
            {
                port = OzSerialPortFactory.CreateSerialInstance(new OzConfigOfSerialPort(portName));
                ((IOzSerialPort)port).ConnectOnStartup = PortConfig.Autoconnect;
                Add(port);
                ProtectedModifiableSet(port);
            }

            // Stored ports may come back without a config or with an outdated name, so the config
            // is restored or renamed to match the system name.
            if (port.Config == null)
            {
                port.Config = new OzConfigOfSerialPort(portName);
            }

            if (port.Config.Name != portName)
            {
                port.Config.Name = portName;
            }

            return (IOzSerialPort)port;
        }

        /// <summary>
        /// Creates the protocol for the port, and connects to the aggregator
        /// </summary>
        /// <param name="portName">Name of the port</param>
        private IOzSerialPort AddProtocol(string portName)
        {
            IOzSerialPort port = AddOrFindPort(portName);

            OzP p = port as OzP;

            return AddProtocol(port, p);
        }

        /// <summary>
        /// Creates the protocol for the port represented by the portC
        /// </summary>
        /// <param name="port">The port</param>
        /// <param name="portC">the port container object</param>
        private IOzSerialPort AddProtocol(IOzSerialPort port, OzP portC)
        {
            // The port is marked modifiable again before its protocol stack is rebuilt.
            ProtectedModifiableSet(portC);

            AddProtocolStack(port);

            // Notifies the UI that availability and connection may have changed after the stack
            // change.
            portC.CallOnPropertyChanged("Available");
            portC.CallOnPropertyChanged("Connection");

            return port;
        }

        private void AddProtocolStack(IOzSerialPort port)
        {
            // Only one discovery layer is added per port. A port that already has a layer above
            // keeps it.
            if (((OzP)port).LayerAbove != null)
            {
                return;
            }

            OzP_PortDiscovery OPD = new OzP_PortDiscovery();
            // The discovery layer logs to its port's log source, so its messages show in that
            // port's log.
            OPD.LogSource = (port as OzP).M.LogSource;
            ((OzP)port).AddLayerAbove(OPD);

            OPD.OnConnected += PortProtocol_OnConnected;
            OPD.OnDisconnected += PortProtocol_OnDisconnected;
            OPD.OnProtocolDiscovered += portProtocol_OnProtocolDiscovered;
        }

        private void PortProtocol_OnConnected(object sender, EventArgs e)
        {
            OzP protocol = sender as OzP;
            if (protocol != null)
            {
                CallOnPortProtocolConnected(protocol);
            }
        }

        /// <summary>
        /// All three handlers are removed on disconnect. A later AddProtocolStack adds a new layer
        /// with fresh handlers.
        /// </summary>
        private void PortProtocol_OnDisconnected(object sender, EventArgs e)
        {
            OzP protocol = sender as OzP;

            protocol.OnConnected -= PortProtocol_OnConnected;
            protocol.OnDisconnected -= PortProtocol_OnDisconnected;
            if (protocol is OzP_PortDiscovery)
            {
                (protocol as OzP_PortDiscovery).OnProtocolDiscovered -= portProtocol_OnProtocolDiscovered;
            }
        }

        private void portProtocol_OnProtocolDiscovered(object sender, OzEventArgs<OzP> e)
        {
            // The discovered protocol sits above the port, so the bottom of its layer chain is the
            // physical port whose name is updated.
            IOzSerialPort port = e.Item.LayerBelowToTheBottom as IOzSerialPort;
            port.PortProtocolName = e.Item.ToString();

            CallOnPortProtocolDiscovered(e.Item);
        }

        /// <summary>
        /// Disconnects from  a port
        /// </summary>
        /// <param name="portName">The name of the port</param>
        public void DisconnectFromPort(string portName)
        {
            OzP port = GetPort(portName);
            DisconnectFromPort(port as IOzSerialPort);
        }

        /// <summary>
        /// Removes all port protocol from the ports in the manager
        /// </summary>
        private void DisconnectFromPorts()
        {

            foreach (OzP port in Select().Query())
            {
                DisconnectFromPort(port as IOzSerialPort);
            }

        }

        /// <summary>
        /// Disconnect from a port
        /// </summary>
        /// <param name="port">The port</param>
        private bool DisconnectFromPort(IOzSerialPort port)
        {
            // Takes the protocol off the port, resets the log source, config and log formatter,
            // then adds a fresh discovery layer. The port ends in its initial state but keeps a
            // layer.
            OzP portObject = port as OzP;
            disconnectProtocol(portObject);

            portObject.M.LogSource = LogSource;

            // A new config with only the name discards settings made on the old config.
            OzConfigOfSerialPort conf = new OzConfigOfSerialPort(port.Name);
            portObject.Config = conf;

            portObject.LogFormatter = null;

            AddProtocol(port, portObject);

            return true;
        }


        private void disconnectProtocol(OzP portC)
        {
            if (portC.LayerAbove == null)
            {
                return;
            }

            OzP protocol = portC.LayerAbove;
            if (protocol == null)
            {
                return;
            }

            protocol.OnConnected -= PortProtocol_OnConnected;
            protocol.OnDisconnected -= PortProtocol_OnDisconnected;
            protocol.Disconnect();

            portC.RemoveAboveLayer();
        }

        /// <summary>
        /// Starts to detect new hardware in the system
        /// </summary>
        /// <param name="ports">String encoded ports to look after</param>
        private void StartPortDiscovery(string[] ports)
        {
            OzSerialPortPresence.CreateInstance(ports);
            OzSerialPortPresence.Instance.OnSerialPortRegistered += PortMonitor_OnSerialPortRegistered;
            OzSerialPortPresence.Instance.OnSerialPortUnregistered += PortMonitor_OnSerialPortUnregistered;
            OzSerialPortPresence.Instance.Start();
        }

        private void StopPortDiscovery()
        {
            OzSerialPortPresence.Instance.Stop();
            OzSerialPortPresence.Instance.OnSerialPortRegistered -= PortMonitor_OnSerialPortRegistered;
            OzSerialPortPresence.Instance.OnSerialPortUnregistered -= PortMonitor_OnSerialPortUnregistered;
        }

        private void PortMonitor_OnSerialPortRegistered(object sender, OzSerialPortPresenceArgs e)
        {
            // Empty names from the monitor are ignored.
            if (e.PortName == string.Empty)
            {
                return;
            }


            // AddProtocol creates the port if it is new, so a port that was never seen before is
            // added and gets a layer.
            OzP port = AddProtocol(e.PortName) as OzP;
            port.Enabled = OzEnabledType.Enabled;


            // Subscribers are told about the port before any autoconnect, so they see it in the
            // disconnected state first.
            CallOnSerialPortRegistered(e);

            IOzSerialPort p = port as IOzSerialPort;
            // On hot plug only the global Autoconnect is checked, not the port's own
            // ConnectOnStartup.
            if (PortConfig.Autoconnect)
            {
                ConnectToPort(p);
            }

            port.CallOnPropertyChanged("ConnectionState");
            port.CallOnPropertyChanged("Connected");

        }

        private void PortMonitor_OnSerialPortUnregistered(object sender, OzSerialPortPresenceArgs e)
        {
            if (e.PortName == string.Empty)
            {
                return;
            }

            OzP port = GetPort(e.PortName);

            if (port == null)
            {
                return;
            }

            // The removed port stays in the manager, disabled and unprotected, so its settings and
            // history remain.
            port.Enabled = OzEnabledType.Disabled;

            ProtectedUnset(port);

            (port as IOzSerialPort).Disconnect("");
            port.CallOnPropertyChanged("ConnectionState");
            port.CallOnPropertyChanged("Connected");
            // Resets the protocol stack after the port is disconnected so it is ready if the
            // device is plugged in again.
            DisconnectFromPort(port as IOzSerialPort);
            CallOnSerialPortUnregistered(e);
        }


        /// <summary>
        /// Event is called when a port protocol disconnects from an aggregator port.
        /// </summary>
        public event EventHandler<OzConnEventArgs> OnPortProtocolDisconnected;

        /// <summary>
        /// Event is called when a port protocol is ready to send messages.
        /// </summary>
        public event EventHandler<OzConnEventArgs> OnPortProtocolConnected;

        /// <summary>
        /// Event is called when a port protocol has been discovered on a port.
        /// </summary>
        public event EventHandler<OzConnEventArgs> OnPortProtocolDiscovered;


        private void CallOnPortProtocolConnected(OzP portProtocol)
        {
            OzLogger.Log(M.LogSource, LogLevel.Trace, String.Format("Port protocol assigned to {0}", portProtocol.LayerBelowToTheBottom.Name));
            // Exceptions from subscribers are logged by the callback and not passed back to the
            // protocol that raised the event.
            OzEventArgsExtension.Raise<OzConnEventArgs>(OnPortProtocolConnected, typeof(OzPortManager), new OzConnEventArgs(portProtocol), exp =>
            {
                OzLoggerAdvanced.LogException(M.LogSource, exp, "Error occured during port protocol assignment. Message: ");
            }
            );
        }

        private void CallOnPortProtocolDisconnected(OzP portProtocol)
        {
            OzLogger.Log(M.LogSource, LogLevel.Trace, String.Format("Port protocol removed from {0}", portProtocol.LayerBelowToTheBottom.Name));
            OzEventArgsExtension.Raise<OzConnEventArgs>(OnPortProtocolDisconnected, typeof(OzPortManager), new OzConnEventArgs(portProtocol), exp =>
            {
                OzLoggerAdvanced.LogException(M.LogSource, exp, "Error occured during port protocol removal. Message: ");
            }
            );
        }

        private void CallOnPortProtocolDiscovered(OzP portProtocol)
        {
            OzLogger.Log(M.LogSource, LogLevel.Trace, String.Format("Port protocol " + portProtocol.Name + " discovered on {0}", portProtocol.LayerBelowToTheBottom.Name));
            OzEventArgsExtension.Raise<OzConnEventArgs>(OnPortProtocolDiscovered, typeof(OzPortManager), new OzConnEventArgs(portProtocol), exp =>
            {
                OzLoggerAdvanced.LogException(M.LogSource, exp, "Error occured during port protocol discover event. Message: ");
            }
            );
        }

        /// <summary>
        /// Invoked for a newly plugged in port when it is found in the
        /// Ozeki serial port presence monitor or when a virtual serial 
        /// port is created
        /// </summary>
        public event EventHandler<OzSerialPortPresenceArgs> OnSerialPortRegistered;

        /// <summary>
        /// Invoked for an unplugged port when it is lost from the Ozeki
        /// serial port presence monitor or when a virtual serial port
        /// is destroyed.
        /// </summary>
        public event EventHandler<OzSerialPortPresenceArgs> OnSerialPortUnregistered;



        public void CallOnSerialPortRegistered(OzSerialPortPresenceArgs e)
        {
            // No error callback is given, so exceptions from subscribers are handled entirely by
            // Raise.
            OzEventArgsExtension.Raise<OzSerialPortPresenceArgs>(OnSerialPortRegistered, typeof(OzSerialPortPresence), e, null);
        }

        public void CallOnSerialPortUnregistered(OzSerialPortPresenceArgs e)
        {
            OzEventArgsExtension.Raise<OzSerialPortPresenceArgs>(OnSerialPortUnregistered, typeof(OzSerialPortPresence), e, null);
        }


        /// <summary>
        /// Starts the serial port manager
        /// </summary>
        public void Start()
        {
            Thread pendingStop = stopThread;
            if (pendingStop != null)
            {
                pendingStop.Join();
            }

            // A second Start only logs. The started flag is set inside the job, so two calls close
            // together can both get past this check.
            if (started)
            {
                OzLogger.Log(M.LogSource, LogLevel.Info, "The PortManager has already been started!");
                return;
            }

            // Startup runs as a named job on the background CPU sync runner, not on the caller's
            // thread.
            OzFeatureBackground.Instance.BackgroundThreadCPUSync.RunJobSync("PortManager_Start_Stop/Start", startInThread);
        }

        /// <summary>
        /// Starts the port manager in a thread
        /// </summary>
        private void startInThread()
        {
            // Port discovery starts with the list returned by ConnectToPorts, so ports already
            // handled are not reported again as new.
            started = true;
            string[] ports = ConnectToPorts();

            StartPortDiscovery(ports);
        }

        /// <summary>
        /// Asynchronous version of stop in a thread
        /// </summary>
        public void Stop()
        {
            // Stop returns at once. Discovery stop and port reset run on a new thread, so the
            // manager may still be running when Stop returns.
            Thread newThread = new Thread(new ThreadStart(stopInThread));
            stopThread = newThread;
            newThread.Start();
        }


        private void stopInThread()
        {

            // Discovery is stopped first, so no plug events are handled while ports are being
            // reset.
            StopPortDiscovery();

            DisconnectFromPorts();

            started = false;
        }

        private static readonly Object _sync = new object();

        private static OzPortManager _instance;


        /// <summary>
        /// Singleton instance getter
        /// </summary>
        public static OzPortManager Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }

                // Creating through CreateInstance keeps a single lock-guarded creation path.
                return CreateInstance();
            }
        }

        /// <summary>
        /// Singleton instance create method
        /// </summary>
        public static OzPortManager CreateInstance()
        {

            lock (_sync)
            {
                if (_instance != null)
                {
                    return _instance;
                }
                _instance = new OzPortManager();
                return _instance;
            }
        }

    }
}
