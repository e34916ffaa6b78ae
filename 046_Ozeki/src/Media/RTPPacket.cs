/*
 * Models one RTP packet: Decode parses a received buffer into header fields and a payload, and
 * Encode or the Bytes property builds the wire form from those fields. Header setters check values
 * against RTP limits, log code 20002 for bad ones and set ErrorPacket, which Decode resets to
 * false before parsing so it reflects that packet alone. Bytes caches the first encoding;
 * SetPayload clears the cache, while changing header fields does not.
 */
using System;
using Ozeki.Common;
using Ozeki.Network;
using Ozeki.VoIP;

namespace Ozeki.Media
{
  public class RTPPacket : EventArgs , IPacket
  {
    private ILog logger = LogManager.GetLogger("RTP.RTPPacket");
    private byte[] rawData;
    /// <summary>
    /// V starts at 2, the only version the setter accepts without flagging the packet.
    /// </summary>
    private uint V = 2;
    private uint M;
    private uint P;
    private uint PT;
    private uint X;
    private byte[] _buffer;
    public static int FixedHeaderLength = 12;
    public static int MaxPayloadBufferSize = 128000;

    /// <summary>
    /// Set by setter checks or by Decode on malformed input; only the start of Decode resets it.
    /// </summary>
    public bool ErrorPacket = false;

    public RTPPacket()
    {
    }

    public uint Version
    {
      get { return V; }
      set
      {
        if (value != 2)
        {
          LogManager.LogWithCode(logger, 20002, "Version");
          ErrorPacket = true;
        }
        V = value;
      }
    }

    public uint Padding
    {
      get { return P; }
      set
      {
        if (value != 0)
        {
          LogManager.LogWithCode(logger, 20002, "Padding");
          ErrorPacket = true;
        }
        P = value;
      }
    }

    public uint Extension
    {
      get { return X; }
      set
      {
        // A nonzero extension bit is logged but leaves ErrorPacket unchanged; Decode skips past
        // the extension header instead.
        if (value != 0)
        {
          LogManager.LogWithCode(logger, 20002, "Extension");
        }
        X = value;
      }
    }

    public uint CSRCCount { get; set; }

    public uint Marker
    {
      get { return M; }
      set
      {
        // Decode masks the marker to one bit, so this check only fires for direct assignments.
        if ((value != 0) && (value != 1))
        {
          LogManager.LogWithCode(logger, 20002, "Marker");
          ErrorPacket = true;
        }
        M = value;
      }
    }

    public bool IsMarked()
    {
      return (M == 1);
    }

    public int PayloadType
    {
      get { return (int)PT; }
      set
      {
        // Payload type is seven bits, 0 to 127; Decode's mask keeps it in range, so only direct
        // assignments can trip this.
        if ((0 > value) || (value > 127))
        {
          LogManager.LogWithCode(logger, 20002, "PayloadType");
          ErrorPacket = true;
        }
        PT = (uint)value;
      }
    }

    public UInt16 SequenceNumber { get; set; }

    public uint Timestamp { get; set; }

    public uint SSRCIdentifier { get; set; }

    public Byte[] Payload { get; private set; }

    public uint PayloadLength { get; private set; }

    /// <summary>
    /// Gets the bytes of the RTP packet.
    /// </summary>
    public byte[] Bytes
    {
      get
      {
        // Encodes on first access and returns that same array afterwards; a header change made
        // after the first read only shows up once SetPayload clears the cache.
        return _buffer ?? (_buffer = Encode());
      }
    }

