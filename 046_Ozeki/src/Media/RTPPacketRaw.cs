using System;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.Media
{
  /// <summary>
  /// This is an alternative implementation of the RTP packet handling,
  ///   it handles data as raw byte array.
  /// </summary>
  public class RTPPacketRaw : IPacket
  {
    /// <summary>
    /// Keeps the header bytes, including CSRC list and extension, apart from the payload, so
    /// GetPacketBytes reproduces the header unchanged. Padding is not stripped and stays at the end
    /// of Payload.
    /// </summary>
    public const int MinHeaderLength = 12;

    public readonly int Version;
    public readonly bool Padding;
    public readonly bool Extension;
    public readonly int CsrcCount;
    public readonly bool Marker;
    public readonly int PayloadType;
    public readonly ushort SequenceNumber;
    public readonly uint Timestamp;
    public readonly uint Ssrc;
    public readonly byte[] Header;
    /// <summary>
    /// Writable; GetPacketBytes uses whatever array it holds at call time.
    /// </summary>
    public byte[] Payload;

    /// <summary>
    /// returns a newly allocated byte[] of the packet
    /// </summary>
    public byte[] Bytes
    {
      get
      {
        return GetPacketBytes();
      }
    }

    public RTPPacketRaw(byte[] packet)
    {
      // Input shorter than the fixed header, or whose CSRC list or extension runs past the end,
      // throws.
      if (packet.Length < MinHeaderLength)
      {
        throw new ArgumentNullException("packet");
      }
      var word = Bigendian.BigendianToUInt32(packet, 0);
      Version = (int)(word >> 30) & 3;
      Padding = ((word >> 29) & 1) == 1;
      Extension = ((word >> 28) & 1) == 1;
      CsrcCount = (int)(word >> 24) & 15;
      Marker = ((word >> 23) & 1) == 1;
      PayloadType = (int)(word >> 16) & 127;
      SequenceNumber = (ushort)(word & 0xffff);
      Timestamp = Bigendian.BigendianToUInt32(packet, 4);
      Ssrc = Bigendian.BigendianToUInt32(packet, 8);

      // handle extension header
      int headerLength = MinHeaderLength + CsrcCount * 4;
      // The extension length is the second 16-bit word after the CSRC list, in 32-bit words.
      // Example: 2 CSRCs and length 1 give 12 + 8 + 4 + 4 = 28 header bytes.
      if (Extension)
      {
        if (headerLength + 4 > packet.Length)
        {
          throw new ArgumentNullException("packet");
        }
        var extensionLength = Bigendian.BigendianToUInt16(packet, headerLength + 2);
        headerLength += 4 + extensionLength * 4;
      }
      if (headerLength > packet.Length)
      {
        throw new ArgumentNullException("packet");
      }

      // store the header and payload as a raw byte array
      Header = new byte[headerLength];
      Buffer.BlockCopy(packet, 0, Header, 0, headerLength);
      var payloadLength = packet.Length - headerLength;
      Payload = new byte[payloadLength];
      Buffer.BlockCopy(packet, headerLength, Payload, 0, payloadLength);
    }

    /// <summary>
    /// make the whole packet out of the passed in header and payload
    /// </summary>
    /// <returns>packet bytes</returns>
    public byte[] GetPacketBytes()
    {
      // Allocates a new array on every call, including each read of Bytes.
      var packet = new byte[Header.Length + Payload.Length];
      Buffer.BlockCopy(Header, 0, packet, 0, Header.Length);
      Buffer.BlockCopy(Payload, 0, packet, Header.Length, Payload.Length);
      return packet;
    }
  }
}
