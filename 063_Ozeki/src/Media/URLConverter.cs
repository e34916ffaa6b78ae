namespace Ozeki.Media
{
    /// <summary>
    /// Class for building http or rtsp uri
    /// </summary>
    public static class URLConverter
    {
        /// <summary>
        /// Creates an uri depending on the protocol
        /// </summary>
        /// <param name="isHttp">The connection should be http or rtsp</param>
        /// <param name="host">The ip address of the camera</param>
        /// <param name="port">The port of the camera</param>
        /// <param name="username">Camera's username</param>
        /// <param name="password">Camera's password</param>
        /// <param name="session">The session of the server</param>
        /// <returns>The established uri for the devices</returns>
        public static string GetURL(bool isHttp, string host, int port,
                                string username, string password, string session)
        {
            // Only the RTSP form carries credentials and a session path. The HTTP form is just
            // host and port.
            if (isHttp)
            {
                return HttpAddress(host, port);
            }
            else
            {
                return RtspAddress(host, port, username, password, session);
            }
        }

        /// <summary>
        /// Creates an RTSP uri
        /// </summary>
        /// <param name="host">The ip address of the camera</param>
        /// <param name="port">The port of the camera</param>
        /// <param name="username">Camera's username</param>
        /// <param name="password">Camera's password</param>
        /// <param name="session">The session of the server</param>
        /// <returns>The established uri for the devices</returns>
        private static string RtspAddress(string host, int port, string username, string password, string session)
        {
            var address = GetAddress(host, port, username, password, session);
            return $"rtsp://{address}";
        }

        /// <summary>
        /// Creates an HTTP uri
        /// </summary>
        /// <param name="host">The ip address of the camera</param>
        /// <param name="port">The port of the camera</param>
        /// <returns>The established uri for the devices</returns>
        private static string HttpAddress(string host, int port)
        {
            var address = GetAddressHTTP(host, port);
            return $"http://{address}";
        }

        /// <summary>
        /// Creates an uri with the username and password
        /// </summary>
        /// <param name="host">The ip address of the camera</param>
        /// <param name="port">The port of the camera</param>
        /// <param name="username">Camera's username</param>
        /// <param name="password">Camera's password</param>
        /// <param name="session">The session of the server</param>
        /// <returns>The established uri for the devices</returns>
        private static string GetAddress(string host, int port, string username, string password, string session)
        {
            string http;
            string httpAddress = host + ":" + port;

            // The user-info part is added when either the username or the password is non-empty.
            if (!(string.IsNullOrEmpty(username) && string.IsNullOrEmpty(password)))
            {
                var auth = GetAuthentication(username, password);
                http = auth + "@" + httpAddress + "/" + session;
            }
            else
            {
                http = httpAddress + "/" + session;
            }

            return http;
        }

        /// <summary>
        /// Creates an HTTP uri
        /// </summary>
        /// <param name="host">The ip address of the camera</param>
        /// <param name="port">The port of the camera</param>
        /// <returns>The established uri for the devices</returns>
        private static string GetAddressHTTP(string host, int port)
        {
            return host + ":" + port;
        }

        /// <summary>
        /// Generates authentication to connect to the camera
        /// </summary>
        /// <param name="username">Camera's username</param>
        /// <param name="password">Camera's password</param>
        /// <returns>The established uri for the devices</returns>
        private static string GetAuthentication(string username, string password)
        {
            var result = string.Empty;

            if (!string.IsNullOrEmpty(username))
                result = System.Uri.EscapeDataString(username);

            // The password appears only together with a username. Both are inserted
            // URL-escaped.
            if ((!string.IsNullOrEmpty(username)) && (!string.IsNullOrEmpty(password)))
                result += ":" + System.Uri.EscapeDataString(password);

            return result;
        }
    } //end class
}
