/*
 * Holds the file-transfer settings of the P2P chat: whether file transfers are on, whether a
 * manually configured external upload server is used instead of automatic configuration, and that
 * server's URL and credentials. Every property is a serialized data member, and its OzA_Form
 * attribute gives its label, group box and the "Advanced" tab for the form layer. The default
 * constructor chains into the three-argument one with empty strings, so a fresh object has
 * transfers enabled, the external server off and empty credentials. ToString builds a one-line
 * summary from the same fields.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki {
    /// <summary>
    /// Child of <see cref="OzConf_P"/>.
    /// </summary>
    [OzA_NiceTypeName("File exchange server")]    
    [OzA_Description("The configuration of the P2P upload server. You can specify the upload url and authentication for the file exchange.")]
    [OzA_FormHeader(DescriptionLabel = "The configuration of the P2P upload server.", DisplayStyle = OzFormStyle.FullForm)]
    [DataContract(Name = "OzConfigOfUploadServer", Namespace = "Ozeki")]
    public class OzConfigOfUploadServer : OzConf_P {
        [DataMember]
        [OzA_Form("EnableFileExchange", LabelPosition = OzA.LabelPosition.Above, Label = "",
            GroupBox = "File exchange", GroupBoxHidden = true, TabPage = "Advanced",
            Description = "If you enable file transfers, your users can use your chat network to send files (documents, audio, video, screenshots, etc). "+
                "Transferred files are stored on a file exchange server until they are downloaded by the recipient. " +
                "These files are encrypted with the recipients public key, so you don't have to worry about security. " +
                "Only the recipient will be able to decrypt them.",
            After = "Enable file transfers",
            Popup = "If this option is disabled only text messages can be sent in your chat network.")]
        public bool EnableFileTransfers { get; set; }

        /// <summary>
        /// Shared group-box name, so the checkbox and the three server fields below are grouped
        /// together on the form.
        /// </summary>
        public const string FileExchangeServerGroupBox = "File exchange server";
        /// <summary>
        /// When false the URL and credentials below are not meant to be used; both constructors
        /// start it as false.
        /// </summary>
        [DataMember]
        [OzA_Form("UseExternalFileExchangeServer", Type = typeof(OzGPC_CheckBox), LabelPosition = OzA.LabelPosition.Above,
            Label = "", GroupBox = FileExchangeServerGroupBox, TabPage = "Advanced",
            Description = "If you want to disable automatic configuration, please enable the following checkbox, and fill in the form below.",
            After = "Manual file exchange server config") ]
        public bool UseExternalFileExchangeServer { get; set; }

        [DataMember]
        [OzA_Form("UploadServerURL", Label = "URL", GroupBox = FileExchangeServerGroupBox, GroupBoxHidden = true,
            TabPage = "Advanced", Description = "Please provide the access details of the external webserver in the following fields.",
            Popup = "Note, that the files will be uploaded in an encrypted format to this webserver, and they can only be decrypted by the recipients.")]
        public string UploadServerURL { get; set; }
        /// <summary>
        /// Username and password are described to the form as HTTP basic authentication credentials
        /// for the external webserver.
        /// </summary>
        [DataMember]
        [OzA_Form("UploadServerUsername", Label = "Username", TabPage = "Advanced", GroupBox = FileExchangeServerGroupBox,
            Popup = "The webserver can use HTTP basic authentication. Please provide the username.")]
        public string UploadServerUsername { get; set; }

        [DataMember]
        [OzA_Form("UploadServerPassword", Type=typeof(OzGPC_PasswordBox), Label = "Password", TabPage = "Advanced", GroupBox = FileExchangeServerGroupBox,
            Popup = "The webserver can use HTTP basic authentication. Please provide the password.")]
        public string UploadServerPassword { get; set; }
        /// <summary>
        /// Chains with three empty strings, so URL, username and password are never null after
        /// default construction.
        /// </summary>
        public OzConfigOfUploadServer() : this("","","") { }
        public OzConfigOfUploadServer(string url, string username, string password) {
            UseExternalFileExchangeServer = false;
            UploadServerURL = url;
            UploadServerUsername = username;
            UploadServerPassword = password;
            // Transfers start enabled, so a newly created config summarizes as enabled even before
            // any URL is set.
            EnableFileTransfers = true;
        }

        /// <summary>
        /// Only EnableFileTransfers and the URL are shown. For example, transfers on with the
        /// default constructor give "File exchange enabled, through " followed by nothing.
        /// </summary>
        public override string ToString() {
            if (!EnableFileTransfers) return "File exchange disabled";
            return "File exchange enabled, through " + UploadServerURL;
        }
    }
}
