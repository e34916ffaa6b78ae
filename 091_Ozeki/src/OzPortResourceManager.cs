using Ozeki;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Runtime.InteropServices;

namespace Ozeki
{
  /// <summary>
  /// Class for managing and allocating TCP and UDP ports
  /// </summary>
  public class OzPortResourceManagerFactory
  {
    /// <summary>
    /// Delegate: Creates a port manager instance
    /// </summary>
    /// <returns></returns>
    public delegate IOzPortResourceManager CreateManagerType();
    /// <summary>
    /// PortManager creation delegate
    /// </summary>
    public static CreateManagerType CreateManagerProcedure = null;

    /// <summary>
    /// Creates a port manager
    /// </summary>
    /// <returns></returns>
    public static IOzPortResourceManager CreatePortManager()
    {
      // A custom factory is used when one is installed. Otherwise every caller shares the one Mini
      // instance.
      if (CreateManagerProcedure == null)
      {
        return OzPortResourceManager_Mini.Instance;
      }
      else
      {
        return CreateManagerProcedure();
      }
    }
  }


  /// <summary>
  /// Provides simple IP port management functionalities for computers
  /// </summary>
  public class OzPortResourceManager_Mini : IOzPortResourceManager
  {
    /// <summary>
    /// Maximum port number an ip port can have
    /// </summary>    
    const int MAX = 65535;

    /// <summary>
    /// Minimum port number an ip port can have
    /// </summary>
    const int MIN = 1024;

    /// <summary>
    /// Register a client port for the specified owner
    /// </summary>
    /// <param name="owner">The owner of the port</param>
    /// <param name="transport">The type of the transport protocol</param>
    /// <param name="port">The port number</param>
    /// <returns>Port handler</returns>
    public virtual OzPortHandler RegisterClientPort(object owner, ProtocolType transport, int port)
    {
      // Only wraps the number; it checks no availability and reserves nothing.
      return new OzPortHandler(owner, transport, port)
      {
        Type = OzPortHandlerType.Client
      };
    }

    /// <summary>
    /// Release ressources
    /// </summary>
    /// <param name="handler">The port handler what is no longer needed</param>
    public virtual void ReleasePort(OzPortHandler handler)
    {
      if (handler == null)
      {
        return;
      }

      handler.Dispose();
    }

    /// <summary>
    /// Method for reserving a server port.
    /// If you use the default settings, the method will try to use the prefered port number.
    /// If the prefered port is already used or contains an invalid value. The method will look forward for the next available port.
    /// Once the method finds an available port, it creates an instance of <see cref="OzPortHandler"/> and returns it.
    /// Note, this instance must be disposed when the port is not needed by the <see cref="ReleasePort"/> method, otherwise the port will not be released properly.
    /// </summary>
    /// <param name="owner">Entity using the port.</param>
    /// <param name="protocol">Socket protocol type the service listens on (UDP or TCP).</param>
    /// <param name="prefered">The preffered port number.</param>
    /// <param name="checkSystemPorts">Specifies whether the method should check ports used by the system also or only the ports used by the necessary socket protocols (UDP or TCP).</param>
    /// <param name="dynamicPort">If the dynamicPort is true, the preffered port number is a way, if its value is missing or the preffered port is not available. In this case the method will look out for an another available port. If the dynamicPort is false and the tested port is not available, the method returns null.</param>
    /// <returns></returns>
    public virtual OzPortHandler RequestServerPort(object owner, ProtocolType protocol, int prefered = -1, bool checkSystemPorts = true, bool dynamicPort = true)
    {
      // In dynamic mode a busy or -1 preferred port is replaced by a search, so the returned port
      // may differ from the one asked for.
      if (dynamicPort)
      {
        // Get the next available port from the preferred port upwards, or downwards when none is available above it
        prefered = GetNextPort(protocol, prefered, checkSystemPorts);
      }
      else if (PortAvailabilityProvidedByOS)
      {
        if (!IsPortAvailable(protocol, prefered, checkSystemPorts))
        {
          OzLogger.Log(LogSource, LogLevel.Detailed, prefered + " " + protocol + " port is not available");
          prefered = -1;
        }
      }

      // -1 means no usable port, and the caller gets null instead of a handler.
      if (prefered == -1)
      {
        return null;
      }
      else
      {
        return new OzPortHandler(owner, protocol, prefered);
      }
    }

    /// <summary>
    /// Method for making socket reusable (http://msdn.microsoft.com/en-us/library/system.net.sockets.socket.reuseaddress%28v=vs.110%29.aspx).
    /// Note: Normally, once a socket is closed with the Socket.Close method, the associated port cannot be reused by a new socket until the operating system has had time to release it.
    /// If you do try to bind to this port, you will get a SocketException exception with SocketError.AddressAlreadyInUse. In certain cases, this delay is acceptable. 
    /// In other cases, this delay might be a hindrance to the operation of your application. To work around this problem,
    /// you should be aware that it is possible to establish more than one binding to the same local port. In fact, 
    /// it is possible to establish one TCP/IP binding for each of the IP addresses that are bound to the local machine,
    /// as long as all other parameters describing the connection are unique. This means that the combination of local port,
    /// local IP address, remote port, and remote IP address must be unique for each TCP/IP connection.
    /// Some applications might exhibit more desirable behavior if the SocketOptionName.ReuseAddress 
    /// option is set to true with the Socket.SetSocketOption method before the local endpoint is bound to the Socket.
    /// </summary>
    /// <param name="socket">The socket which should be reusable</param>
    /// <returns></returns>
    public virtual bool TryToMakeSocketReusable(Socket socket)
    {
      // Always reports success and leaves the socket unchanged.
      return true;
    }

