using System;


namespace Ozeki.Media
{
  /// <summary>
  /// Contains RTP packet related datas.
  /// </summary>
  public class RTPPacketInfo : EventArgs
  {
    /// <summary>
    /// Version of the packet.
    /// </summary>
    public uint Version { get; internal set; }

    /// <summary>
    /// Padding identifier of the packet.
    /// </summary>
    public uint Padding { get; internal set; }
	
	/// <summary>
	/// Extension identifier of the packet.
	/// </summary>
    public uint Extension { get; internal set; }
	
	/// <summary>
	/// Contributing source count.
	/// </summary>
    public uint CSRCCount { get; internal set; }
	
	/// <summary>
	/// Marker bit
	/// </summary>
    public uint Marker { get; internal set; }
	
	/// <summary>
	/// Payload type of the packet
	/// </summary>
    public int PayloadType { get; internal set; }
	
	/// <summary>
	/// Sequence number of the packet.
	/// </summary>
    public UInt16 SequenceNumber { get; internal set; }
	
	/// <summary>
	/// Timestamp of the packet.
	/// </summary>
    public uint Timestamp { get; internal set; }
	
	/// <summary>
	/// Sync source id of the packet.
	/// </summary>
    public uint SSRCIdentifier
	{
	  // Internal setters: code outside this assembly can only read the values.
	  get;internal set;
	}

	/// <summary>
	/// Gets the RTP payload.
	/// </summary>
    public Byte[] Payload { get; internal set; }

	/// <summary>
	/// Gets the length of the payload.
	/// </summary>
    public uint PayloadLength { get; internal set; }


	/// <summary>
	/// Gets the bytes of the RTP packet.
	/// </summary>
	public byte[] Bytes
	{
	  // Filled from RTPPacket.Bytes, so it holds the encoded packet, not necessarily the received
	  // bytes.
	  get;internal set;
	}

  }

  /// <summary>
  /// Builds the read-only packet view handed to event handlers.
  /// </summary>
  public static class InternalRTPPacketInfoEx
  {
    /// <summary>
    /// Reading packet.Bytes encodes the packet and caches the result on it. Payload is the same
    /// array instance, so writes to it show in both objects.
    /// </summary>
    public static RTPPacketInfo FromRtpPacket(RTPPacket packet)
    {
      return new RTPPacketInfo
      {
        Bytes = packet.Bytes,
        CSRCCount = packet.CSRCCount,
        Extension = packet.Extension,
        Marker = packet.Marker,
        Padding = packet.Padding,
        Payload = packet.Payload,
        PayloadLength = packet.PayloadLength,
        PayloadType = packet.PayloadType,
        SequenceNumber = packet.SequenceNumber,
        SSRCIdentifier = packet.SSRCIdentifier,
        Timestamp = packet.Timestamp,
        Version = packet.Version,
      };
    }
  }

}
