using System;
using System.Linq;

namespace Ozeki.Media {
    public static class H264ProfileEx {
        /// <summary>
        /// Returns an H.264 profile from a Hexadecimal string. (SDP media description - profile-level-id="4D0029")
        /// </summary>
        /// <param name="hexProfile">H.264 profile encoded as a string.</param>
        /// <returns>H.264 profile</returns>
        public static H264Profile FromHexProfileId(string hexProfile) {
            // The whole string, level bytes included, becomes one integer. Non-hex text throws
            // FormatException.
            return (H264Profile)Convert.ToInt32(hexProfile, 16);
        }
    }
}
