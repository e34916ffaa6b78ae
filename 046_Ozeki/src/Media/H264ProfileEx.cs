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
            // Only the leading profile byte becomes the integer; constraint and level bytes are skipped. Non-hex text throws
            // FormatException.
            string profileHex = hexProfile != null && hexProfile.Length > 2 ? hexProfile.Substring(0, 2) : hexProfile;
            return (H264Profile)Convert.ToInt32(profileHex, 16);
        }
    }
}
