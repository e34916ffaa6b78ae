using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// A tunnel the relay forwards data through: the connection it came in on (PIncomming, leg A)
    /// and, once the destination station linked in, the connection to the destination
    /// (PToDestination, leg B). PDUs that arrive before the destination is linked wait in buffer.
    /// State goes "waiting for instruction" -> "waiting for link" -> "waiting for connection" ->
    /// "forwarding".
    /// </summary>
    [OzA_NiceTypeName("Tunnel")]
    public class OzControlledTunnel : OzManagedItem
    {
        public List<OzPDU> buffer = new List<OzPDU>();

        public OzControlledTunnel()
        {
        }

        public OzControlledTunnel(OzP pIncomming)
        {
            ID = Guid.NewGuid().ToString("N");
            PIncomming = pIncomming;
            State = "waiting for instruction";
            Created = OzDateTime.Now;
            Last = Created;
        }

        public OzP PIncomming { get; set; }

        public OzP PToDestination { get; set; }

        [OzA_List("State", Order = 10)]
        public string State { get; set; }

        [OzA_List("Protocol", Order = 20)]
        public string Protocol { get; set; }

        [OzA_List("From", Order = 30)]
        public string EndpointSource { get; set; }

        [OzA_List("To station", Order = 40)]
        public string To { get; set; }

        [OzA_List("Through", Order = 50)]
        public string Through { get; set; }

        [OzA_List("To endpoint", Order = 60)]
        public string EndpointDestination { get; set; }

        [OzA_List("Created", Order = 70)]
        public DateTime Created { get; set; }

        [OzA_List("Last activity", Order = 80)]
        public DateTime Last { get; set; }

        public override string ToString()
        {
            return ID + " " + EndpointSource + " -> " + To + " (" + State + ")";
        }
    }
}
