/*
 * A process-wide registry of TCP client protocol objects, built on a weak item manager and created
 * lazily through Instance. Adding and removing go straight to the base manager. Stop takes the
 * current set of clients and disconnects each one, logging how many there are.
 */
using System;
using System.Collections.Generic;
using Ozeki;

namespace Ozeki {
    /// <summary>
    /// Stores connections
    /// </summary>
    [OzA_Icon("OzConnectionManager_icon.svg")]
    [OzA_NiceTypeName("TCP connections")]
    public class OzP_TCPClient_Manager : OzItemManagerWeak<OzP_TCPClient>, IOzTCPClient_Manager
    {
        static OzP_TCPClient_Manager _instance;

        public override bool MasterAdd(OzP_TCPClient item, OzUpdateEventType eventMode, out string errorMessage)
		{
            return base.MasterAdd(item, eventMode, out errorMessage);
		}

        public override bool MasterRemove(OzP_TCPClient item, bool raiseEvent, bool DisposeAfterRemove)
		{
			return base.MasterRemove(item, raiseEvent, DisposeAfterRemove);
        }

		/// <summary>
		/// Close all established TCP connections.
		/// </summary>
		public void Stop()
		{
			// The clients are collected into a list first, and the disconnect loop runs over that
			// list rather than over the live selection.
			List<OzP_TCPClient> clients = Select().Query();
			OzLogger.Log(BootLoader.LogSource, LogLevel.Info, "Killing " + clients.Count + " TCP connections");
            foreach (OzP_TCPClient client in clients)
			{
				client.Disconnect();
			}
		}

        /// <summary>
        /// get Instance
        /// </summary>
        public static OzP_TCPClient_Manager Instance {
            get {
                // Double-checked creation: the check outside the lock skips locking once the
                // instance exists, and the check inside stops two racing threads from each
                // building one.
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

                    _instance = new OzP_TCPClient_Manager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// The constructor is private, so Instance is the only way to get a manager.
        /// </summary>
        private OzP_TCPClient_Manager() { }

        private static readonly object _sync = new Object();
    }
}
