/*
 * Declares the main white label configuration and its store. OzConf_WhiteLabelMain holds the brand
 * name, product name and logo shown on its form, and it fills in defaults only when newly created.
 * OzConfigManager_WhiteLabel is the singleton that persists these entries and supplies one default
 * entry. OzAppWhiteLabel reads the first such entry in CreateApp to relabel itself, and
 * Page_WhiteLabel_Main shows this manager's admin control.
 */
namespace Ozeki
{
    using System;
    using System.Runtime.Serialization;

    [Serializable()]
    [DataContract( Name = "OzConf_WhiteLabelMain", Namespace = "Ozeki" )]
    [OzA_NiceTypeName( "Main" )]
    [OzA_Icon( "OzSystemConfig_icon.svg" )]
    [OzA_FormHeader( DescriptionLabel = "Setup the main white label properties for Contoso 10." )]
    public class OzConf_WhiteLabelMain : OzConf
    {
        [DataMember]
        [OzA_Form( "BrandName" , Label = "Brand name", Type = typeof( OzGPC_TextBox ), TabPage = "General", GroupBox = "Main", Description = "Please provide the main product identifiers.", LabelPosition = OzA.LabelPosition.Before )]
        public string BrandName { get; set; }

        [DataMember]
        [OzA_Form( "ProductName", Label = "Product name", Type = typeof( OzGPC_TextBox ), TabPage = "General", GroupBox = "Main", LabelPosition = OzA.LabelPosition.Before )]
        public string ProductName { get; set; }

        private string _productLogo;

        [DataMember]
        [OzA_Form( "ProductLogo", Type = typeof( OzGPC_PictureFileUpload ), GroupBox = "Logo", TabPage = "Image", Label = "Product logo", Order = 200, LabelPosition = OzA.LabelPosition.Before, Description = "Please upload the product logo in .png format. Image size should be 150x150px." )]
        public virtual string ProductLogo
        {
            // A null value reads back as "cube.png", while an empty string is returned unchanged.
            // Setting null therefore restores the default file name.
            get { return _productLogo == null ? "cube.png" : _productLogo; }
            set { _productLogo = value; }
        }

        public OzConf_WhiteLabelMain()
            :base("Main")
        {
        }

        protected override void InitLoadedOrCreated( OzCreateAction createAction )
        {
            // Only newly created entries get default values. Loaded entries keep their stored
            // values, including empty ones, and setupMainLabels skips those empty values.
            if ( createAction != OzCreateAction.Created ) { return; }

            BrandName = "CONTOSO";

            ProductName = "10";
        }
    }
    
    [OzA_NiceTypeName( "Main label" )]
    [OzA_Icon( "OzSystemConfig_icon.svg" )]
    [OzA_Description( "Configure your main white label settings" )]
    public class OzConfigManager_WhiteLabel : OzItemManager<OzConf>
    {
        private static readonly object _sync = new object();
        private static OzConfigManager_WhiteLabel _instance = null;
        /// <summary>
        /// Lazily created with a double-checked lock on _sync, the same pattern as the apps store.
        /// </summary>
        public static OzConfigManager_WhiteLabel Instance
        {
            get
            {
                if ( _instance == null )
                {
                    lock ( _sync )
                    {
                        if ( _instance == null )
                        {
                            _instance = new OzConfigManager_WhiteLabel();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Same setup as OzConfigManager_WhiteLabelApps. When encryption is on, the key is set
        /// before MakePersistent, and entries persist with Main as the third argument.
        /// </summary>
        protected OzConfigManager_WhiteLabel() 
            : base()
        {
            Name = "Config";
            ID = "System";
            if ( OzFeatureEncryption.EncryptConfigDirectory )
            {
                SetSecurityKey( ZaltaVel.PasswordFromHardwareID );
            }
            MakePersistent( "Config", "WhiteLabel", "Main", "conf_" );
        }

        public override System.Collections.Generic.List<OzConf> CreateDefaultEntries()
        {
            var conf = new OzConf_WhiteLabelMain();
            // The ID comes from the class's OzA_NiceTypeName attribute, which is set to "Main"
            // above.
            conf.ID = OzA_NiceTypeName.Get( typeof( OzConf_WhiteLabelMain ) ).Name;

            return new System.Collections.Generic.List<OzConf>() { conf };
        }
    }
}
