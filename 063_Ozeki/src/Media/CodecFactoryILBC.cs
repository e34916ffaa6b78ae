using System;
using System.Text;

namespace Ozeki.Media
{
    /// <summary>
    /// Codec factory for iLBC codec.
    /// </summary>
    class CodecFactoryiLBC : ICodecFactory
    {
        private int _mode;

        /// <summary>
        /// Payload type of described codec without ideal codec point codec factory must set it to the Dynamic value.
        /// </summary>
        /// <remarks>
        /// Payload type of described codec without ideal codec point codec factory must set it to the Dynamic enum value.
        /// </remarks>
        public CodecPayloadType PayloadType { get { return CodecPayloadType.Dynamic; } }

        /// <summary>
        /// Get encoding name for the codec described by this factory
        /// Example: For the codec describing iLBC Raw Payload format it will return "iLBC".
        /// </summary>
        /// <remarks>
        /// Encoding name is used to construct RTP media description that contains codec specification.
        /// </remarks>
        public string EncodingName { get { return "iLBC"; } }

        public CodecFactoryiLBC(int mode)
        {
            _mode = mode;
        }

        /// <summary>
        /// Creates standard compliant codec (without fmtp string).
        /// </summary>
        /// <returns>The created codec.</returns>
        /// <remarks>
        /// All factory implementations must override this method to return fully working codec implementation.
        /// This method is extensively used during SDP parsing.
        /// </remarks>
        public ICodec CreateCodec()
        {
            return new CodeciLBC(_mode);
        }

        /// <summary>
        /// Creates codec with overridden fmtp parameters.
        /// </summary>
        /// <param name="fmtpString">Fmtp parameters to use.</param>
        /// <remarks>
        /// All factory implementations must override this method to return fully working codec implementation.
        /// This method is extensively used during SDP parsing and generating.
        /// </remarks>
        public ICodec CreateCodec(string fmtpString)
        {
            // Mode 0 comes back for missing or unparsable fmtp, and only 20 or 30 ms produce a
            // codec; any other mode returns null, so callers must check.
            int mode = ParseFmtpString(fmtpString);
            if (mode == 20 || mode == 30)
            {
                return new CodeciLBC(mode);
            }
            return null;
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
            // iLBC runs at 8000 Hz mono.
            return new CodecDescription(CodecPayloadType.ILBC, EncodingName, 8000, 1, GetMediaType());
        }

        /// <summary>
        /// Returns the media type specified by this factory.
        /// </summary>
        /// <returns>Media type that described codec uses.</returns>
        public MediaType GetMediaType()
        {
            return MediaType.AUDIO;
        }

        public string GetFmtpValue()
        {
            // Example: a factory built with 30 advertises "mode=30".
            return $"mode={_mode.ToString()}";
        }

        /// <summary>
        /// Accepts a single "mode=N" pair; returns 0 when there is no "=", the key is not exactly
        /// "mode", or the value is not an integer.
        /// </summary>
        public static int ParseFmtpString(string fmtpString)
        {
            // fmtp="mode=30"
            int mode = 0;
            // A null fmtpString throws here, and extra "=" parts after the value are ignored.
            string[] fmtp_params = fmtpString.Split('=');
            if (fmtp_params.Length < 2)
            {
                return mode;
            }
            if (fmtp_params[0] == "mode")
            {
                int.TryParse(fmtp_params[1], out mode);
            }
            return mode;
        }
    }
}
