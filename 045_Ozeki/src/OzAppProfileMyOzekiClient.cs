/*
 * Builds the application profile for the chat client: its constructor fills the static program
 * settings and labeling values, then creates the kernel the profile runs. Because Init is called
 * from the constructor, those settings are only in place once a profile object exists.
 */
namespace Ozeki
{
    public class OzAppProfileMyOzekiClient : OzAppProfile
    {
        public OzAppProfileMyOzekiClient()
        {
            // Init runs before the kernel object is created, so the settings are already filled
            // when the kernel is constructed.
            OzProgramSettingsMyOzekiClient.Init();
            Kernel = new ZaltaVelMyOzekiClient();
        }
    }

    public static class OzProgramSettingsMyOzekiClient
    {
        public static void Init()
        {
            ProgramSettings.OzekiPubKey = "";

            ProgramSettings.Obfuscator = "SmartAssembly";

            ProgramSettings.ProductName = "Ozeki Client";
            ProgramSettings.ProductCode = "OCL";

            ProgramSettings.Protection = true;
            ProgramSettings.LoginPolicy = OzLoginPolicy.LoginOnly;
            ProgramSettings.ProductID = -1;

            // The run mode is set to Production in every build, including debug builds that get a
            // separate data directory in the loader.
            ProgramInit.Instance.Mode = OzRunMode.Production;

            Labeling.ProductName = "Ozeki Client";
            Labeling.ProductSlogen = "Ozeki Chat is a great tool to communicate with your friends and devices. " +
                "You can use Ozeki chat to send and receive text messages, files, videos and other content. " +
                "It is secure and reliable. It gives instant feedback about whether your messages have been received, viewed or in case of devices processed.";
            Labeling.OzekiLogo = "ozekichat.ico";

            Labeling.ProductGuid = "7f6d2339-719a-49f3-bbd5-3307a0678404";
            Labeling.ProductDomain = "chatservice.example";
            Labeling.ProductDownloadPage = "702";

            Labeling.ServiceName = "OzekiClient";

            Labeling.ProductEmail = "info@chatservice.example";
            Labeling.ProductWebsite = "www.chatservice.example";

            Labeling.ProductLogo = "Resources\\WebIcons\\homeicon.png";
            Labeling.CompanyName = "Ozeki Ltd.";
        }
    }
}
