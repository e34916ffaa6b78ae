/*
 * Holds the upload server settings as a data contract: whether file transfers are on, whether the
 * server is configured by hand, and the URL plus HTTP basic credentials used for the upload. The
 * OzA_* attributes place each property on the Advanced tab of a generated form, grouped under the
 * file exchange headings. Both constructors start with transfers enabled and manual configuration
 * off. ToString turns the state into a one-line summary.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Serialized under the "Ozeki" namespace with the explicit contract name
    /// OzConfigOfUploadServer, so the stored name is fixed by this attribute rather than by the
    /// class name.
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzConfigOfUploadServer")]
    [OzA_FormHeader(DescriptionLabel = "The configuration of the P2P upload server.", DisplayStyle = OzFormStyle.FullForm)]
    [OzA_NiceTypeName("File exchange server")]
    [OzA_Description("The configuration of the P2P upload server. You can specify the upload url and authentication for the file exchange.")]
    public class OzConfigOfUploadServer : OzConf_P
    {
        /// <summary>
        /// Holds the same text as the GroupBox value given to the server-related properties below.
        /// </summary>
        public const string FileExchangeServerGroupBox = "File exchange server";

        [DataMember]
        [OzA_Form("EnableFileExchange", After = "Enable file transfers", TabPage = "Advanced", Popup = "If this option is disabled only text messages can be sent in your chat network.",
            GroupBox = "File exchange", GroupBoxHidden = true,
            LabelPosition = OzA.LabelPosition.After, Label = "",
            Description = "If you enable file transfers, your users can use your chat network to send files (documents, audio, video, screenshots, etc). " +
                "Transferred files are stored on a file exchange server until they are downloaded by the recipient. " +
                "These files are encrypted with the recipients public key, so you don't have to worry about security. Only the recipient will be able to decrypt them.")]
        public bool EnableFileTransfers { get; set; }


        /// <summary>
        /// Shown as an OzGPC_CheckBox with its label after the box; both constructors leave it
        /// false.
        /// </summary>
        [DataMember]
        [OzA_Form("UseExternalFileExchangeServer", After = "Manual file exchange server config", TabPage = "Advanced",
            GroupBox = "File exchange server", Type = typeof(OzGPC_CheckBox),
            LabelPosition = OzA.LabelPosition.After, Label = "",
            Description = "If you want to disable automatic configuration, please enable the following checkbox, and fill in the form below.")]
        public bool UseExternalFileExchangeServer { get; set; }


        [DataMember]
        [OzA_Form("UploadServerURL", Label = "URL",
            TabPage = "Advanced", GroupBox = "File exchange server", GroupBoxHidden = true,
            Popup = "Note, that the files will be uploaded in an encrypted format to this webserver, and they can only be decrypted by the recipients.",
            Description = "Please provide the access details of the external webserver in the following fields.")]
        public string UploadServerURL { get; set; }

        [DataMember]
        [OzA_Form("UploadServerUsername", Label = "Username", TabPage = "Advanced",
            GroupBox = "File exchange server",
            Popup = "The webserver can use HTTP basic authentication. Please provide the username.")]
        public string UploadServerUsername { get; set; }

        /// <summary>
        /// Edited through the OzGPC_PasswordSecure control type in the form.
        /// </summary>
        [DataMember]
        [OzA_Form("UploadServerPassword", Type = typeof(OzGPC_PasswordSecure), Label = "Password", TabPage = "Advanced",
            GroupBox = "File exchange server",
            Popup = "The webserver can use HTTP basic authentication. Please provide the password.")]
        public string UploadServerPassword { get; set; }

        /// <summary>
        /// Chains to the three-argument constructor with empty strings, so URL, username and
        /// password start empty rather than null.
        /// </summary>
        public OzConfigOfUploadServer() : this("", "", "")
        {
        }

        public OzConfigOfUploadServer(string url, string username, string password)
        {
            UseExternalFileExchangeServer = false;
            UploadServerURL = url;
            UploadServerUsername = username;
            UploadServerPassword = password;

            // Transfers default to enabled; FindUploadConfigForRelay builds its configs through
            // the default constructor and never changes this flag, so those configs always pass
            // the enabled check in findUploadConfig.
            EnableFileTransfers = true;
        }

        public override string ToString()
        {
            // When transfers are disabled the URL is left out of the summary; when enabled with an
            // empty URL the text simply ends with "through ".
            if (!EnableFileTransfers)
                return "File exchange disabled";

            return "File exchange enabled, through " + UploadServerURL;
        }
    }
}
