/*
 * Registers the media channel and RTP log codes with LogManager, each with a fixed level and a
 * composite format string whose placeholders the logging caller fills in order. The static
 * registered flag turns every call after a completed one into a no-op, so calling it more than
 * once registers nothing twice. By their messages the codes group into ranges: 200xx for the RTP
 * transport, 201xx for RTCP, 202xx for media channel send and receive, 204xx for channel
 * allocation and protocol, and 205xx for packetization and sequencing.
 */
using Ozeki;

namespace Ozeki.Media
{
  public static class RTPLogSource
  {
    private static bool registered = false;
    public static void RegisterLogCodes()
    {
      if (registered) return;
      // RTPPacket's header setters log this code with the property name ("Version", "Padding",
      // "Extension", "Marker" or "PayloadType") as {0}.
      Common.LogManager.RegisterLogMessage(LogLevel.Warn, 20002, "Invalid RTP packet. Property:{0}");
      // The codec packetization codes 20500 to 20507 put the caught exception in {0}; H263+ owns
      // 20500 and 20501 although it is listed after H263.
      Common.LogManager.RegisterLogMessage(LogLevel.Error, 20502, "H263 packetization failed. Ex:{0}");
      Common.LogManager.RegisterLogMessage(LogLevel.Error, 20503, "H263 depacketization failed. Ex:{0}");
      Common.LogManager.RegisterLogMessage(LogLevel.Error, 20500, "H263+ packetization failed. Ex:{0}");
      Common.LogManager.RegisterLogMessage(LogLevel.Error, 20501, "H263+ depacketization failed. Ex:{0}");
      Common.LogManager.RegisterLogMessage(LogLevel.Error, 20504, "H264 packetization failed. Ex:{0}");
      Common.LogManager.RegisterLogMessage(LogLevel.Error, 20505, "H264 depacketization failed. Ex:{0}");
      Common.LogManager.RegisterLogMessage(LogLevel.Error, 20506, "MPEG4 depacketization failed. Ex:{0}");
      Common.LogManager.RegisterLogMessage(LogLevel.Error, 20507, "MPEG4 packetization failed. Ex:{0}");
      // Allocation failure and an unknown protocol share the 204xx range and each take one
      // argument.
      Common.LogManager.RegisterLogMessage(LogLevel.Error, 20401, "Could not allocate media channel. LocalAddress:{0}");
      Common.LogManager.RegisterLogMessage(LogLevel.Error, 20400, "Not implemented media protocol: {0}");
      Common.LogManager.RegisterLogMessage(LogLevel.Info, 20000, "RTP channel created. LocalAddress:{0}, LocalPort:{1}");
      Common.LogManager.RegisterLogMessage(LogLevel.Error, 20001, "Cannot create RTP transport");
      // Send and receive variants differ only by code (20200 versus 20201, 20206 versus 20207), so
      // the caller picks the code by direction.
      Common.LogManager.RegisterLogMessage(LogLevel.Error, 20200, "No packet provider found when sending the media packet. Type:{0}");
      Common.LogManager.RegisterLogMessage(LogLevel.Error, 20201, "No packet provider found when receiving the media packet. Type:{0}");
      Common.LogManager.RegisterLogMessage(LogLevel.Trace, 20204, "Sending media. Type:{0}, PType:{1}");
      Common.LogManager.RegisterLogMessage(LogLevel.Trace, 20202, "Packet received. PType:{0}, Len:{1}, Seq#:{2}");
      Common.LogManager.RegisterLogMessage(LogLevel.Debug, 20203, "Adding packet provider. Type:{0}");
      // Codec errors take two arguments shown as {0}/{1}; 20215 uses the same pair at Trace level.
      Common.LogManager.RegisterLogMessage(LogLevel.Error, 20208, "Exception occurred when decoding packet. Codec:{0}/{1}");
      Common.LogManager.RegisterLogMessage(LogLevel.Error, 20209, "Exception occurred when encoding media data. Codec:{0}/{1}");
      Common.LogManager.RegisterLogMessage(LogLevel.Debug, 20206, "No codec found when sending media data. PayloadType:{0}");
      Common.LogManager.RegisterLogMessage(LogLevel.Debug, 20207, "No codec found when receiving media data. PayloadType:{0}");
      Common.LogManager.RegisterLogMessage(LogLevel.Info, 20205, "Updating crypto parameters. Local:{0}, Remote:{1}");
      Common.LogManager.RegisterLogMessage(LogLevel.Info, 20211, "Preferred codecs updated. Codecs:{0}");
      Common.LogManager.RegisterLogMessage(LogLevel.Info, 20212, "Supported codecs updated. Codecs:{0}");
      Common.LogManager.RegisterLogMessage(LogLevel.Info, 20213, "Selected encoder changed. Codec:{0}");
      Common.LogManager.RegisterLogMessage(LogLevel.Trace, 20214, "Enqueuing media data. MediaType:{0}");
      Common.LogManager.RegisterLogMessage(LogLevel.Trace, 20215, "Encoding media data. Codec:{0}/{1}");
      Common.LogManager.RegisterLogMessage(LogLevel.Info, 20210, "Media channel closed");
      // 20508 is a pass-through template at Trace level, so the whole message text comes from the
      // caller.
      Common.LogManager.RegisterLogMessage(LogLevel.Trace, 20508, "{0}");
      Common.LogManager.RegisterLogMessage(LogLevel.Debug, 20008, "Transport closed");
      Common.LogManager.RegisterLogMessage(LogLevel.Info, 20003, "Connecting to remote host. Address:{0}, Port:{1}");
      // 20004 and 20007 take six values in the same order, PType through Padding, so received and
      // sent packets log alike.
      Common.LogManager.RegisterLogMessage(LogLevel.Error, 20005, "Error RTP packet received: {0}");
      Common.LogManager.RegisterLogMessage(LogLevel.Trace, 20004, "RTP packet received. PType:{0}, Len:{1}, Seq#:{2}, Time:{3}, Marker:{4}, Padding:{5}");
      Common.LogManager.RegisterLogMessage(LogLevel.Trace, 20007, "RTP packet sent. PType:{0}, Len:{1}, Seq#:{2}, Time:{3}, Marker:{4}, Padding:{5}");
      Common.LogManager.RegisterLogMessage(LogLevel.Debug, 20006, "RTP transport layer closed");
      // Unlike 20006 for RTP, closing the RTCP transport (20102) is registered at Error level.
      Common.LogManager.RegisterLogMessage(LogLevel.Info, 20100, "RTCP channel created. LocalAddress:{0}, LocalPort:{1}");
      Common.LogManager.RegisterLogMessage(LogLevel.Error, 20101, "Cannot create RTCP transport");
      Common.LogManager.RegisterLogMessage(LogLevel.Error, 20102, "RTCP transport layer closed");
      // Sequencer codes: 20509 takes the last and current sequence numbers, 20510 one dropped
      // number, 20511 the received then the expected SSRC.
      Common.LogManager.RegisterLogMessage(LogLevel.Warn, 20509, "RTP packet out of sequence, last seq#: {0}, current seq#: {1}.");
      Common.LogManager.RegisterLogMessage(LogLevel.Warn, 20510, "Throw RTP packet out of sequence, seq#: {0}.");
      Common.LogManager.RegisterLogMessage(LogLevel.Trace, 20511, "Different SSRC received in sequencer: received {0} expected {1}.");
      // The flag is set only after every code is registered, so an exception midway leaves it
      // false and a later call runs every registration again.
      registered = true;
    }
  }

}
