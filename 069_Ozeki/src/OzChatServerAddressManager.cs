/*
 * Lazily created singleton item manager that resolves a chat account's domain to a server address.
 * FindChatServerAddress tries three sources in order and stops at the first success. It first
 * checks stored items whose Domain matches, then asks the HTTP server derived from the domain for
 * chat info, and finally reads a chat.txt file from the domain's root. Downloaded results are
 * returned to the caller but not stored here, so a domain missing from the store is downloaded
 * again on every lookup.
 */
namespace Ozeki
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Server address manager.
    /// </summary>
    public class OzChatServerAddressManager : OzItemManager<OzChatServerAddress>
    {
        //-------------------------------------------------------------
        #region Singleton
        //-------------------------------------------------------------
        private static readonly object _sync = new object();
        /// <summary>
        /// Created on the first read of Instance, under _sync.
        /// </summary>
        private static OzChatServerAddressManager _instance = null;

        /// <summary>
        /// Private, so Instance is the only way to get one. Construction also registers this object
        /// as the default manager for OzChatServerAddress items.
        /// </summary>
        private OzChatServerAddressManager()
        {
            this.Name = "ChatServerAddresss";
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzChatServerAddress), this);
        }

        /// <summary>
        /// Return the singleton instance.
        /// </summary>
        public static OzChatServerAddressManager Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists.
                // The inner test stops two threads that both passed the outer test from each
                // building a manager.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                            _instance = new OzChatServerAddressManager();
                    }
                }

                return _instance;
            }
        }
        #endregion
        //-------------------------------------------------------------
        #region Functions
        //-------------------------------------------------------------
        /// <summary>
        /// Finds the server address of the account's domain, first in the cache,
        /// then by downloading it from the server URL, then from the domain.
        /// </summary>
        public bool FindChatServerAddress(OzChatAccount account, out OzChatServerAddress serverAddress, out string errorMessage)
        {
            // The account's Domain is the key for all three lookups; a null account throws here.
            string domain = account.Domain;

            // Try to find it in the database (cache).
            List<OzChatServerAddress> addresses = Select().Where(x => x.Domain == domain).Query();
            // If several stored items share the domain, the first one returned by the query wins.
            if (addresses.Count > 0)
            {
                serverAddress = addresses[0];
                errorMessage = null;
                return true;
            }

            // Try to find it using the URL specified.
            if (downloadChatServerAddressUsingURL(domain, out serverAddress, out errorMessage))
                return true;

            // Try to find it using the @domain.
            else
                return downloadChatServerAddressUsingDomain(domain, out serverAddress, out errorMessage);
        }
        #endregion
        //-------------------------------------------------------------
        #region Static
        //-------------------------------------------------------------
        /// <summary>
        /// Converts a domain into a lower case http server address ending with "/" or "index.php".
        /// </summary>
        public static string convertDomainIntoHttpServer(string domain)
        {
            // Null or empty input gives null, which downloadChatServerAddressUsingURL turns into
            // "No server URL was specified."
            if (string.IsNullOrEmpty(domain))
                return null;

            string httpServer = domain.ToLowerInvariant();
            if (!httpServer.StartsWith("http"))
                httpServer = "https://" + httpServer;

            // An index.php ending is kept, so its query-string API can be used. Anything else gets
            // a trailing slash, so a file name can be appended.
            if (httpServer.EndsWith("index.php"))
            { /* Do nothing */ }
            else if (!httpServer.EndsWith("/"))
                httpServer = httpServer + "/";

            return httpServer;
        }

        //-------------------------------------------------------------
        #endregion
        //-------------------------------------------------------------
        #region Private
        //-------------------------------------------------------------
        private bool downloadChatServerAddressUsingURL(string domain, out OzChatServerAddress serverAddress, out string errorMessage)
        {
            // The domain is normalized first, so both the scheme and the trailing slash are
            // settled before the URI is built.
            string httpServer = convertDomainIntoHttpServer(domain);
            if (string.IsNullOrEmpty(httpServer))
            {
                errorMessage = "No server URL was specified.";
                serverAddress = null;
                return false;
            }

            string uri = "";
            if (httpServer.EndsWith("index.php"))
                uri = httpServer + "?api=chatinfo&a=udp";
            else
            {
                if (!httpServer.EndsWith("/"))
                    httpServer = httpServer + "/";
                uri = httpServer + "info.php?a=udp";
            }

            // A random suffix is appended so that a cached response is not returned for this GET.
            uri += CyneTraStrings.NoCacheRandomString();

            string response;
            // HttpGET fills errorMessage on failure, and it is passed straight back to the caller.
            if (!OzHttpClient.HttpGET(uri, out response, out errorMessage))
            {
                serverAddress = null;
                return false;
            }

            // Parse the response.
            if (!response.StartsWith("[OK]"))
            {
                // A response without the "[OK]" prefix is rejected; the error shows at most its
                // first 200 characters.
                errorMessage = "Invalid response. It did not start with [OK]. Received: " + CyneTraStrings.GetFrontWithDots(response, 200);
                serverAddress = null;
                return false;
            }

            // Replace strips every "[OK]" in the text, not only the leading one, before the lines
            // are split.
            response = response.Replace("[OK]", "").Trim();
            string[] lines = CyneTraStrings.SplitToLines(response);
            // One to three lines are accepted, but only the first line, the UDP address, is read.
            if (lines.Length < 1 || lines.Length > 3)
            {
                errorMessage = "Invalid response. At least one line is needed. Received: " + CyneTraStrings.GetFrontWithDots(response, 200);
                serverAddress = null;
                return false;
            }

            // Public address as the default.
            string udpStr = lines[0];

            // First line containing "0.0.0.0", just use the host of main server, containing index.php in it. 
            if (udpStr.StartsWith("0.0.0.0"))
            {
                string protocol;
                string host;
                string path;
                CyneTraStrings.GetProtocolHostPath(httpServer, out protocol, out host, out path);
                udpStr = udpStr.Replace("0.0.0.0", host);
            }

            // Domain keeps the caller's original text, while HttpAddress holds the normalized URL
            // without the info.php part.
            serverAddress = new OzChatServerAddress();
            serverAddress.Domain = domain;
            serverAddress.HttpAddress = httpServer;
            serverAddress.UdpAddress = udpStr;
            errorMessage = null;
            return true;
        }

        private bool downloadChatServerAddressUsingDomain(string domain, out OzChatServerAddress serverAddress, out string errorMessage)
        {
            // Always https, with the fixed file chat.txt at the domain root. The domain is not
            // normalized, so it must be a bare host name.
            string httpServer = "https://" + domain + "/" + "chat.txt";

            string response;
            if (!OzHttpClient.HttpGET(httpServer, out response, out errorMessage))
            {
                serverAddress = null;
                return false;
            }

            // Parse the response.
            if (!response.StartsWith("[OZEKICHAT]"))
            {
                // The file must begin with "[OZEKICHAT]"; otherwise only the first 200 characters
                // are quoted in the error.
                errorMessage = "Invalid response. It did not start with [OZEKICHAT]. Received: " + CyneTraStrings.GetFrontWithDots(response, 200);
                serverAddress = null;
                return false;
            }

            response = response.Replace("[OZEKICHAT]", "").Trim();
            // Blank lines are dropped, so empty lines between entries do not shift which line is
            // HTTP and which is UDP.
            string[] lines = response.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            // At least two lines are needed; any lines after the second are ignored.
            if (lines.Length < 2)
            {
                errorMessage = "Invalid response. At least two lines are needed. Received: " + CyneTraStrings.GetFrontWithDots(response, 200);
                serverAddress = null;
                return false;
            }

            // The first line is used verbatim as the HTTP address and the second as the UDP
            // address, without normalization.
            string http = lines[0];
            string udp = lines[1];

            serverAddress = new OzChatServerAddress();
            serverAddress.Domain = domain;
            serverAddress.HttpAddress = http;
            serverAddress.UdpAddress = udp;
            errorMessage = null;
            return true;
        }
        #endregion
    }
} // EOF namespace Ozeki
