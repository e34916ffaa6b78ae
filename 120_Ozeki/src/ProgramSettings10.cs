/*
 * Product-specific values that Init copies into ProgramSettings and Labeling; OzAppProfile10 calls
 * Init before it builds the kernel. The four port fields here feed the HTTP and HTTPS port
 * settings of ProgramSettings.
 */
namespace Ozeki
{
    public static class ProgramSettings10
    {
        /// <summary>
        /// The unsuffixed pair maps to HTTPS and the Http pair to HTTP; for example, ReleasePort
        /// 9515 becomes ProgramSettings.ReleasePortHTTPS.
        /// </summary>
        public static int ReleasePort = 9515;

        public static int ReleasePortHttp = 9513;

        public static int DebugPort = 9520;

        public static int DebugPortHttp = 9518;

        public static void Init()
        {
            ProgramInit.Instance.WriteEventLog("Programsettings Init");
            ProgramSettings.OzekiPubKey = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA1Leqnq84L7hZibnYINVZXly36L+v7SFr8AFFSA2cu1r708mTb5uqiZsDGyYeqQ/xa/07neRSuBTHTaVQmBuHNfP9diYuygihFS66Kg3ob7fz8rdCovFzVE3pLedCjacFFVGuS+Pt2zaco4tsjD63tAMkGhc3u9WLNUeMUb3M1xvXa/zlSzcfqUbrs78BllWdtpXDF978GCTwoCXjmFIQ3AhVNCM/vxKcViRBtLa7ck/oU0vdrdDKdy5OWHeLG8l37Ft79lwnmni4PH2TzCtshdw323OrkzQXoxocAvDegK2JuqL8jG+b/dMzNMvwvIT+jIjT2x2/GqvNIO2E2v5/6QIDAQAB";
            ProgramSettings.Obfuscator = "SmartAssembly";
            ProgramSettings.ProductName = "Ozeki 10";
            ProgramSettings.ProductCode = "OZK";
            ProgramSettings.Protection = true;
            ProgramSettings.LoginPolicy = OzLoginPolicy.Login_NotRequired_WithDefaultPassword;
            // These assignments replace the ProgramSettings defaults; fields not assigned here,
            // such as AutoExec, UseWebsocket and the P2P ports, keep their defaults.
            ProgramSettings.ProductID = 19;
            ProgramSettings.DebugPortHTTPS = DebugPort;
            ProgramSettings.DebugPortHTTP = DebugPortHttp;
            ProgramSettings.ReleasePortHTTPS = ReleasePort;
            ProgramSettings.ReleasePortHTTP = ReleasePortHttp;

            ProgramInit.Instance.Mode = OzRunMode.Service;

            Labeling.ProductName = "Ozeki 10";
            Labeling.ProductSlogen = "Discover what you can build!";
            Labeling.OzekiLogo = "Resources\\WebIcons\\ozekilogo.ico";
            // The version label is derived from the running MasterVersion with three components
            // rather than a fixed string.
            Labeling.ProductVersion = OzFeatureMyComputer.MasterVersion.ToString(3);
            Labeling.ProductGuid = "ff275233-2c25-48dd-826c-bf712dc5ca96";
            Labeling.ProductDomain = "vendor.example";
            Labeling.ProductDownloadPage = "702";
            Labeling.ServiceName = "Ozeki10";
            Labeling.ProductEmail = "info@vendor.example";
            Labeling.ProductWebsite = "www.vendor.example";
            Labeling.ProductLogo = "Resources\\WebIcons\\homeicon.png";
            Labeling.CompanyName = "Ozeki Ltd.";
            ProgramInit.Instance.WriteEventLog("Programsettings Init end");
        }
    }
}
