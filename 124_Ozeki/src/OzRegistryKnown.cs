using System;
using Microsoft.Win32;

namespace Ozeki
{
    /// <summary>
    /// Provides static access to specific known Windows registry values and configurations.
    /// </summary>
    public class OzRegistryKnown
    {
        /// <summary>
        /// Gets the status of the proxy server in logged in user's context.
        /// </summary>
        /// <param name="proxyserver">The address of the proxy server. May be null if not found; a default address if an exception occurred.</param>
        /// <param name="proxyEnabled">True if proxy is enabled; false if disabled.</param>
        /// <param name="error">The error message if an exception occurred; null if successful.</param>
        /// <returns>Always returns true; an exception is reported through <paramref name="error"/>.</returns>
        public static bool ProxyEnabled(out string proxyserver, out bool proxyEnabled, out string error)
        {
            try
            {
                // Opened writable although only read; a missing key returns null and the next line
                // throws into the catch.
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings", true);

                // The unboxing cast needs a REG_DWORD; an absent value (null) or another type
                // throws and yields the fallback results.
                if ((int)key.GetValue("ProxyEnable") == 1)
                {
                    proxyEnabled = true;
                }
                else
                {
                    proxyEnabled = false;
                }

                // Null when ProxyServer is absent while ProxyEnable exists.
                proxyserver = (string)key.GetValue("ProxyServer");
                error = null;
                return true;
            }
            catch (Exception e)
            {
                proxyEnabled = false;
                // On any failure the caller gets proxy disabled, a fixed loopback address and the
                // exception text, yet still true.
                proxyserver = "127.0.0.1:3128";
                error = e.Message;
                return true;
            }
        }

        /// <summary>
        /// Configures the proxy server settings in the Windows registry for the current user.
        /// </summary>
        /// <param name="proxyserver">The proxy server address in "server:port" format (e.g., "127.0.0.1:8080").</param>
        /// <param name="enabled">True to enable proxying; false to disable it.</param>
        /// <param name="error">The error message if an exception occurred; null if the operation was successful.</param>
        /// <returns>Returns true if the proxy settings were successfully configured; false if an exception occurred.</returns>
        public static bool ProxyConfigure(string proxyserver, bool enabled, out string error)
        {
            try
            {
                // Opened writable; lack of access or a missing key ends in the catch with false.
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings", true);

                // Stored as REG_DWORD 1 or 0, the form ProxyEnabled expects when reading.
                key.SetValue("ProxyEnable", enabled ? 1 : 0);
                // A null server leaves the existing ProxyServer value unchanged, so only the
                // enable flag is toggled.
                if (proxyserver != null)
                    key.SetValue("ProxyServer", proxyserver);

                error = null;
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
        }
    }
}