    /// <summary>
    /// Returns the nearest available port on the specified protocol type (TCP or UDP) starting with the specified preferred port number
    /// If the nearesr avilable port is not available, method will try to found port towards the low port numbers
    /// </summary>
    /// <param name="transport">Protocol type to use</param>
    /// <param name="prefered">The preferred port number</param>
    /// <param name="checkSystemports">Whether the method should also check the system ports (recommended to be true)</param>
    /// <returns>The available port, or -1 when no available port has been found</returns>
    protected int GetNextPort(ProtocolType transport, int prefered = -1, bool checkSystemports = true)
    {
      if (prefered == -1)
      {
        // With no preference the search starts at 1024.
        prefered = MIN;
      }

      int original = prefered;

      // Stepping back one lets the increment at the top of the loop test the preferred port itself
      // first.
      prefered--;


      do
      {

        // The search stops once it has stepped past 65535. Example: preferred 65535 busy moves to
        // 65536, and the downward search starts.
        if (prefered > MAX)
        {
          break;
        }

        prefered++;

      } while (!IsPortAvailable(transport, prefered, checkSystemports));


      if (prefered <= MAX)
      {
        return prefered;
      }

      prefered = original;

      do
      {

        // Downward search from the original port. Example: original 1024 busy tests 1023, then
        // stops below MIN and returns -1.
        if (prefered < MIN)
        {
          break;
        }

        prefered--;

      } while (!IsPortAvailable(transport, prefered, checkSystemports));


      // A preferred port below 1024 can still be returned if it is free, because only results
      // under MIN are rejected.
      if (prefered >= MIN)
      {
        return prefered;
      }


      return -1;
    }


    /// <summary>
    /// Returns whether the specified port is available or not
    /// </summary>
    /// <param name="transport">Transport protocol</param>
    /// <param name="port">The port number to check</param>
    /// <param name="checkSystemPorts">Whether the method should also check the system ports (recommended to be true)</param>
    /// <returns>True when the specified port is available, false when it is not</returns>
    public virtual bool IsPortAvailable(ProtocolType transport, int port, bool checkSystemPorts = true)
    {
      return IsNetworkPortAvailable(transport, port);
    }
    /// <summary>
    /// Tells if the specified port is in use by another program
    /// </summary>
    /// <param name="type">Port type (UDP or TCP)</param>
    /// <param name="port">The port number to check</param>
    /// <returns>Returns true if the port is available</returns>
    public virtual bool IsNetworkPortAvailable(ProtocolType type, int port)
    {
      // port availability info is not not supported by the operating system.
      if (CyneTraWindows.IsRunningOnAndroid())
      {
        // On Android every port counts as free, since the platform gives no list of listeners.
        return true;
      }

      IPEndPoint[] lplisteners = new IPEndPoint[0];
      IPGlobalProperties ipprops = IPGlobalProperties.GetIPGlobalProperties();

      bool available = true;
      try
      {
        if (type == ProtocolType.Udp)
        {
          lplisteners = ipprops.GetActiveUdpListeners();
        }
        else if (type == ProtocolType.Tcp)
        {
          lplisteners = ipprops.GetActiveTcpListeners();
        }
        else
        {
          // Only UDP and TCP are checked; any other protocol is always reported as free.
          return true;
        }

      }
      catch
      {
      }

      foreach (IPEndPoint entry in lplisteners)
      {
        // Matches on the port number only, so a listener on any local address marks the port as
        // busy.
        if (entry.Port == port)
        {
          OzLogger.Log(LogSource, LogLevel.Detailed, port + " " + type + " port is busy.");
          available = false;
          break;
        }
      }

      return available;
    }


    /// <summary>
    /// Gets the fixed instance
    /// </summary>
    public static OzPortResourceManager_Mini Instance
    {
      get
      {
        // Double-checked lock, so concurrent first calls still create only one instance.
        if (_instance == null)
        {
          lock (_sync)
          {
            if (_instance == null)
            {
              _instance = new OzPortResourceManager_Mini();
            }
          }
        }

        return _instance;
      }
    }
    private static readonly object _sync = new object();

    private static OzPortResourceManager_Mini _instance;

    /// <summary>
    /// Log source instance
    /// </summary>
    public OzLogSource LogSource = OzLogSource.Create("Port resources");

    /// <summary>
    /// Whether this class should return only available ports or not
    /// If value is false, no checking on port availability, so return values may contain busy network ports
    /// </summary>
    public static bool PortAvailabilityProvidedByOS = true;
  }
}
