using Ozeki.Common;
using Ozeki.VoIP;

namespace Ozeki.PBX
{
    /// <summary>
    /// Specifies SRTP configuration.
    /// </summary>
    public class OzDialProperties
    {
        /// <summary>
        /// Gets SRTP mode.
        /// </summary>
        public SRTPMode SRTPMode { get; internal set; }

        /// <summary>
        /// Gets CallType.
        /// </summary>
        public CallType? CallType { get; internal set; }

        /// <summary>
        /// Initializes a new instance with the specified call type and SRTP mode.
        /// </summary>
        /// <param name="callType">CallType</param>
        /// <param name="srtpMode">SRTPMode</param>
        public OzDialProperties(CallType? callType, SRTPMode srtpMode)
        {
            // A null call type means no call type was specified.
            SRTPMode = srtpMode;
            CallType = callType;
        }
    }
}
