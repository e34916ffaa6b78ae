// Stand-in for the absent VoIP SDK: the RTP audio (RFC 3550) of a call leg the PBX ends itself
// (a call to one of its apps) or a softphone's call: G.711 mu-law (0) or A-law (8) packets arriving on the port of its
// SDP are decoded into 8 kHz 16-bit PCM for the call's audio receiver, and the PCM sent into the
// call is encoded and sent to the address and port of the other side's SDP.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public class RTPAudioChannel : IDisposable
    {
        static readonly AudioFormat Pcm = new AudioFormat(8000, 1, 16, 20);
        readonly UdpClient _socket;
        readonly Action<AudioData> _received;
        IPEndPoint _remote;
        ICodec _codec;
        readonly uint _ssrc = (uint)Guid.NewGuid().GetHashCode();
        ushort _sequence;
        uint _timestamp;

        /// <summary>Listens on the first free even port from port to maxPort; sends in the first G.711 type of the remote offer.</summary>
        public RTPAudioChannel(int port, int maxPort, SDPMessage remote, Action<AudioData> received)
        {
            for (; _socket == null && port <= maxPort; port += 2)
                try { _socket = new UdpClient(new IPEndPoint(IPAddress.Any, port)); Port = port; }
                catch (SocketException) { }
            if (_socket == null) throw new SocketException((int)SocketError.AddressAlreadyInUse);
            _received = received;
            SetRemote(remote);
            new Thread(Receive) { IsBackground = true, Name = "RTP " + Port }.Start();
        }

        /// <summary>Sends to the address and port of the remote SDP (an offer, or the answer to the channel's own offer) in its first G.711 type.</summary>
        public void SetRemote(SDPMessage remote)
        {
            var media = remote == null ? null : remote.Media.FirstOrDefault(m => m.MediaType == "audio");
            PayloadType = media == null ? 0 : media.PayloadTypes.FirstOrDefault(pt => pt == 0 || pt == 8);
            _codec = CodecFor(PayloadType);
            IPAddress ip;
            if (media != null && IPAddress.TryParse(remote.GetMediaAddress(media), out ip)) _remote = new IPEndPoint(ip, media.Port);
        }

        public int Port { get; private set; }
        public int PayloadType { get; private set; }

        /// <summary>The SDP answer of the channel at address: its port, its G.711 type and telephone-events (101).</summary>
        public SDPMessage Answer(string address)
        {
            var answer = SDPMessage.CreateAudio(address, Port);
            answer.Media[0].PayloadTypes.RemoveAll(pt => pt != 101 && pt != PayloadType);
            return answer;
        }

        static ICodec CodecFor(int payloadType)
        {
            return payloadType == 0 ? new CodecG711uLaw() : payloadType == 8 ? new CodecG711ALaw() : (ICodec)null;
        }

        public void Send(AudioData data)
        {
            if (_remote == null || data == null || data.Data == null) return;
            var packet = new RTPPacket { PayloadType = PayloadType, SequenceNumber = _sequence++, Timestamp = _timestamp, SSRCIdentifier = _ssrc };
            byte[] payload = _codec.Encode(data.Data);
            _timestamp += (uint)payload.Length;
            packet.SetPayload(payload, payload.Length);
            try { _socket.Send(packet.Bytes, packet.Bytes.Length, _remote); }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
        }

        void Receive()
        {
            while (true)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] data;
                try { data = _socket.Receive(ref from); }
                catch (ObjectDisposedException) { return; }
                catch (SocketException) { continue; }
                var packet = RTPPacket.Decode(data);
                var codec = packet.ErrorPacket ? null : CodecFor(packet.PayloadType);
                if (codec != null) _received(new AudioData(Pcm, codec.Decode(packet.Payload)));
            }
        }

        public void Dispose() { _socket.Dispose(); }
    }
}
