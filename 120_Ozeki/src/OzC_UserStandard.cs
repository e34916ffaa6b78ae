/*
 * Defines a standard user connection that logs in to the Ozeki GUI with a username and password,
 * kept as a name@domain identity on the base connection. Username is a view over NameAtDomain, so
 * each of their setters raises a change notice for Username. The password is handed to an
 * OzPowerPassword power, and its hash is also persisted through the PowerHost.PowerData entry that
 * _passwordHash reads and writes. CreatePowers registers the user's powers and then joins the
 * "System users" group, and GetTabs builds the GUI tabs from those powers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    #region Interfaces
    /// <summary>
    /// Standard user
    /// <para></para> 
    /// This user makes it possible to send and receive messages from the graphical user interface (GUI) of Ozeki. It provides interactive login with username and password.
    /// </summary>
    #endregion
    #region Attributes
    [OzA_NiceTypeName("Standard user", ShortName = "Standard")]
    [OzA_Icon("User_TypeIcon.svg")]
    [DataContract(Name = "OzC_UserStandard", Namespace = "Ozeki")]
    [OzA_Description(Description = "This user makes it possible to send and receive messages from the graphical user interface (GUI) of Ozeki. It provides interactive login with username and password."
                    ,DescriptionTitle="General"
                    ,Order = -2)]
    [OzA_FormHeader(DescriptionLabel = "A standard user can login to the graphical user interface of Ozeki 10.")]
    #endregion
    public class OzC_UserStandard : OzC,IOzSMSApplication,IOzMonitored,IOzConfigProvider, IOzTabpageProvider
    {
        #region Properties
        
        [OzA_ComboOption]
        [OzA_Validator(typeof(OzValidator_ConnectionNameDuplication))]
        [OzA_Form("NameAtDomain",Visibility=OzVisibility.Hidden)]
        public override string NameAtDomain
        {
            // Forms bind to Username, which is derived from this value, so a change here must also
            // raise the Username notice.
            set
            {
                base.NameAtDomain = value;
                base.CallOnPropertyChanged("Username");
            }
            get
            {
                return base.NameAtDomain;
            }
        }
        
        [OzA_List("Username", Order = -1)]
        [OzA_Form("Username"
            , Type = typeof(OzGPC_TextBox)
            , GroupBox = "Login information"
            , Description = "Please provide a username and a password for the user. This information can be used to access the system through the network."
            , Label = "Username"
            , TabPage = "General"
            , Order = 0)]
        [OzA_Details_ControlTable("Username", Section = "Connection")]
        public virtual string Username
        {
            set
            {
                // Null or empty input is ignored and the current identity stays as it was.
                if (String.IsNullOrEmpty(value))
                {
                    return;
                }
                // A value that already has a domain is stored as given; a bare name gets
                // "@localhost" appended, so "alice" becomes "alice@localhost".
                if (value.Contains("@"))
                {
                    NameAtDomain = value;
                }
                else
                {
                    NameAtDomain = value + "@localhost";
                }
                CallOnPropertyChanged("Username");
            }
            get
            {
                // Username is not kept in a field of its own; it is read back out of NameAtDomain
                // by CyneTraStrings.GetUsername.
                return CyneTraStrings.GetUsername(NameAtDomain);
            }
        }

        /// <summary>
        /// Serialized private property backed by the "PasswordHash" entry of PowerHost.PowerData
        /// rather than by a field.
        /// </summary>
        [DataMember]
        string _passwordHash
        {
            get
            {
                String hash;
                if (PowerHost.PowerData.TryGetValue("PasswordHash", out hash))
                {
                    return hash;
                }
                else
                {
                    // With no entry stored, the result of CyneTraStrings.RandomString() is
                    // returned in place of a hash.
                    return CyneTraStrings.RandomString();
                }
            }
            set
            {
                // The update delegate ignores the old value, so an existing hash is overwritten.
                PowerHost.PowerData.AddOrUpdate("PasswordHash", value, (key, oldvalue) => value);
            }
        }

        [OzA_Form("Password",GroupBox="Login information", LabelPosition=OzA.LabelPosition.Before_middle_left, Type=typeof(OzGPC_PasswordBoxSimple), TabPage="General", Label="Password", Order=1)]                    
        public virtual String Password
        {
            set 
            {
                // When powers have not been created yet, an OzPowerPassword power is created first
                // so that GetPower has one to hand the value to.
                if (!PowerHost.PowersCreated) { PowerHost.CreatePower<OzPowerPassword>(); }
                PowerHost.GetPower<OzPowerPassword>().SetPassword(value);
            }
            get 
            {
                // The getter returns the power's hash, not the plain password, and an empty string
                // while no powers exist.
                if (!PowerHost.PowersCreated)
                {
                    return String.Empty;
                }                
                return PowerHost.GetPower<OzPowerPassword>().PasswordHash;
            }
        }
        #endregion

        public override OzConnectionMode ConnectionMode
        {
            get
            {
                return OzConnectionMode.Online;
            }
        }
        
        /// <summary>
        /// Activity of this user is logged to file, and IsPersistent below keeps the user itself as
        /// files.
        /// </summary>
        protected override bool IsLogToFile()
        {
            return true;
        }
        
        public override OzPersistanceType IsPersistent()
        {
            return OzPersistanceType.Files;
        }

        protected override void CreateDefaultConfig()
        {
            // Base defaults are applied first; then logging of message details and messaging
            // events is enabled and the cleanup policy is set to CleanupAfter.
            base.CreateDefaultConfig();
            this.Config.CanLogMessageDetails = true;
            this.Config.CanLogMessagingEvents = true;

            this.Config.Cleanup.CleanupPolicy = OzCleanupModeType.CleanupAfter;
        }

        protected override void CreatePowers()
        {
            CreatePower(typeof(OzPowerPowerSelector));
            CreatePower(typeof(OzPowerMessaging_Compose));
            CreatePower(typeof(OzPowerFolderListNice));

            CreatePower(typeof(OzPowerGUIAccess));
            CreatePower(typeof(OzPowerGroupMember));
            CreatePower(typeof(OzPowerMessaging_MPM));
            CreatePower(typeof(OzPowerMessaging_Odometer));
            CreatePower(typeof(OzPowerMessaging_SourcesDestinations));            
            CreatePower(typeof(OzPowerPassword));

            CreatePower(typeof(OzPowerEventLog));
            CreatePower(typeof(OzPowerUninstall));

            // Runs after the power list because joining a group needs the OzPowerGroupMember power
            // created above.
            addToSystemUsersGroup();
        }

        void addToSystemUsersGroup()
        {
            // Without the group member power there is nothing to join, so the call returns
            // quietly.
            if (!PowerHost.HasPower<OzPowerGroupMember>()) { return; }

            PowerHost.GetPower<OzPowerGroupMember>().Add("System users");
        }


        #region IOzTabpageProvider Implementation
        ///<summary>
        ///Returns a List of OzProvidedTabPage objects: the tabs of the powers, plus the configuration tab for administrators.
        ///</summary>             
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            var tabs = new List<OzProvidedTabPage>();
            tabs.AddRange(PowerHost.GetPowerTabs(r));            
            // Power tabs are listed for every caller; the configuration tab is added only when the
            // session's user is an administrator.
            if (OzUserGroupManager.Instance.IsAdministrator(r.Session.UserID) && this != null)
            {
                tabs.Add(OzGPC_EntityDetails.createTab_Configure(this));
            }
            return tabs;
        }
        #endregion        
    }
}
