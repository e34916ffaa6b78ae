/*
 * Defines the white label app as a singleton that plugs its config manager, pages, toolbar and
 * default label into OzApp. PerformInitLoadedOrCreated2 records the loaded or created object as
 * the singleton and creates its log source. CreateApp runs setupMainLabels, which reads the first
 * stored main config and copies its non-empty values into the app's own Labeling. StartApp runs
 * loadAppLabels, which matches stored OzAppLabeling entries by name against installed apps. It
 * assigns a match when one exists and otherwise adds a copy of the app's current labels to
 * OzConfigManager_WhiteLabelApps. The page and toolbar code share the PageName constants, so each
 * button reaches its page.
 */
namespace Ozeki
{
    using System;
    using System.Runtime.Serialization;

    [DataContract( Name = "OzAppWhiteLabel", Namespace = "Ozeki" )]
    public class OzAppWhiteLabel : OzApp
    {
        #region Properties

        public override string AppName
        {
            get 
            { 
                return "White Label"; 
            }
        }

        protected override void CreateRootPage()
        {
            base.CreateRootPage();
        }

        public const string Desktop_icon = "OzAppCertManager_desktop.svg";

        public override string Icon
        {
            get { return Desktop_icon; }
        }

        /// <summary>
        /// Set only by loadMainConfig; it stays null while the main config manager holds no
        /// OzConf_WhiteLabelMain, and setupMainLabels checks for that.
        /// </summary>
        private OzConf_WhiteLabelMain Conf_WhiteLabelMain;

        public OzLogSource LogSourceWhiteLabel;

        public override OzItemManager<OzConf> GetConfigManager()
        {
            return OzConfigManager_WhiteLabel.Instance;
        }

        public override OzMessagingModeType MessagingMode
        {
            get { return OzMessagingModeType.Mod_Execute_Normal; }
        }

        protected override OzAppLabeling DefaultLabel()
        {
            return OzAppLabeling_WhiteLabel.Instance;
        }

        #endregion

        #region Methods

        private void loadMainConfig()
        {
            // Only the first OzConf_WhiteLabelMain found is used. If none exist, the field keeps
            // whatever value it already had.
            var categories = OzConfigManager_WhiteLabel.Instance.Select().Where( c => c is OzConf_WhiteLabelMain ).Query();
            if ( categories.Count > 0 )
            {
                Conf_WhiteLabelMain = categories[0] as OzConf_WhiteLabelMain;
            }
        }

        /// <summary>
        /// Creates the WhiteLabel log source and attaches an in-memory cache consumer to it. It is
        /// called from PerformInitLoadedOrCreated2, so LogSourceWhiteLabel stays null until that
        /// runs.
        /// </summary>
        public void CreateLogSources()
        {
            LogSourceWhiteLabel = OzLogSource.Create( "WhiteLabel" );
            OzLogConsumerMemCache.Create( LogSourceWhiteLabel );
        }

        public const string PageName_Main = "Main";
        public const string PageName_Apps = "Apps";

        protected override void CreateGuiPages()
        {
            // Both groups are hidden. Home is registered by type, Main and Apps as ready-made
            // instances, and About by type with this app as its init parameter. The Main and Apps
            // names must match the toolbar entries in CreateToolbarButtons.
            var gFile = this.AppSitemap.AddChild( "File", OzVisibility.Hidden );
            {
                gFile.AddChildType( "Home", typeof( Page_WhiteLabel_Home ) );
                gFile.AddChild( PageName_Main, new Page_WhiteLabel_Main() );
                gFile.AddChild( PageName_Apps, new Page_WhiteLabel_Apps() );
            }

            var gHelp = this.AppSitemap.AddChild( "Help", OzVisibility.Hidden );
            {
                gHelp.AddChildTypeWithInitParam( "About", typeof( Page_About ), this );
            }
        }

        protected override void CreateApp()
        {
            setupMainLabels();
        }

        private void setupMainLabels()
        {
            loadMainConfig();
            if ( Conf_WhiteLabelMain == null ) { return; }

            // Empty or null config values leave the current labels unchanged rather than blanking
            // them. Without a loaded Conf_WhiteLabelMain the current labels stay as they are.
            if ( !string.IsNullOrEmpty( Conf_WhiteLabelMain.BrandName ) ) { Labeling.BrandNameLabeled = Conf_WhiteLabelMain.BrandName; }
            if ( !string.IsNullOrEmpty( Conf_WhiteLabelMain.ProductName ) ) { Labeling.ProductNameLabeled = Conf_WhiteLabelMain.ProductName; }
            // The ProductLogo getter replaces null with a default file name, so this test only
            // skips a value that was explicitly set to an empty string.
            if ( !string.IsNullOrEmpty( Conf_WhiteLabelMain.ProductLogo ) ) { Labeling.ProductLogo = Conf_WhiteLabelMain.ProductLogo; }
        }

