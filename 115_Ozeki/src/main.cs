/*
 * Registers a chat client application with the host framework. A labeling singleton supplies the
 * brand and product text, and the app singleton builds a sitemap with a Home page and an About
 * page, empty toolbar and menu content, and access for the system user group. The Home page fills
 * itself with an iframe that loads a PHP chat page, adds a script that sets ajaxDisabled, and
 * subscribes the session user to the "chat" service before it renders. The loader sets the install
 * flags on the app singleton and then asks the installed-app manager to install it if it is not
 * already installed.
 */
namespace Ozeki
{
    [System.Runtime.Serialization.DataContractAttribute(Name = "FenreRaLabeling_ChatClient", Namespace = "Ozeki")]
    public class FenreRaLabeling_ChatClient : OzAppLabeling
    {
        /// <summary>
        /// Lock object for the double-checked creation in Instance.
        /// </summary>
        private static readonly object _sync = new object();

        private static FenreRaLabeling_ChatClient _instance;

        public override string BrandName
        {
            get
            {
                return "OZEKI";
            }
        }

        public override string ProductName
        {
            get
            {
                return "Chat Client";
            }
        }

        public override System.Type AppType
        {
            get
            {
                return typeof(FenreRaChatClient);
            }
        }

        public override string Website
        {
            get
            {
                return "www.ozeki.example";
            }
        }

        public override string Email
        {
            get
            {
                return "info@evdano.example";
            }
        }

        public override string ProductDescription
        {
            get
            {
                return "Ozeki Chat Client allows you to use Ozeki Chat Server to talk with other people and to share files in an easy way.";
            }
        }

        /// <summary>
        /// Lazily created shared labeling object; DefaultLabel in the app class returns it.
        /// </summary>
        public static FenreRaLabeling_ChatClient Instance
        {
            get
            {
                // The outer check skips the lock once the object exists. The inner check, made
                // under the lock, lets only the first of several racing callers construct it.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new FenreRaLabeling_ChatClient();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Private, so outside code gets the object only through Instance.
        /// </summary>
        private FenreRaLabeling_ChatClient()
        {
        }
    }
}
namespace Ozeki
{
    using System;
    using OzTermItemLib.DataObject;

    [System.Runtime.Serialization.DataContractAttribute(Name = "FenreRaChatClient", Namespace = "Ozeki")]
    public class FenreRaChatClient : OzApp
    {
        /// <summary>
        /// Icon file name, returned by the Icon override.
        /// </summary>
        public const string ChatClient_icon = "MessageSettings_top_menu.svg";

        public const string ApplicationName = "Chat Client";

        public const string PageName_ListenerEvents = "Listener";

        private static readonly object sync = new object();

        private static FenreRaChatClient _instance;

        public override string ProductCode
        {
            get
            {
                return "OZ2CHC";
            }
        }

        public override string AppName
        {
            get
            {
                return FenreRaChatClient.ApplicationName;
            }
        }

        public override string Slogen
        {
            get
            {
                return "Setup your own chat client, to communicate with your friends and colleagues.";
            }
        }

        public override string Icon
        {
            get
            {
                return FenreRaChatClient.ChatClient_icon;
            }
        }

        public override OzMessagingModeType MessagingMode
        {
            get
            {
                return OzMessagingModeType.Mod_Execute_Normal;
            }
        }

        /// <summary>
        /// Links the app to its branding text by returning the shared labeling singleton.
        /// </summary>
        protected override OzAppLabeling DefaultLabel()
        {
            return FenreRaLabeling_ChatClient.Instance;
        }

        protected override void SetupAccess()
        {
            // The system user group is the only group this method adds to the sitemap's allowed
            // groups.
            this.AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupSystemUsers);
        }

        protected override void CreateGuiPages()
        {
            // A hidden "File" node holds the visible Home page, given by type rather than as an
            // instance.
            this.AppSitemap
                .AddChild("File", OzVisibility.Hidden, "")
                .AddChildType("Home", typeof(Page_ChatClient_Home), OzVisibility.Visible, "Home.svg", default(OzSessionType));
            // The About page receives this app object as its constructor parameter.
            this.AppSitemap
                .AddChild("Help", OzVisibility.Hidden, "")
                .AddChildTypeWithInitParam("About", typeof(Page_About), new object[] { this }, OzVisibility.Visible, "Info.svg", default(OzSessionType));
        }

        protected override void CreateToolbar()
        {
            // Places empty content in the toolbar slot; CreateRootMenu does the same for the menu.
            OzGPC_Null ncontent = new OzGPC_Null();
            this.AppSitemap.SetToolbar(ncontent);
        }

