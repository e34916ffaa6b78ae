using System;
using System.IO;
using System.Windows.Threading;
using System.Linq;
using Newtonsoft.Json;

namespace Ozeki
{
    public class Loader_P2P_MyOzeki : OzLoader
    {
        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureP2PMyOzeki.Instance);
        }

        public static void Main(string[] args)
        {
            OzFeatureP2PMyOzeki.StartHidden = args.Contains("/minimized");
            OzFeatureP2PMyOzeki.DoStartAiChat = args.Contains("/ozekiai");

            OzProgramInitializer_Windows.TakeOver();
            Loader_Browser_CEF.TakeOver();

            if (OzExecutionLevel.Instance.IsExecutedAsAdmin())
            {
                return;
            }

            createDataDir();
            addToWindowsStartup();
            limitLoadedExtensions();

            OzEmbeddedResourceManager.CacheSpace = isDebug() ? OzCacheSpace.Disk : OzCacheSpace.Temp;
            OzEmbeddedResourceManager.Instance.LoadResourceCache();

            OzProgram.ApplicationProfile = new OzAppProfileMyOzekiClient();

            setupTrayIcon();

            OzProgram.StartAsSingleInstance(args);
        }

        private static void createDataDir()
        {
            string dataDirName = "OzekiChatClientWindows.Net10";
            if (isDebug())
            {
                dataDirName += "_Debug";
            }

            ZenbeNex.CreateExplicitDataDir(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Ozeki", dataDirName));
        }

        private static void addToWindowsStartup()
        {
            if (isDebug())
            {
                return;
            }

            // Skip if running in portable mode (datadir already has content)
            string dataDir = ZenbeNex.DataDir;
            if (Directory.Exists(dataDir) && Directory.EnumerateFileSystemEntries(dataDir, "*", SearchOption.TopDirectoryOnly).ToList().Count > 1)
            {
                return;
            }

            if (OzFeatureP2PMyOzeki.IsRegisteredInStartup())
            {
                return;
            }

            OzFeatureP2PMyOzeki.RegisterInStartup();
        }

        private static void setupTrayIcon()
        {
            OzFeatureTrayIcon.TrayIconProviderType = typeof(OzTrayIconWindows);
            OzFeatureTrayIcon.Instance.Setup();
            OzFeatureTrayIcon.Instance.Icon.Initialize();
            OzProgramInitializer_Windows.MainWindow = ((OzTrayIconWindows)OzFeatureTrayIcon.Instance.Icon).Form;
        }

        private static void limitLoadedExtensions()
        {
            OzFeatureExtensions.ExtensionLoadMode = OzExtensionLoadMode.LoadLimited;
            OzFeatureExtensions.AllowedExtensions.Add("Ozeki.Platform.Ext.SysDrawing");
            OzFeatureExtensions.AllowedExtensions.Add("Ozeki.Platform.Ext.Windows");
            OzFeatureExtensions.AllowedExtensions.Add("Ozeki.Ext.TrayIcon");
            OzFeatureExtensions.AllowedExtensions.Add("Ozeki.Ext.TrayIcon.Windows");
            OzFeatureExtensions.AllowedExtensions.Add("Ozeki.Ext.Browser.CEF");
            OzFeatureExtensions.AllowedExtensions.Add("Ozeki.Ext.P2P.MyOzeki");
        }

        private static bool isDebug()
        {
            bool debugConfigured = false;
#if DEBUG
            debugConfigured = true;
#endif
            return debugConfigured;
        }
    }
}
