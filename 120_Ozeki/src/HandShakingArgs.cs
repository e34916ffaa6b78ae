/*
 * Carries the account, requested page and user agent of a WebSocket handshake as event data. All
 * three values are set once in the constructor and are read-only afterwards, because the setters
 * are private.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// A class to store the particular details of the performed handshaking action. (Websocket Protocol).
    /// </summary>
    public class HandShakingArgs : EventArgs
    {
        /// <summary>
        /// Property, the account connected to the performed Handshaking. 
        /// </summary>
        public OzConf_P Account { get; private set; }

        /// <summary>
        /// Property, the web page from the Handshaking. 
        /// </summary>
        public string Page { get; private set; }

        /// <summary>
        /// Property, the user agent from the Handshaking. 
        /// </summary>
        public string User_Agent { get; private set; }

        /// <summary>
        /// Constructor of the class. 
        /// </summary>
        /// <param name="account">Account which initialized the connection.</param>
        /// <param name="page">The webpage where the connections was initialized.</param>
        /// <param name="userAgent">The user agent of the connector.</param>
        public HandShakingArgs(OzConf_P account, string page, string userAgent)
        {
            // The arguments are stored as given, with no null check or decoding, so a null or
            // still-encoded page reaches handlers unchanged.
            Account = account;
            Page = page;
            User_Agent = userAgent;
        }
    }
}