        protected override void CreateRootMenu()
        {
            OzGPC_Null ncontent = new OzGPC_Null();
            this.AppSitemap.SetMenu(ncontent);
        }

        /// <summary>
        /// Same double-checked pattern as the labeling class, using the sync lock.
        /// </summary>
        public static FenreRaChatClient Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new FenreRaChatClient();
                        }
                    }
                }
                return _instance;
            }
        }

        private FenreRaChatClient() : base()
        {
        }

        protected override void SafeDispose()
        {
            base.SafeDispose();
        }

        /// <summary>
        /// Sealed, so derived classes cannot replace it. Assigning this makes Instance return
        /// whichever object the framework has just loaded or created, even if another instance
        /// already existed.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            _instance = this;
        }
    }
}
namespace Ozeki
{
    using BuiltInPluginPages;
    using FenreRa.Helpers._cs.Http;
    using FenreRa.Pages;
    using FenreRa.Pages.BuiltInPluginPages;
    using OzSmsLib.Helpers.Http;
    using OzTreeMenuLib.Collection;
    using OzTreeMenuLib.DataObject;
    using OzTreeMenuLib.PageType;

    public class Page_ChatClient_Home : OzGPC_List
    {
        /// <summary>
        /// Last user ID passed to subscribeIfNeccessary on this page object. It starts null, so a
        /// null session user ID matches it and no subscription is tried.
        /// </summary>
        private string _lastuserid = null;

        public Page_ChatClient_Home()
        {
            // Inline-block display with flex 1 and stretch alignment, applied by CSSUpdate, let
            // the page grow to fill its container.
            this.CSS.Box.Display = BoxDisplay.Inline_Block;
            this.CSS.Box.Flex = "1";
            this.CSS.Box.AlignItems = BoxAlignItems.Stretch;
            this.CSSUpdate();
            // Children are added in order: the chat iframe first, then the script block.
            OzGPC n = this.createIFrame();
            this.Add(n);
            this.Add(this.disableAjax());
        }

        private OzGPC createIFrame()
        {
            // Chat page URL; 100% width and height make the frame fill the page.
            OzGPC_IFrame n = new OzGPC_IFrame("/ozeki/index.php?owpn=page_chat_home");
            n.AllowFullscreen = true;
            n.CSS.Box.Width = "100%";
            n.CSS.Box.Height = "100%";
            ((OzGPC)n).CSSUpdate();
            return n;
        }

        public override OzHttpRespPage Index(OzHttpRequestParams r)
        {
            // Runs the subscription check before the base class builds the response.
            this.subscribeIfNeccessary(r.Session.UserID, "chat");
            return base.Index(r);
        }

        private void subscribeIfNeccessary(string userid, string service)
        {
            // Repeat requests from the same user return early without querying the subscription
            // service.
            if (this._lastuserid == userid)
            {
                return;
            }
            // Recorded before the checks, so a failed subscribe is not retried for this user on
            // this page object.
            this._lastuserid = userid;
            string answerdata;
            // The user name sent to the service is the result of md5 on the user ID, not the raw
            // ID.
            string username = CyneTraStrings.md5(userid);
            if (OzMyOzekiUserCreator.Instance.IsSubscribedToService(username, service))
            {
                return;
            }
            // answerdata receives the service reply but is not read.
            OzMyOzekiUserCreator.Instance.SubscribeToService(username, service, out answerdata);
        }

        private OzGPC disableAjax()
        {
            OzGPC_HtmlRaw n = new OzGPC_HtmlRaw();
            // Sets a global ajaxDisabled flag to true in the browser.
            n.Html = "\r\n     <script type=\"text/javascript\">\r\n        ajaxDisabled = true;\r\n    </script>\r\n";
            return n;
        }
    }
}
namespace Ozeki
{
    using FenreRa._cs.App_Manager;
    using System;

    public class Loader_ChatClient : OzLoader
    {
        /// <summary>
        /// This loader registers no types or features; all of its work is in CreateApps.
        /// </summary>
        public override void CreateTypes(object context)
        {
        }

        public override void CreateFeatures(object context)
        {
        }

        public override void CreateApps(object context)
        {
            // The install options are set on the singleton before the install call, so they are
            // already in place when InstallIfNotInstalled receives the app.
            FenreRaChatClient.Instance.CanInstallOnDesktop = true;
            FenreRaChatClient.Instance.CanInstallInStartMenu = true;
            FenreRaChatClient.Instance.StartmenuSubfolder = "Chat";
            OzAppMan_Installed.Instance.InstallIfNotInstalled(FenreRaChatClient.Instance);
        }
    }
}
