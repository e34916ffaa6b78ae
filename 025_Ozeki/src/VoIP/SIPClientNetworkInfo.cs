/*
 * Holds a SIP client's local address, transport type and public endpoint, and can also serve as
 * event data. It is built either from a local address and a transport, or from a connected
 * transport plus a discovered public endpoint. Update merges newer values into an existing
 * instance.
 */
using Ozeki.Network;
using System;
using System.Net;
namespace Ozeki.VoIP
{
    public class SIPClientNetworkInfo : EventArgs
    {
        public string LocalAddress { get; internal set; }
        public TransportType TransportType { get; private set; }
        public IPEndPoint PublicEndPoint { get; internal set; }

        public SIPClientNetworkInfo()
        {
        }

        public SIPClientNetworkInfo(string localAddress, TransportType transportType)
        {
            LocalAddress = localAddress;
            TransportType = transportType;
        }

        public SIPClientNetworkInfo(TransportInfo transportInfo, IPEndPoint publicEndPoint)
        {
            // A transport without a local endpoint yields a null LocalAddress.
            LocalAddress = transportInfo.LocalEndPoint != null ? transportInfo.LocalEndPoint.Address.ToString() : null;
            PublicEndPoint = publicEndPoint;
            TransportType = transportInfo.Protocol;
        }              
    }

    public static class SIPClientNetworkInfoEx
    {
        /// <summary>
        /// Only non-empty values are copied, so a partial update never clears known data;
        /// TransportType is never changed here.
        /// </summary>
        public static void Update(this SIPClientNetworkInfo info, SIPClientNetworkInfo networkInfo)
        {
            if (!String.IsNullOrEmpty(networkInfo.LocalAddress))
            {
                info.LocalAddress = networkInfo.LocalAddress;
            }
            if (networkInfo.PublicEndPoint != null)
            {
                info.PublicEndPoint = networkInfo.PublicEndPoint;
            }
        }
    }
}
