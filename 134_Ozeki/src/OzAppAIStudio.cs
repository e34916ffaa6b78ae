/*
 * Defines the AI Studio application as a lazily created singleton that supplies its name, icon,
 * product code, labeling, settings manager and access rule to the base application class, and
 * builds its navigation. CreateGuiPages registers the File, Edit and Help menu pages plus details
 * pages for three entity types. CreateToolbarButtons then adds toolbar icons that point at those
 * pages by their sitemap names, so each toolbar name must match a registered page name.
 * PerformInitLoadedOrCreated2 stores the initialized object as the shared instance, so Instance
 * afterwards returns the object the base class initialized.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzAppAI", Namespace = "Ozeki")]
    public class OzAppAIStudio : OzApp 
    {
        /**********************************************************
        * 
        * Private and public constants, accessible members
        * 
        **********************************************************/

        public const string AppIcon = "OzIcon_tech_support/083-video-call.svg";
        public const string ApplicationName = "AI Studio";



        public override string ProductCode
        {
            get { return "OZ2AI"; }
        }


        private static readonly object sync = new object();
        private static OzAppAIStudio _instance;
        public static OzAppAIStudio Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test under sync stops two threads that both saw null from each
                // creating an object.
                if (_instance == null)
                {
                    lock (sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppAIStudio();
                        }
                    }
                }

                return _instance;
            }
        }

        public override string AppName
        {
            get { return ApplicationName; }
        }

        public override string Slogen
        {
            get { return "Build amazing AI chat bots."; }
        }

        public override string Icon
        {
            get { return AppIcon; }
        }

        public override OzMessagingModeType MessagingMode
        {
            get { return OzMessagingModeType.Mod_Execute_Normal; }
        }

        /***********************************************************************
        * 
        *  Methods supplied by base class (Usually overwriteable)
        *  
        ***********************************************************************/

        protected override OzAppLabeling DefaultLabel()
        {
            return OzAppLabeling_AIStudio.Instance;
        }

        protected override void SetupAccess()
        {
            // Adds the system users group to the groups allowed on the app's sitemap; no other
            // group is added here.
            AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupSystemUsers);
        }

        public override OzItemManager<OzConf> GetConfigManager()
        {
            // Returns the same configuration manager that CreateGuiPages passes to the Settings
            // page, so both work on one set of settings.
            return OzConfigManagerAI.Instance;
        }

        /// <summary>
        /// Private, so outside code gets the object only through Instance.
        /// </summary>
        private OzAppAIStudio()
		{
		}

        protected override void SafeDispose()
        {
            base.SafeDispose();
        }

        /*******************************************************************
        * 
		* 	These methods handle the initialization of the application.
		*	Please keep the names of the methods and their order!
		* 
        *******************************************************************/
        protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            // Replaces whatever Instance had cached with the object being initialized, so later
            // Instance calls return this one even if it was not created through the getter.
            _instance = this;
        }

		
		protected override void CreateGuiPages()
		{
            OzGSN file = AppSitemap.AddChild("File", OzVisibility.Visible, "");
            file.AddChildType("Home", typeof(Page_AI_Home), OzVisibility.Visible, "Home.svg", OzSessionType.Public);

            OzGSN edit = AppSitemap.AddChild("Edit", OzVisibility.Visible, "");
            edit.AddChildType("Chat bots", typeof(Page_Chatbots), OzVisibility.Visible, "OzIcon_social_media/038-chat.svg", OzSessionType.Public);
            edit.AddChildType("Models", typeof(Page_AI_Models), OzVisibility.Visible, "OzIcon_manufacturing/040-manufacturing.svg", OzSessionType.Public);
            edit.AddSeparator();
            // The Settings page is a generic item manager view that receives the AI configuration
            // manager as its init parameter.
            edit.AddChildTypeWithInitParam("Settings", typeof(OzGPC_ItemManager<OzConf>), new object[] { OzConfigManagerAI.Instance }, OzVisibility.Visible, "OzGPC_SmartWelcome_Cog.svg", OzSessionType.Public);

            OzGSN help = AppSitemap.AddChild("Help", OzVisibility.Visible, "");
            // Passes this app object to the About page as its init parameter.
            help.AddChildTypeWithInitParam("About", typeof(Page_About), new object[] { this }, OzVisibility.Visible, "Info.svg", OzSessionType.Public);

            createDetailsPages();
		}

		

		/**********************************************************
		* 
		* Create and Setup Details Web Pages
		* 
		**********************************************************/
		private void createDetailsPages()
		{
            // The model previews build their links from the OzAIModel details page name, so those
            // links depend on the details page registered here.
            AppSitemap.AddDetailsPage<OzC>(true);
            AppSitemap.AddDetailsPage<OzAIModel>(true);
            AppSitemap.AddDetailsPage<OzAINode>(true);
		} //End of CreateDetailsPages


        public const string PageName_ChatBots = "Chat bots";
        public const string PageName_Training = "Training";
        public const string PageName_Models = "Models";

        protected override void CreateToolbarButtons()
        {
			
			// Each page icon below is passed this prefix, here "/AI Studio", together with a name
			// that matches a sitemap entry such as "Models" or "Chat bots".
			string prefix = "/"+AppName;

            Toolbar.AddIcon("Home", new OzGPC_ToolbarButton("Home.svg", "Home"), false, false, prefix, OzTargetPage._self);
            Toolbar.AddSeparator(false);
			

			Toolbar.AddIcon(PageName_Models, new OzGPC_ToolbarButton("OzIcon_manufacturing/040-manufacturing.svg", "AI models"), false, false, prefix, OzTargetPage._self);
            Toolbar.AddIcon(PageName_ChatBots, new OzGPC_ToolbarButton("OzIcon_social_media/038-chat.svg", PageName_ChatBots), false, false, prefix, OzTargetPage._self);

            Toolbar.AddSeparator(false);
            Toolbar.AddIcon("Settings", new OzGPC_ToolbarButton("cog.svg", "Settings"), false, false, prefix, OzTargetPage._self);
			Toolbar.AddSeparator(false); 
			addHuggingFaceIcon();
			Toolbar.AddIcon("About", new OzGPC_ToolbarButton("Info.svg", "About"), false, false, prefix, OzTargetPage._self);
        }

        private void addHuggingFaceIcon()
        {
            string url = "https://huggingface.co/models?library=gguf";
            OzGPC_ToolbarButton button = new OzGPC_ToolbarButton("hf-logo-pirate.svg", "Hugging");
            // Unlike the page icons, this one is added with the full address as its name, both
            // flags set to true, and no prefix or target page.
            Toolbar.AddIcon(url, button, true, true);
        }
    }
}
