/*
 * Runs the SMS Wall application. It registers the pages, menus and toolbar, creates two log
 * sources, makes sure a license exists (installing a trial one if needed), and turns each incoming
 * non-system message into a wall message held by the wall message manager. CreatePages loads the
 * shared settings through setupConfig before anything else, because at its end it stores the
 * post-to-wall page in those settings. CreateApp creates the connection manager, which subscribes
 * connections to this app and routes their inbound messages here. StartApp only sets up the
 * license. Clearing the wall empties the message store first and then raises OnClearSMSWall.
 */
using System;
using System.Linq;

using Ozeki.Common;
using Ozeki.Ext.AddressBook;
using Ozeki.Ext.Business;
using Ozeki.Ext.System;
using System.Runtime.Serialization;
using Ozeki.Ext.SMS;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki", Name = "OzAppSMSWall")]
    public class OzAppSMSWall : OzApp
    {

        /// <summary>
        /// Set by SetupLicense when the app starts. It can be null if no license could be found or
        /// installed.
        /// </summary>
        OzLicenseCode LicensCode;



        /// <summary>
        /// Used as the key for license lookups and as the prefix of the trial serial number and
        /// activation code.
        /// </summary>
        public override String ProductCode
        {
            get
            {
                return "OZ2SWL";
            }
        }





        private void SetupLicense()
        {
            LicensCode = GetBestLicense();
        }
        /// <summary>
        /// Looks the license up twice. If the first lookup is empty, a trial is installed. The
        /// second lookup runs in every case and its result is returned, so when even the trial
        /// could not be added the caller gets null and a debug entry is logged.
        /// </summary>
        private OzLicenseCode GetBestLicense()
        {
            OzLicenseCode lic = OzLicenseCodeManager.Instance.GetBestLicenseCode(ProductCode);
            if (lic == null)
            {
                InstallTrialLicense();
            }
            lic = OzLicenseCodeManager.Instance.GetBestLicenseCode(ProductCode);
            if (lic == null)
            {
                OzLogger.Log(LogSource, LogLevel.Debug, "Could not install license");
            }
            return lic;
        }

        private void InstallTrialLicense()
        {
            OzLicenseCode lic = new OzLicenseCode();
            // The serial is the product code plus a fixed suffix. The activation code carries an
            // expiry seven days after the current local time, formatted "yyyy.MM.dd." with a
            // trailing dot; the other fields are fixed text.
            lic.SerialNumber = ProductCode + "-WALL-TRIAL-LICENSE";
            lic.ActivationCode = ProductCode + ";C:10,P:" + DateTime.Now.AddDays(7.0).ToString("yyyy.MM.dd.")
                           + ";" + "TPM" + ";" + "000000000000000000000000" + ";" + "0000000000000000";
            // Parse fills the license fields from the activation code before the license is handed
            // to the manager.
            lic.Parse(lic.ActivationCode);
            OzLicenseCodeManager.Instance.Add(lic);
        }



        #region Singleton
        /// <summary>
        /// Double-checked lock, the same pattern as the labeling singleton.
        /// PerformInitLoadedOrCreated2 can later replace the object created here.
        /// </summary>
        public static OzAppSMSWall Instance
        {
            get
            {
                if(_instance == null)
                {
                    lock(sync)
                    {
                        if(_instance == null)
                        {
                            _instance = new OzAppSMSWall();
                        }
                    }
                }
                return _instance;
            }
        }
        private static object sync = new object();
        private static OzAppSMSWall _instance;

        /// <summary>
        /// Private, so new instances come only from Instance or from the framework's load/create
        /// path.
        /// </summary>
        private OzAppSMSWall()
        {
        }

        /// <summary>
        /// Points the singleton at the object the framework actually loaded or created, so Instance
        /// and the running app are the same object.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            _instance = this;
        }
        #endregion


        #region Pages

        /// <summary>
        /// These names serve as sitemap keys. The toolbar looks up Home, SendSMS and SMSWallLogs by
        /// the same constants, so renaming one changes both places.
        /// </summary>
        public const String PageName_SMSWallHome = "Home";
        public const String PageName_WelcomeMessages = "Welcome messages";
        public const String PageName_MessageSettings = "Message settings";
        public const String PageName_BackgroundSettings = "Background settings";

        public const String PageName_Connections = "Connections";

        public const String PageName_SendSMS = "Send reply SMS";
        public const String PageName_PostMessageToWallThroughWeb = "PostToWall";
        public const String PageName_EmojiList = "Emoji list";

        public const String PageName_SMSWallAbout = "About";
        public const String PageName_SMSWallLogs = "View logs";
        #endregion

        public const string Desktop_icon = "OzAppSMSWall_desktop.svg";

        /// <summary>
        /// Created in InitLogSource and passed to the Events page in CreatePages.
        /// </summary>
        public OzLogSource LogSourceMessages;
        /// <summary>
        /// Static and filled only once, by setupConfig.
        /// </summary>
        public static OzConf_SMSWallGeneral SMSWallConfig;
        public static OzC_AnySMSServiceProvider C_AnySMSConnection;

        /// <summary>
        /// Order matters here: settings are loaded first, the root node and its title, menu and
        /// toolbar come next, then the menu pages, and last the post page is stored into the
        /// settings.
        /// </summary>
        public override void CreatePages()
        {
            setupConfig();


            // Creates a hidden root node named after AppName. Its Prefix matches the "/" + AppName
            // target that the toolbar buttons use.
            AppSitemap = OzSiteMap.Instance.AddChild(AppName, OzVisibility.Hidden, "");
            AppSitemap.Prefix = AppName;
            AppSitemap.SetTitle((OzGPC)new OzGPC_SessionContainer<OzGPC_TitleBarWithX>
                                    {InitParam = new object[] {this}});
            AppSitemap.SetMenu((OzGPC)new OzGPC_AppMenu(CreateMenu()));
            AppSitemap.SetToolbar((OzGPC)new OzGPC_ToolbarForSMSWall(this));

            AppSitemap.AddChild("File", OzVisibility.Guest, "")
                .AddChildType(PageName_SMSWallHome, typeof (Page_SMSWall_Home), OzVisibility.Visible,
                              "Home.svg");

            var editMenu = AppSitemap.AddChild("Edit", OzVisibility.Guest, "");
            editMenu.AddChildType(PageName_Connections, typeof(Page_SMSWall_Connections), OzVisibility.Visible, "PowerCord_top_menu.svg");
            editMenu.AddChildType(PageName_BackgroundSettings, typeof (Page_SMSWall_BackgroundSettings),
                                  OzVisibility.Visible, "Landscape_top_menu.svg");
            editMenu.AddChildType(PageName_MessageSettings, typeof (Page_SMSWall_MessageSettings), OzVisibility.Visible,
                                  "MessageSettings_top_menu.svg");
            editMenu.AddChildType(PageName_SendSMS, typeof(Page_SMSWall_AddressBook), OzVisibility.Visible,
                                  "AddressBook_top_menu.svg");

            var helpMenu = AppSitemap.AddChild("Help", OzVisibility.Guest, "");
            // Passes the message log source created in InitLogSource, so that method must have run
            // before this point for the Events page to receive a non-null source.
            helpMenu.AddChildTypeWithInitParam(PageName_SMSWallLogs, typeof (Page_Events), new object[] {Instance.LogSourceMessages}, OzVisibility.Visible,
                                        "Log_top_menu.svg");
            helpMenu.AddChildTypeWithInitParam(PageName_SMSWallAbout, typeof (Page_About),
                                   new object[] {OzAppLabeling_SMSWall.Instance}, OzVisibility.Visible,
                                   "OzekiLogo_top_menu.svg");


            // Added directly under the root with no menu entry and no icon.
            AppSitemap.AddChildType(PageName_EmojiList, typeof(Page_SMSWall_EmojiList));

            AppSitemap.AddDetailsPage<OzContact>(typeof(Page_ContactDetails));
            AppSitemap.AddDetailsPage<OzAddressBook>();

            // Stores the returned page in the settings, then calls Change on the settings object
            // after the assignment.
            SMSWallConfig.SendMessagePage = AppSitemap.AddChildLayoutType(PageName_PostMessageToWallThroughWeb, typeof(Page_SendWallMessage));
            SMSWallConfig.Change();
        }

        protected override void InitLogSource()
        {
            // The app's main log source is named after AppName and also written to its own file.
            M.LogSource = OzLogSource.Create(AppName);

            OzLogConsumerFile.CreateLogFile(M.LogSource, CyneTraStrings.ToFileName(AppName));

            // Message traffic gets a separate source that is kept out of syslog and written only
            // to its own file.
            string messageLogSourceName = "SMS Wall Messages";
            LogSourceMessages = OzLogSource.Create(messageLogSourceName);
            OzSystemLogger.ExcludeFromSyslog(LogSourceMessages);
            OzLogConsumerFile.CreateLogFile(LogSourceMessages, CyneTraStrings.ToFileName(messageLogSourceName));
        }

        public override OzVisibility GetVisiblity()
        {
            return OzVisibility.Hidden;
        }

        /// <summary>
        /// The body runs only while SMSWallConfig is null. If Select returns null, the body runs
        /// again on the next call and re-registers the two default managers.
        /// </summary>
        private void setupConfig()
        {
            if (SMSWallConfig == null)
            {
                SMSWallConfig = OzSMSWallConfigManager.Instance.Select<OzConf_SMSWallGeneral>("SMS Wall Settings");
                OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzBackground), OzBackgroundManager.Instance, true);
                OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzWallSmsMessage), OzWallSmsMessageManager.Instance, true);
            }
        }

        public override string AppName
        {
            get { return "SMS Wall"; }
        }
        public override string Slogen
        {
            get { return "The best tool to get feedback from your audiance in SMS"; }
        }
        public override string Icon
        {
            get { return Desktop_icon; }
        }
        
        public event EventHandler OnClearSMSWall;

        /// <summary>
        /// Clears the stored messages before notifying listeners. An exception thrown by a handler
        /// is caught and logged at debug level, so the caller never sees it.
        /// </summary>
        public void CallOnClearSMSWall()
        {
            OzWallSmsMessageManager.Instance.Clear();
            // Copies the handler to a local first, so an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            EventHandler eh = OnClearSMSWall;
            if (eh != null)
            {
                try
                {
                    eh(this, EventArgs.Empty);
                }
                catch (Exception e)
                {
                    OzLogger.Log(Instance.LogSource, LogLevel.Debug,
                                 "Could not execute event OnClearSMSWall. " + e.Message);
                }
            }
        }
        /// <summary>
        /// System messages are reported as Ignored. Every other message is posted to the wall and
        /// reported as Success.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            OzMessage message = task.Message;
            if (message.IsSystemMessage()) return OzProcResult.Ignored;
            PostMessageToWall(message);
            return OzProcResult.Success;
        }

        /// <summary>
        /// Copies only the text and the sender address into the new wall message.
        /// </summary>
        private void PostMessageToWall(OzMessage message)
        {
            if (message == null) return;
            OzWallSmsMessage wallMessage = new OzWallSmsMessage();
            wallMessage.MessageText = message.Text;
            wallMessage.From = message.FromAddress;
            OzWallSmsMessageManager.Instance.AddMessage(wallMessage);
        }
        #region Default settings for connection and route

        /// <summary>
        /// The base creation runs first, then the connection manager instance is created, which
        /// subscribes the connections that already exist.
        /// </summary>
        protected override void CreateApp()
        {
            base.CreateApp();
            OzSMSWallConnectionManager.CreateInstance();
        }

        protected override void StartApp()
        {
            SetupLicense();
        }
        #endregion
    }
}
