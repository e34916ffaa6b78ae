/*
 * Configuration item holding the login and password of the chat account that the worktime server
 * uses to talk to users. Form attributes place both fields in an "Account" group, and the password
 * is shown in a password box.
 */
namespace Ozeki
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents a item for the config manager.
    /// </summary>
    [Serializable]
    [OzA_NiceTypeName("Chat account")]
    [OzA_Icon("OzDatabaseConnection_MySQL.svg")]
    [OzA_FormHeader(DescriptionLabel = "Setup the chat account used by the worktime server.")]
    [DataContract(Name = "OzConf_ChatAccount", Namespace = "Ozeki")]
    public class OzConf_ChatAccount : OzConf, IOzUpdateNotification
    {
        //-------------------------------------------------------------
        #region Attributes
        //-------------------------------------------------------------
        [OzA_Form("NameAtDomain", GroupBox = "Account", Description = "Please specify the account to use to communicate with users. Set the name in user@domain format.", Label = "Login")]
        [DataMember]
        public string NameAndDomain { get; set; } = null;

        /// <summary>
        /// Stored as a DataMember like the login, so it is serialized with the rest of the
        /// configuration.
        /// </summary>
        [OzA_Form("Password", GroupBox = "Account", Type = typeof(OzGPC_PasswordBoxSimple), Label = "Password")]
        [DataMember]
        public string Password { get; set; } = null;
        #endregion
        //-------------------------------------------------------------
        #region Construct
        //-------------------------------------------------------------
        public OzConf_ChatAccount() : base("Chat account")
        {
            // This placeholder overrides the null initializer, so a new configuration shows the
            // expected user@domain format instead of an empty field.
            this.NameAndDomain = "user@domain";
        }
        #endregion
    }
} // EOF namespace Ozeki
