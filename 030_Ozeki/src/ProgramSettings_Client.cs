/*
 * Fills the shared ProgramSettings and Labeling static values with the client product's run mode,
 * identity, branding and login and protection options. Init is meant to run once per process, and
 * the InitDone flag turns any later call into a no-op.
 */
namespace Ozeki
{
    // Init settings
    public static class ProgramSettings_Client
    {
        public static bool InitDone { get; private set; }

        static ProgramSettings_Client()
        {
            InitDone = false;
        }

        public static void Init()
        {
            // Repeat calls return here, so values that other code changes after the first Init are
            // not written over again.
            if (InitDone)
                return;

            // OzAppProfileClient's constructor also writes ProgramInit.Instance.Mode, so whichever
            // of the two runs last decides the mode.
            ProgramInit.Instance.Mode = OzRunMode.Server;

            ProgramSettings.OzekiPubKey = "";
            ProgramSettings.Obfuscator = "SmartAssembly";
            ProgramSettings.ProductName = "Ozeki Client";
            ProgramSettings.ProductCode = "OCL";
            ProgramSettings.Protection = true;    
            ProgramSettings.LoginPolicy = OzLoginPolicy.PublicKey;    
           
            ProgramSettings.ProductID = -1;

            Labeling.OzekiLogo = "ozekichatclient.ico";
            Labeling.ProductName = "Ozeki Client";
            Labeling.ProductSlogen = "Ozeki Chat is a great tool to communicate with your friends and devices. You can use Ozeki chat to send and receive text messages, files, videos and other content. It is secure and reliable. It gives instant feedback about whether your messages have been received, viewed or in case of devices processed.";
            Labeling.ProductGuid = "7f6d2339-719a-49f3-bbd5-3307a0678404";
            Labeling.ProductDomain = "chatvendor.example";
            Labeling.ProductDownloadPage = "702";
            Labeling.ServiceName = "OzekiClient";
            Labeling.ProductEmail = "info@chatvendor.example";
            Labeling.ProductWebsite = "www.chatvendor.example";
            Labeling.ProductLogo = "Resources\\WebIcons\\homeicon.png";
            Labeling.CompanyName = "Ozeki Ltd.";

            // Set only after every assignment. If an exception is thrown partway, InitDone stays
            // false and the next call repeats the whole sequence.
            InitDone = true;
        }
    }
}