    public static RTPPacket Decode(byte[] bytes)
    {
      var result = new RTPPacket();
      try
      {
        result.ErrorPacket = false;
        // Worked example: a first word of 0x80600001 gives version 2, no padding, extension or
        // CSRCs, marker 0, payload type 96 and sequence number 1.
        uint w = Bigendian.BigendianToUInt32(bytes, 0);
        result.Version = (w >> 30) & 3;
        result.Padding = (w >> 29) & 1;
        result.Extension = (w >> 28) & 1;
        result.CSRCCount = (w >> 24) & 15;
        result.Marker = (w >> 23) & 1;
        result.PayloadType = (int)(w >> 16) & 127;
        result.SequenceNumber = (UInt16)(w & 0xffff);
        result.Timestamp = Bigendian.BigendianToUInt32(bytes, 4);
        result.SSRCIdentifier = Bigendian.BigendianToUInt32(bytes, 8);
        // Header length grows from the fixed 12 bytes by the extension header and the CSRC list;
        // padding is trimmed from the end.
        uint headerLength = 12;
        uint paddingLength = 0;

        if (result.Extension != 0)
        {
          headerLength += 4;
          // The extension header follows the CSRC list at 12 + 4 * CSRCCount, and its 16-bit
          // length in 32-bit words sits 2 bytes into it, hence 14.
          UInt16 extensionLength = Bigendian.BigendianToUInt16(bytes, 14 + (int)result.CSRCCount * 4);
          headerLength += extensionLength * 4u;
        }

        if (result.Padding == 1)
        {
          // The last byte holds the padding count; a padded packet is still flagged by the Padding
          // setter even when it parses.
          paddingLength = bytes[bytes.Length - 1];
        }
        headerLength += result.CSRCCount * 4;

        // The sum is taken in ulong so a large extension length cannot wrap; on failure Payload
        // stays null and PayloadLength stays 0.
        if ((ulong)headerLength + paddingLength > (ulong)bytes.Length)
        {
          result.ErrorPacket = true;
        }
        else
        {
          result.PayloadLength = (uint)(bytes.Length - headerLength - paddingLength);
          result.Payload = new byte[result.PayloadLength];
          Array.Copy(bytes, headerLength, result.Payload, 0, result.PayloadLength);
        }
      }
      catch (Exception)
      {
        // Any exception during parsing, such as a read past a short buffer, yields an error packet
        // instead of propagating.
        result.ErrorPacket = true;
      }
      // The source buffer is kept whether or not parsing succeeded.
      result.rawData = bytes;
      return result;
    }

    public byte[] Encode()
    {
      UInt32 firstDWord = 0;
      // Each field is ORed in and shifted left by the width of the next field, ending with the
      // sequence number in the low 16 bits. Only the 12-byte fixed header is written, so the
      // extension bit and CSRC count are encoded as zero.
      firstDWord = (firstDWord | V) << 1;
      firstDWord = (firstDWord | P) << 1;
      firstDWord = firstDWord << 4;
      firstDWord = firstDWord << 1;
      firstDWord = (firstDWord | M) << 7;
      firstDWord = (firstDWord | PT) << 16;
      firstDWord = (firstDWord | SequenceNumber);

      // Only the 12-byte fixed header plus PayloadLength bytes are written; CSRCs, extension and
      // padding from a decoded packet are not carried into the output.
      byte[] rtpPacketByteStream = new byte[12 + PayloadLength];
      PacketOperations.WordCopy(PacketOperations.BigEndianDWord(firstDWord), rtpPacketByteStream, 0);
      PacketOperations.WordCopy(PacketOperations.BigEndianDWord(Timestamp), rtpPacketByteStream, 1);
      PacketOperations.WordCopy(PacketOperations.BigEndianDWord(SSRCIdentifier), rtpPacketByteStream, 2);
      // Copies only PayloadLength bytes, so Payload may be a larger array with data in its front
      // part.
      Array.Copy(Payload, 0, rtpPacketByteStream, 12, PayloadLength);

      return rtpPacketByteStream;
    }

    public void SetPayload(byte[] bytes, int length)
    {
      // The array is stored by reference, and clearing _buffer makes the next Bytes read
      // re-encode.
      PayloadLength = (uint)length;
      Payload = bytes;
      _buffer = null; // Dispose buffer
    }
  }
}
