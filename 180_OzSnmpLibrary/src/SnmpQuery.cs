/*
 * Sends one SNMP get for a single OID over UDP and returns the parsed reply. SnmpGet nests the
 * message as sequence(version, community, get-request PDU(request id, 0, 0, sequence(sequence(oid,
 * null)))). It encodes the message, waits up to five seconds for one datagram and hands that
 * datagram's bytes to SnmpResponse.
 */
using System.Net;
using System.Net.Sockets;

namespace OzSnmpLibrary {
    public class SnmpQuery : SnmpSequence {
        private readonly string host;
        private readonly int port;
        private readonly int version;

        /// <summary>
        /// Defaults to port 161 and version field 1.
        /// </summary>
        public SnmpQuery(string host) {
            this.host = host;
            port = 161;
            version = 1;
        }

        public SnmpQuery(string host, int version) {
            this.host = host;
            port = 161;
            this.version = version;
        }

        public SnmpQuery(string host, int port, int version) {
            this.host = host;
            this.port = port;
            this.version = version;
        }

        public SnmpResponse SnmpGet(string oid, string community) {
            // Generate request packet
            var varBindVlaue = new SnmpSequence();
            varBindVlaue.AddSnmpObject(new SnmpOid(oid));
            varBindVlaue.AddSnmpObject(new SnmpNull());

            var varBindSequence = new SnmpSequence();
            varBindSequence.AddSnmpObject(varBindVlaue);

            var request = new SnmpGetRequest();
            // The PDU's request id is a fixed constant, followed by an error status and error
            // index of zero, in SNMP order.
            request.AddSnmpObject(new SnmpInteger(0x2C3D));
            request.AddSnmpObject(new SnmpInteger(0));
            request.AddSnmpObject(new SnmpInteger(0));
            request.AddSnmpObject(varBindSequence);

            var requestPacket = new SnmpSequence();
            requestPacket.AddSnmpObject(new SnmpInteger(version));
            requestPacket.AddSnmpObject(new SnmpOctetString(community));
            requestPacket.AddSnmpObject(request);

            // Receiving status packets
            var receivePacket = new byte[0xFFFF];

            // Socket information
            var hostEndPoint = new IPEndPoint(Dns.GetHostEntry(host).AddressList[0], System.Convert.ToInt32(port));
            var socket = new Socket(hostEndPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            // Receive timeout in milliseconds; when it expires ReceiveFrom throws SocketException,
            // which SnmpGet turns into a null return.
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 5000);
            EndPoint remoteEndPoint = hostEndPoint;

            // Send packets
            socket.SendTo(requestPacket.GetBerEncoding(), requestPacket.GetBerEncoding().Length, SocketFlags.None,
                hostEndPoint);
            int length;

            try {
                // Reads a single datagram into the 65535-byte buffer, which is large enough for
                // any UDP datagram.
                length = socket.ReceiveFrom(receivePacket, ref remoteEndPoint);
            } catch (SocketException) {
                return null;
            }

            // Copies only the received bytes so SnmpResponse parses exactly the reply. Parse
            // errors raised in SnmpResponse propagate to the caller.
            var enc = new byte[length];
            for (var i = 0; i < length; i++) {
                enc[i] = receivePacket[i];
            }

            return new SnmpResponse(enc);
        }
    }
}
