using System;
using System.Net.NetworkInformation;

namespace Ozeki
{
    public static class OzNetworkUtilities
    {
        /// <summary>
        /// On Android and iOS this always returns true, so the port is not checked and may already
        /// be in use.
        /// </summary>
        public static bool PortIsAvailable(int port)
        {
            // On Android and iOS we skip the port availability check because:
            // - Android: "android.system.OsConstants.SO_REUSEPORT is unavailable" errors
            // - iOS: "Attempted to read or write protected memory" crashes
            // These platforms have strict networking restrictions that cause crashes
            // in the TCP connection checking code of System.Net.NetworkInformation
            if (CyneTraWindows.IsRunningOnAndroid() || CyneTraWindows.IsRunningOniOS()) {
                return true;
            }

            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            TcpConnectionInformation[] tcpConnInfoArray = ipGlobalProperties.GetActiveTcpConnections();

            // A port counts as busy if any TCP listener or any active TCP connection uses it
            // locally. UDP use is not checked.
            return !Array.Exists(ipGlobalProperties.GetActiveTcpListeners(), endPoint => endPoint.Port == port) &&
                   !Array.Exists(
                       tcpConnInfoArray,
                       connection => connection.LocalEndPoint.Port == port);
        }

        /// <summary>
        /// Recurses once per busy port with no upper bound. A long run of busy ports deepens the
        /// stack, and going past 65535 returns an invalid port number.
        /// </summary>
        public static int GetNextAvailablePort(int port)
        {
            if (PortIsAvailable(port))
            {
                return port;
            }

            return GetNextAvailablePort(port + 1);
        }
    }
}
