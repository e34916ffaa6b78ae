/*
 * Process-wide product settings with default ports and flags, which a product-specific Init
 * overwrites at startup.
 */
namespace Ozeki
{
    public static class ProgramSettings
    {
        /// <summary>
        /// Has no initializer, so it stays 0 until a product Init sets it.
        /// </summary>
        public static int ProductID;

        public static int ReleasePortHTTPS = 9515;

        public static int ReleasePortHTTP = 9513;

        public static int DebugPortHTTPS = 9520;

        public static int DebugPortHTTP = 9518;

        /// <summary>
        /// The P2P ports have defaults only here; ProgramSettings10.Init leaves them unchanged.
        /// </summary>
        public static int ReleasePortP2P = 9530;

        public static int DebugPortP2P = 9532;

        public static string OzekiPubKey = "";


        public static string Obfuscator = "DotfuscatorCE";

        public static string ProductName = "Framework";

        public static string ProductCode = "OZF";

        public static bool Protection = true;

        public static OzLoginPolicy LoginPolicy = OzLoginPolicy.Login_NotRequired_WithDefaultPassword;

        public static string AutoExec = "";

        public static bool UseWebsocket = true;
    }
}
