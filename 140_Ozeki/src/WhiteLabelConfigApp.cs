/*
 * Declares OzConf_WhiteLabelApp, a form-described config with brand name and app name fields that
 * passes "AppLabels" to its base constructor. It also declares OzConfigManager_WhiteLabelApps, the
 * singleton store of OzAppLabeling entries. OzAppWhiteLabel queries this store and adds to it when
 * matching labels to installed apps, and Page_WhiteLabel_Apps shows its admin control.
 */
namespace Ozeki
{
    using System;
    using System.Runtime.Serialization;

    [Serializable()]
    [DataContract( Name = "OzConf_WhiteLabelApp", Namespace = "Ozeki" )]
    [OzA_NiceTypeName( "Application labels" )]
    [OzA_Icon( "OzSystemConfig_icon.svg" )]
    [OzA_FormHeader( DescriptionLabel = "Setup the main white label properties for Contoso 10." )]
    public class OzConf_WhiteLabelApp : OzConf
    {
        [DataMember]
        [OzA_Form( "BrandName" , Label = "Brand name", Type = typeof( OzGPC_TextBox ), TabPage = "General", GroupBox = "Main", Description = "Please provide the main product identifiers.", LabelPosition = OzA.LabelPosition.Before )]
        public string BrandName { get; set; }

        [DataMember]
        [OzA_Form( "AppName", Label = "App name", Type = typeof( OzGPC_TextBox ), TabPage = "General", GroupBox = "Main", LabelPosition = OzA.LabelPosition.Before )]
        public string AppName { get; set; }

        public OzConf_WhiteLabelApp()
            :base("AppLabels")
        {
        }
    }
    
    [OzA_NiceTypeName( "App labels" )]
    [OzA_Icon( "OzSystemConfig_icon.svg" )]
    [OzA_Description( "Configure your app white label settings" )]
    public class OzConfigManager_WhiteLabelApps : OzItemManager<OzAppLabeling>
    {
        private static readonly object _sync = new object();
        private static OzConfigManager_WhiteLabelApps _instance = null;
        /// <summary>
        /// Lazily created with a double-checked lock on _sync. The constructor is protected, so
        /// outside code reaches the store only through this property.
        /// </summary>
        public static OzConfigManager_WhiteLabelApps Instance
        {
            get
            {
                if ( _instance == null )
                {
                    lock ( _sync )
                    {
                        if ( _instance == null )
                        {
                            _instance = new OzConfigManager_WhiteLabelApps();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// When config directory encryption is on, the security key is set before MakePersistent is
        /// called. Name and ID match OzConfigManager_WhiteLabel; the two stores differ only in the
        /// third MakePersistent argument, Apps here and Main there.
        /// </summary>
        protected OzConfigManager_WhiteLabelApps() 
            : base()
        {
            Name = "Config";
            ID = "System";
            if ( OzFeatureEncryption.EncryptConfigDirectory )
            {
                SetSecurityKey( ZaltaVel.PasswordFromHardwareID );
            }
            MakePersistent( "Config", "WhiteLabel", "Apps", "conf_" );
        }
    }
}
