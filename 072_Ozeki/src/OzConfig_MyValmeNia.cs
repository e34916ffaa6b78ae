/*
 * Stores the online account the chat server uses. Username and Password log in for the daily
 * workspace check, the MD5 of Username becomes the workspace owner hash, and Fullname is passed
 * along when the workspace is registered.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// Config item for the online account
    /// </summary>
    [OzA_NiceTypeName("Valmenia settings")]
    [System.Runtime.Serialization.DataContract(Name = "OzConfig_MyValmeNia", Namespace = "Ozeki")]
    [OzA_FormHeader(
        DescriptionLabel = "Configure your Valmenia details. If you have not created an Valmenia, please create one at myaccount.example.")]
    public class OzConfig_MyValmeNia : OzConf
    {
        /// <summary>
        /// Used as the nice type name, Name and ID, matching the text SelectByType looks up.
        /// </summary>
        public static string ConfigurationName = "Valmenia settings";

        /// <summary>
        /// Configuration name               
        /// </summary>
        public override string Name
        {
            get { return ConfigurationName; }
        }
        /// <summary>
        /// Configuration ID/GUID
        /// </summary>
        public override string ID
        {
            get { return ConfigurationName; }
        }

        [System.Runtime.Serialization.DataMember]
        [OzA_Form("Username", Type = typeof(OzGPC_EmailBox), TabPage = "General", GroupBox = "Account at myaccount.example", Description = "Enter your myaccount.example username (email address).", Label = "Username")]
        public string Username { get; set; }
        [System.Runtime.Serialization.DataMember]
        [OzA_Form("Password", Type = typeof(OzGPC_PasswordBoxSimple), TabPage = "General", GroupBox = "Account at myaccount.example", Description = "Enter your myaccount.example password", Label = "Password")]
        public string Password { get; set; }
        /// <summary>
        /// Optional according to its form, yet passed to workspace creation even when empty.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [OzA_Form("Fullname", Type = typeof(OzGPC_TextBox), TabPage = "General", GroupBox = "Personal details at myaccount.example", Description = "Enter your myaccount.example full namee.", Label = "Fullname", After = "Optional")]
        public string Fullname { get; set; }
    }
}
