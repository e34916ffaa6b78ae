using System.Text;

namespace Ozeki.Media
{
  /// <summary>
  /// Container class to be able to transfer all data in one object and all information about media packages. It can be a single video frame or audio packet.
  /// It also can contain one or more RTP packets and other information which can be handy during the transaction.
  /// </summary>
  public class MediaData : EventArgs
  {
    /// <summary>
    /// MediaData constructor with explicit parameters.
    /// </summary>
    /// <param name="mediaType">Represents the type of the data (VIDEO or AUDIO).</param>
    /// <param name="timestamp">Timestamp of the MediaData object.</param>
    /// <param name="data">Media data (video frame or audio packet).</param>
    public MediaData(MediaType mediaType, uint timestamp, byte[] data)
    {
      MediaType = mediaType;
      Timestamp = timestamp;
      // The data array is stored by reference, not copied.
      Data = data;
      _rtpPackets = new List<RTPPacket>();
    }

    /// <summary>
    /// Provides property for getting the value of a mediaType field.
    /// </summary>
    public MediaType MediaType { get; private set; }

    /// <summary>
    /// Media data property.
    /// </summary>
    public byte[] Data { get; set; }

    /// <summary>
    /// Timestamp of the packet as a property.
    /// </summary>
    public uint Timestamp { get; set; }

    /// <summary>
    /// Gets the related RTP packets as a copy.
    /// </summary>
    /// <returns>A new list containing the packets as a copy of internal list.</returns>
    public List<RTPPacket> GetRtpPackets()
    {
      // A copy is returned so callers cannot change the internal list; the packets themselves are
      // shared.
      return new List<RTPPacket>(_rtpPackets);
    }

    /// <summary>
    /// Sets the related RTP packets to a copy of the given list of packets.
    /// </summary>
    /// <param name="list">List to copy.</param>
    public void SetRtpPackets(List<RTPPacket> list)
    {
      // The list is copied, so later changes to the caller's list do not affect this object.
      _rtpPackets = new List<RTPPacket>(list);
    }

    /// <summary>
    /// Object printout.
    /// </summary>
    /// <returns>The sring representation of the object.</returns>
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("Media type: ");
      sb.Append(MediaType);
      sb.Append(", Data length: ");
      // Throws when Data is null.
      sb.Append(Data.Length);
      sb.Append(", Timestamp: ");
      sb.Append(Timestamp);
      return sb.ToString();
    }

    private List<RTPPacket> _rtpPackets;
  }
}
