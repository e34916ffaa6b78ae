/*
 * Describes one listening transport by its address, transport type and port, and compares by all
 * three values, so equal settings count as the same key in hashed collections.
 */
using System.Net;
using Ozeki.Network;

namespace Ozeki.PBX;

public class OzTransportInfo
{
    public OzTransportInfo(string listendedAddress, TransportType transportType, int port)
    {
        ListenedAddress = listendedAddress;
        TransportType = transportType;
        Port = port;
    }

    public override bool Equals(object obj)
    {
        OzTransportInfo id2 = obj as OzTransportInfo;
        if (id2 == null)
        {
            return false;
        }

        return id2.TransportType == TransportType
               && id2.Port == Port
               && id2.ListenedAddress == ListenedAddress;
    }

    public override int GetHashCode()
    {
        // The sum of the three hashes matches for equal instances, as Equals requires.
        return ListenedAddress.GetHashCode()
               + Port.GetHashCode()
               + TransportType.GetHashCode();
    }

    public string ListenedAddress { get; private set; }
    public TransportType TransportType { get; private set; }
    public int Port { get; private set; }
}
