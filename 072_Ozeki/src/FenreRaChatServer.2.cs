/*
 * Builds the app's logging and its menu of GUI pages. CreateGuiPages first calls setupLogging,
 * which creates the tunnel log source and then the application log source. Each source is kept out
 * of the syslog and written to its own text file. It then adds File, Edit, View and Help menus
 * whose entries open page types, two of them Page_Events bound to different log sources.
 */
namespace Ozeki 
{
    /// <summary>
    /// Chat application logic
    /// </summary>
    public partial class FenreRaChatServer
    {
        #region Page GUI creation
        void setupLogging()
        {
            setupTunnelLogging();
            setupAppLogging();
        }

        void setupAppLogging()
        {
            M.LogSource = OzLogSource.Create(AppName);

            //we do not log the application logs to the syslog, because we have a separate chatserver log for that
            OzSystemLogger.ExcludeFromSyslog(M.LogSource);
            // Writes to a folder and a file both named from AppName through
            // CyneTraStrings.ToFileName, given as a relative path, unlike the tunnel log, which
            // gets its directory from CreateDefaultLogDirectory.
            OzLogConsumerFile.CreateLogFile(M.LogSource, System.IO.Path.Combine(CyneTraStrings.ToFileName(AppName), CyneTraStrings.ToFileName(AppName) + ".txt"));
        }

        //we create a separate log file for the tunnel
        void setupTunnelLogging()
        {
            string logNameTunnel = "ChatProxyTunnel";
            // Stored in the logSourceTunnel field, which the runtime tunnel code logs to and the
            // Tunnel events page displays.
            logSourceTunnel = OzLogSource.Create(logNameTunnel);
            OzSystemLogger.ExcludeFromSyslog(logSourceTunnel);
            string logTunnelDirectory = OzSystemLogger.CreateDefaultLogDirectory(this.GetType(), "");

            //setup a log consumer
            OzLogConsumerFile logger = new OzLogConsumerFile(new OzLogConsumerFileConfig { LogDirectory = logTunnelDirectory, LogFilename = CyneTraStrings.ToFileName(logNameTunnel) + ".txt" });
            // Registering the consumer on the source sends the entries logged to logSourceTunnel
            // into this file.
            OzSystemLogger.RegisterLogConsumer(logSourceTunnel, logger);
        }
       
        /// <summary>
        /// Create gui pages for the application
        /// </summary>
        protected override void CreateGuiPages()
        {
            // Must run before the sitemap is built: the Tunnel events page receives
            // logSourceTunnel's value at the moment its init array is created, so calling this
            // later would capture a null source.
            setupLogging(); //setup application and tunnel logging

            //build your app's sitemap
            // 'File'-menu
            OzGSN FStmp = AppSitemap.AddChild("File", OzVisibility.Visible, "");                       
            FStmp.AddChildType("Home", typeof(Page_ChatServer_Home), OzVisibility.Visible, "Home.svg", OzSessionType.ActivatedPageSession);
            
            OzGSN ESItmp = AppSitemap.AddChild("Edit", OzVisibility.Visible, "");
            // Both Page_Events entries share one page type and differ only in the log source
            // passed as the init parameter; this one shows the OzFeatureMyOzeki log, which the web
            // server is also set to log to.
            ESItmp.AddChildTypeWithInitParam("Events", typeof(Page_Events), new object[] { OzFeatureMyOzeki.Instance.LogSource },
                OzVisibility.Visible, "log_icon.png", OzSessionType.ActivatedPageSession);
            ESItmp.AddChildTypeWithInitParam(PageName_TunnelEvents, typeof(Page_Events), new object[] { logSourceTunnel },
                OzVisibility.Visible, "log_icon.png", OzSessionType.ActivatedPageSession);            
            ESItmp.AddChildType("Preferences", typeof(Page_ChatServer_Settings), OzVisibility.Visible, "OzGPC_SmartWelcome_Cog.svg", OzSessionType.ActivatedPageSession);
            ESItmp.AddChildType(PageName_ChatControlPanel, typeof(Page_ChatServer_ControlPanel), OzVisibility.Visible, "users3plus.svg", OzSessionType.ActivatedPageSession);
            
            // View-menu
            OzGSN VStmp = AppSitemap.AddChild("View", OzVisibility.Visible, "");
            VStmp.AddChildType(PageName_ChatClient, typeof(Page_ChatServer_ChatClient), OzVisibility.Visible, "MessageSettings_top_menu.svg", OzSessionType.ActivatedPageSession); 

            // Help-menu
            OzGSN HStmp = AppSitemap.AddChild("Help", OzVisibility.Visible, "");
            HStmp.AddChildTypeWithInitParam("About", typeof(Page_About), new object[] { this }, OzVisibility.Visible, "Info.svg", OzSessionType.ActivatedPageSession);            

            createDetailsPages();
        }
       

        void createDetailsPages()
        {
        }

     
        #endregion
    }
}
