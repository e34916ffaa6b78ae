/*
 * Event data pairing an RTPPacket with a remote IPEndPoint; both values are set in the constructor
 * and only readable outside.
 */
using System;
using System.Net;

namespace Ozeki.Media
{
    public class RTPPacketArgs : EventArgs
    {
        public RTPPacket RTPPacket { get; private set; }
        public IPEndPoint
            RemoteEndPoint
        { get; private set; }

        /// <summary>
        /// Stores both arguments as given, without null checks.
        /// </summary>
        public RTPPacketArgs(RTPPacket packet, IPEndPoint remoteEndPoint)
        {
            RTPPacket = packet;
            RemoteEndPoint = remoteEndPoint;
        }
    }
}
