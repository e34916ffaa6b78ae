/*
 * Event data pairing a WebSocket connection with the parameters of its request. Both are fixed in
 * the constructor behind private setters. The dictionary is held by reference, so later changes
 * made by its creator are visible to handlers.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// A class to store the received websocket message details. 
    /// </summary>
    public class OzSocketMessageReceivedArgs : EventArgs
    {
        /// <summary>
        /// The collection of parameters set in the request. 
        /// </summary>
        public Dictionary<string, string> Parameters { get; private set; }

        /// <summary>
        /// The connection which has provided the message. 
        /// </summary>	
        public OzP_Websocket Connection { get; private set; }

        /// <summary>
        /// Constructor of the class, fills up the fields with the given parameters.
        /// </summary>
        public OzSocketMessageReceivedArgs(OzP_Websocket connection, Dictionary<string, string> parameters)
        {
            Connection = connection;
            Parameters = parameters;
        }
    }
}
