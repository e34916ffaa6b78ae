using System;
using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// Internal class for establishing an http connection.
    /// Thread locking is based on event received, therefore
    /// WaitEvent HAS to be set before method return or thread terminates.
    /// </summary>
    class OzConnectionSetupRequest
    {
        /// <summary>
        /// The event starts unsignaled, so a waiter blocks until the runner sets it.
        /// </summary>
        public ManualResetEvent WaitEvent;  // Event runner modifies it to tell it's result
        public String RemoteEndpoint;
        public String RemoteStationID;

        /// <summary>
        /// True if connection established, false if aborted.
        /// </summary>
        public Boolean Established;

        /// <summary>
        /// Established stays false until the runner sets it, so a request that is signaled without
        /// being set reads as aborted.
        /// </summary>
        public OzConnectionSetupRequest(String remoteStationID, String endpoint)
        {
            // Setup signalling event
            WaitEvent = new ManualResetEvent(false);

            // Setup neccessary connection points
            RemoteEndpoint = endpoint;
            RemoteStationID = remoteStationID;
        }
    }

}