        protected override void StartApp()
        {
            // apps
            loadAppLabels();
        }

        private void loadAppLabels()
        {
            // Both lists are queried once before the loop, and every installed OzApp is then
            // checked against the same labelings list.
            var labelings = OzConfigManager_WhiteLabelApps.Instance.Select().Where( x => x is OzAppLabeling ).Query();
            var connections = OzAppMan_Installed.Instance.Select().Where( x => x is OzApp ).Query();
            foreach ( var connection in connections )
            {
                createLabelingConfigForApp( connection as OzApp, labelings );
            }
        }

        /// <summary>
        /// Multi-instance apps are skipped. Matching compares AppName exactly with each labeling's
        /// Name, and the first match becomes the app's Labels, so later entries with the same name
        /// are ignored.
        /// </summary>
        private void createLabelingConfigForApp( OzApp app, System.Collections.Generic.List<OzAppLabeling> confs )
        {
            if ( app.IsMultiInstance() ) { return; }

            string appName = app.AppName;
            foreach ( var conf in confs )
            {
                if ( conf.Name == appName )
                {
                    app.Labels = conf;
                    return;
                }
            }
            
            // no entry for the app! create one

            if ( app.Labels == null ) { return; } // not an app

            // The app keeps this existing Labels object after its Name is set to the app name. The
            // stored entry is a separate copy of selected fields.
            var l = app.Labels;
            l.Name = appName;

            var newConf = new OzAppLabeling();
            newConf.Name = l.Name;

            newConf.BrandName = l.BrandName;
            newConf.ProductName = l.ProductName;
            newConf.Description = l.Description;
            newConf.ProductDescription = l.ProductDescription;
            // A null or empty slogan in the labels falls back to the app's Slogen.
            newConf.ProductSlogen = String.IsNullOrEmpty( l.ProductSlogen ) ? app.Slogen : l.ProductSlogen;

            newConf.Email = l.Email;
            newConf.Website = l.Website;

            newConf.ToolbarImage = l.ToolbarImage;

            // The labelings list was queried before the loop, so this new entry is not matched
            // again during the current pass.
            OzConfigManager_WhiteLabelApps.Instance.Add( newConf );
        }

        protected override void CreateToolbarButtons()
        {
            // The context is "/" plus AppName, for example "/White Label".
            string toolbarContext = "/" + AppName;

            Toolbar.AddIcon( "Home", new OzGPC_ToolbarButton( "Home.svg", "Home" ), false, false, toolbarContext, OzTargetPage._blank );
            Toolbar.AddSeparator();

            Toolbar.AddIcon( PageName_Main, new OzGPC_ToolbarButton( "OzSystemConfig_icon.svg", PageName_Main ), false, false, toolbarContext, OzTargetPage._blank );

            Toolbar.AddIcon( PageName_Apps, new OzGPC_ToolbarButton( "OzIcon_business_and_people/002-application.svg", PageName_Apps ), false, false, toolbarContext, OzTargetPage._blank );
            Toolbar.AddSeparator();

            Toolbar.AddIcon( "About", new OzGPC_ToolbarButton( "Info.svg", "About", "About" ), false, true, toolbarContext, OzTargetPage._blank );
        }

        private static readonly object sync = new object();
        private static OzAppWhiteLabel _instance = null;

        /// <summary>
        /// Same double-checked lock as the labeling singleton. PerformInitLoadedOrCreated2 can
        /// later replace the object held here.
        /// </summary>
        public static OzAppWhiteLabel Instance
        {
            get
            {
                if ( _instance == null )
                {
                    lock ( sync )
                    {
                        if ( _instance == null )
                        {
                            _instance = new OzAppWhiteLabel();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzAppWhiteLabel() 
            :base()
        {
        }

        protected override void SafeDispose()
        {
            base.SafeDispose();
        }

        /// <summary>
        /// Sealed, so subclasses cannot override it. It sets _instance to this object even if
        /// Instance had already created another one, then creates the log sources.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated2( OzCreateAction createAction )
        { 
            _instance = this;
            CreateLogSources();
        }
        #endregion
    }
}
