using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// The args for the port presence event in the port manager
    /// </summary>
    public class OzSerialPortPresenceArgs : EventArgs
    {
        /// <summary>
        /// Gets the name of the port
        /// </summary>
        public string PortName
        {
            get;
            private set;
        }

        /// <summary>
        /// Constructor for the port presence args
        /// </summary>
        /// <param name="port">Name of the port</param>
        public OzSerialPortPresenceArgs(string port)
        {
            PortName = port;
        }

    }

    /// <summary>
    /// Singleton that compares port lists on each change signal and raises one event per added or
    /// removed port name.
    /// </summary>
    public class OzSerialPortPresence
    {

        private bool OnMono;

        private List<string> oldPortList;

        private IPortPresenceMonitor portPresenceMonitor;

        private bool started = false;
        private object lockStop = new object();

        /// <summary>
        /// Callback function to monitor serial port changes
        /// </summary>
        private void PortPresenceMonitor_OnPortListChanged(object sender, EventArgs e)
        {
            CallPortListChanged();
        }

        private void CallPortListChanged()
        {
            // Removals are raised before additions. The stored list is replaced only after both
            // loops, so a handler still sees the old snapshot.
            List<string> newPortList = new List<string>(OzSerialPortList.GetPortList());

            foreach (string item in oldPortList)
            {
                if (!newPortList.Contains(item))
                {
                    OzLogger.Log(OzFeatureSerialPorts.Instance.LogSource, LogLevel.Trace, "Serial port removed: " + item);
                    CallOnSerialPortUnregistered(item);
                }
            }

            foreach (string item in newPortList)
            {
                if (!oldPortList.Contains(item))
                {
                    OzLogger.Log(OzFeatureSerialPorts.Instance.LogSource, LogLevel.Trace, "New serial port found: " + item);
                    CallOnSerialPortRegistered(item);
                }
            }

            oldPortList = newPortList;
        }

        /// <summary>
        /// Virtual port changes reuse the full list comparison. The name argument is not used.
        /// </summary>
        public void CallOnVirtualPortCreated(string portname)
        {
            CallPortListChanged();
        }

        public void CallOnVirtualPortDestroyed(string portname)
        {
            CallPortListChanged();
        }

        /// <summary>
        /// Invoked when a new serial port has been registered
        /// </summary>
        public event EventHandler<OzSerialPortPresenceArgs> OnSerialPortRegistered;

        /// <summary>
        /// Invoked when a new serial port has been unregistered
        /// </summary>
        public event EventHandler<OzSerialPortPresenceArgs> OnSerialPortUnregistered;

        /// <summary>
        /// Invoked when a new serial port list has been updated
        /// </summary>
        public event EventHandler<EventArgs> OnSerialPortListUpdated;


        /// <summary>
        /// Invokes the serial port registered event
        /// </summary>
        public void CallOnSerialPortRegistered(string e)
        {
            OzEventArgsExtension.Raise(OnSerialPortRegistered, typeof(OzSerialPortPresence), new OzSerialPortPresenceArgs(e), null);
            // The list-updated event is raised once for each added or removed port, not once per
            // change signal.
            OzEventArgsExtension.Raise(OnSerialPortListUpdated, this, EventArgs.Empty, null);
        }
        /// <summary>
        /// Invokes the serial port unregistered event
        /// </summary>
        public void CallOnSerialPortUnregistered(string e)
        {
            OzEventArgsExtension.Raise(OnSerialPortUnregistered, typeof(OzSerialPortPresence), new OzSerialPortPresenceArgs(e), null);
            OzEventArgsExtension.Raise(OnSerialPortListUpdated, this, EventArgs.Empty, null);
        }

        /// <summary>
        /// Without a monitor from the factory, Start only sets the flag and no changes are ever
        /// detected.
        /// </summary>
        public void Start()
        {
            if (started)
            {
                return;
            }
            started = true;
            if (portPresenceMonitor != null)
            {
                portPresenceMonitor.OnPortListChanged += PortPresenceMonitor_OnPortListChanged;

                portPresenceMonitor.Start();
            }
        }

        /// <summary>
        /// Stop the port presence
        /// </summary>
        public void Stop()
        {
            // The lock makes concurrent Stop calls unhook the monitor only once.
            lock (lockStop)
            {
                if (!started)
                {
                    return;
                }
                if (portPresenceMonitor != null)
                {
                    portPresenceMonitor.Stop();
                    portPresenceMonitor.OnPortListChanged -= PortPresenceMonitor_OnPortListChanged;
                }

                started = false;
            }
        }

        private static readonly Object _sync = new object();

        private static OzSerialPortPresence _instance;

        /// <summary>
        /// Singleton implementation of the presence manager
        /// </summary>
        public static OzSerialPortPresence Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }

                lock (_sync)
                {
                    if (_instance != null)
                    {
                        return _instance;
                    }
                    // When created through this getter, the starting snapshot is the current
                    // system list, so ports present now are never reported as new.
                    _instance = new OzSerialPortPresence(OzSerialPortList.GetPortList());
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Creates a port presence based on the argument.
        /// </summary>
        /// <param name="portList">The initial list of ports</param>
        public static void CreateInstance(string[] portList)
        {
            // Only the first creation uses the given list. Later calls, or calls after Instance
            // already built one, ignore it.
            if (_instance != null)
            {
                return;
            }

            lock (_sync)
            {
                if (_instance != null)
                {
                    return;
                }
                _instance = new OzSerialPortPresence(portList);
            }

        }


        /// <summary>
        /// Constructor for the singleton presence class.
        /// </summary>
        /// <param name="portList">The port list to monitor, now used as a hint to get the inittial
        /// list with.</param>
        private OzSerialPortPresence(string[] portList)
        {
            OnMono = CyneTraWindows.IsRunningOnMono();

            // The given list is copied, so later changes to the caller's array do not affect the
            // snapshot.
            oldPortList = new List<string>(portList);
            OzPortPresenceMonitor_Factory factory = OzPortPresenceMonitor_Factory.Instance;
            // A missing factory leaves the monitor null. The object still works for manual and
            // virtual port calls.
            if (factory == null)
            {
                return;
            }
            portPresenceMonitor = factory.GetMonitor();

        }
    }
}
