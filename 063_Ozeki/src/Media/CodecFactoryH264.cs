using System.Linq;

namespace Ozeki.Media
{
    /// <summary>
    /// Factory for H.264 video; payload number is negotiated dynamically, while the description
    /// carries the H264 payload type with the 90000 Hz video clock.
    /// </summary>
    class CodecFactoryH264 : ICodecFactory
    {
        /// <summary>
        /// Specifies the codec payload type from codec(s) RTP:
        /// http://www.iana.org/assignments/rtp-parameters
        /// </summary>
        public CodecPayloadType PayloadType
        {
            get { return CodecPayloadType.Dynamic; } 
        }

        /// <summary>
        /// Get encoding name for the codec described by this factory
        /// Example: For the codec describing iLBC Raw Payload format it will return "iLBC".
        /// </summary>
        public string EncodingName { get { return "H264"; } }

        /// <summary>
        /// Creates standard compliant codec (without fmtp string).
        /// </summary>
        /// <returns>The created codec.</returns>
        public ICodec CreateCodec()
        {
            return new CodecH264();
        }

        /// <summary>
        /// Creates codec with overridden fmtp parameters.
        /// </summary>
        /// <param name="fmtpString">Fmtp parameters to use.</param>
        public ICodec CreateCodec(string fmtpString)
        {
            // The fmtp string is passed through unchanged; a null value falls back to
            // packetization-mode=1 inside the codec constructor.
            return new CodecH264(fmtpString);
        }

        /// <summary>
        /// Creates codec description.
        /// </summary>
        /// <remarks>
        /// All factory implementations must override this method to provide codec description.
        /// This method is extensively used during SDP parsing and generating.
        /// </remarks>
        /// <returns>Codec description.</returns>
        public CodecDescription CreateDescription()
        {
            // Video uses a 90 kHz RTP clock and a single channel, so one second of video advances
            // the timestamp by 90000.
            return new CodecDescription(CodecPayloadType.H264, EncodingName, 90000, 1, GetMediaType());
        }

        /// <summary>
        /// Returns the media type specified by this factory.
        /// </summary>
        public MediaType GetMediaType()
        {
            return MediaType.VIDEO;
        }

        public string GetFmtpValue()
        {
            // This must stay equal to the default fmtp used by CodecH264, so an offered codec and
            // one created without fmtp agree.
            return "packetization-mode=1";
        }

        public int DefaultPacketizationTime()
        {
            return 20;
        }
    }
}
