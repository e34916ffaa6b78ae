/*
 * A client app profile picks the run mode from the OS and the UseBuiltInWebserver flag, then
 * installs a ZaltaVel_ChatClient as its Kernel. Initalization creates the log source and config
 * and registers six features. It then takes either the base initialization path or calls
 * InitializeFeatures directly. Start2 and Stop2 only forward to the desktop GUI created there.
 */
using Ozeki.TrayIcon.Extension.Browser;
using Ozeki.TrayIcon.Extension.Browser.Webserver;
using Ozeki.Common;
using Ozeki.Common.Platform.Windows;
using System;

namespace Ozeki
{
    public class OzAppProfileClient : OzAppProfile
    {
        public OzAppProfileClient()
        {
            // set program mode
            if (OzDeviceDescriptionHelper.Instance.OsType == Common.OsType.Win)
            {
                // The flag defaults to false, so ForegroundPlugin is chosen unless
                // UseBuiltInWebserver is set before this constructor runs.
                if (ZaltaVel_ChatClient.UseBuiltInWebserver)
                    ProgramInit.Instance.Mode = OzRunMode.SystemTrayPluginSingle;
                else
                    ProgramInit.Instance.Mode = OzRunMode.ForegroundPlugin;
            }
            else
            {
                ProgramInit.Instance.Mode = OzRunMode.Server;
            }

            // init settings           
            Labeling.OzekiLogo = "ozekichat.ico";

            Kernel = new ZaltaVel_ChatClient();
        }
    }
    
    public class ZaltaVel_ChatClient : ZaltaVel10
    {
       
        private OzDesktopGUI DesktopGUI;
        /// <summary>
        /// Both the profile constructor and Initalization read this flag. Changing it between those
        /// two calls gives a run mode and an init path that don't match.
        /// </summary>
        public static bool UseBuiltInWebserver = false;        

        public override void Initalization()
        {
            // Log init            
            OzProgram.LogSource = OzLogSource.Create("Kernel");
            OzLogger.Log(OzProgram.LogSource, LogLevel.Info, "Configuring Chat client system");
            CreateConfig();
           
            // add essential features
            OzFeatureManager.Instance.Add(OzFeatureExtensionsPlatform.Instance);
            OzFeatureManager.Instance.Add(OzFeatureExtensionsSystem.Instance);
            OzFeatureManager.Instance.Add(OzFeatureExtensionsApps.Instance);
            OzFeatureManager.Instance.Add(OzFeatureEmbeddedResources.Instance);
            OzFeatureManager.Instance.Add(OzFeatureUserActivity.Instance);
            OzFeatureManager.Instance.Add(OzFeatureTrayIcon.Instance);
           
            if (UseBuiltInWebserver)
            { 
                DesktopGUI = new OzDesktopGUI();
                //run init from base
                base.Initalization();
            }
            else
            {
                OzFeatureManager.Instance.InitializeFeatures();              
                DesktopGUI = new OzDesktopGUI();
            }
            OzLogger.Log(OzProgram.LogSource, LogLevel.Info, "System: " + Environment.OSVersion.ToString());
        }
        
        /// <summary>
        /// DesktopGUI is assigned only in Initalization, so calling Start2 or Stop2 before it
        /// throws a NullReferenceException.
        /// </summary>
        protected override void Start2()
        {
            DesktopGUI.Start();
        }

        protected override void Stop2()
        {
            DesktopGUI.Stop();
        }
    }
}
