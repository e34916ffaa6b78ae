using System;
using System.Text.Json.Serialization;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Configuration for built-in media inactivity timeout monitoring.
    /// All timeout values are in seconds.
    /// </summary>
    public sealed class MediaInactivityTimeoutConfig
    {
        /// <summary>
        /// Maximum time with no inbound audio packets during an active call.
        /// </summary>
        public int AudioTimeoutSeconds { get; set; }

        /// <summary>
        /// Maximum time with no inbound audio packets while call is on hold.
        /// </summary>
        public int AudioOnHoldTimeoutSeconds { get; set; }

        /// <summary>
        /// Grace period before timeout monitoring starts after media is ready (call connected) and
        /// no first RX packet has been observed yet.
        /// </summary>
        public int AudioStartupGraceSeconds { get; set; }

        /// <summary>
        /// Whether RTCP packets are counted as activity for timeout detection.
        /// RTCP is periodic but does not carry audio, so enabling this may mask
        /// one-way audio failures. Default: true.
        /// </summary>
        public bool CountRtcpAsActivity { get; set; } = true;
    }

    /// <summary>
    /// Represents a frame either on the Control or Data channel
    /// </summary>
    public class SIPFrame
    {
        /// <summary>
        /// Type of the message or request
        /// </summary>
        public enum FrameType
        {
            /// <summary>
            /// A plain SIP message frame carries the raw SIP text in Data, while the ping and pong
            /// values mark keep-alive exchanges on the channel.
            /// </summary>
            SipMessage,
            KeepAlivePing,
            KeepAlivePong
        }

        /// <summary>
        /// Type of the message or request
        /// </summary>
        public required FrameType Type { get; init; }

        /// <summary>
        /// Data, in case of SIP type its the raw SIP data.
        /// </summary>
        public required string Data { get; init; }
    }
}
