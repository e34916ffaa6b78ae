/*
 * Converts between RTSP method names and the RtspMethod enum in both directions, with UNKNOWN as
 * the fallback each way.
 */
using System;

namespace Ozeki.Camera
{
    internal static class RtspMethodEx
    {
        /// <summary>
        /// Called as a plain static method, not as an extension. Matching goes through ToUpper, so
        /// "play" gives PLAY and "Get_Parameter" gives GET_PARAMETER; text matching no listed name
        /// gives UNKNOWN, and null text throws NullReferenceException.
        /// </summary>
        internal static RtspMethod AsRtspMethod(string text)
        {
            switch (text.ToUpper())
            {
                case "UNKNOWN": return RtspMethod.UNKNOWN;
                case "OPTIONS": return RtspMethod.OPTIONS;
                case "DESCRIBE": return RtspMethod.DESCRIBE;
                case "SETUP": return RtspMethod.SETUP;
                case "PLAY": return RtspMethod.PLAY;
                case "TEARDOWN": return RtspMethod.TEARDOWN;
                case "ANNOUNCE": return RtspMethod.ANNOUNCE;
                case "REDIRECT": return RtspMethod.REDIRECT;
                case "GET_PARAMETER": return RtspMethod.GET_PARAMETER;
                case "SET_PARAMETER": return RtspMethod.SET_PARAMETER;
                case "PLAY_NOTIFY": return RtspMethod.PLAY_NOTIFY;
                case "PAUSE": return RtspMethod.PAUSE;
                case "RECORD": return RtspMethod.RECORD;
                default: return RtspMethod.UNKNOWN;
            }
        }

        /// <summary>
        /// Inverse of AsRtspMethod: each listed member maps back to a name that parses to the same
        /// member, so a round trip keeps the value; any enum value outside the list gives
        /// "UNKNOWN".
        /// </summary>
        internal static string AsRtspString(this RtspMethod method)
        {
            switch (method)
            {
                case RtspMethod.UNKNOWN: return "UNKNOWN";
                case RtspMethod.OPTIONS: return "OPTIONS";
                case RtspMethod.DESCRIBE: return "DESCRIBE";
                case RtspMethod.SETUP: return "SETUP";
                case RtspMethod.PLAY: return "PLAY";
                case RtspMethod.TEARDOWN: return "TEARDOWN";
                case RtspMethod.ANNOUNCE: return "ANNOUNCE";
                case RtspMethod.REDIRECT: return "REDIRECT";
                case RtspMethod.GET_PARAMETER: return "GET_PARAMETER";
                case RtspMethod.SET_PARAMETER: return "SET_PARAMETER";
                case RtspMethod.PLAY_NOTIFY: return "PLAY_NOTIFY";
                case RtspMethod.PAUSE: return "PAUSE";
                case RtspMethod.RECORD: return "RECORD";
                default: return "UNKNOWN";
            }
        }
    }
}
