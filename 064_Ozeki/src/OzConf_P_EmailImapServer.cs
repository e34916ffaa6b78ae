/*
 * Holds the saved settings of the IMAP server protocol layer. These are a domain name used in the
 * addresses of downloaded messages and a switch for logging protocol traffic. Both get defaults
 * only when the configuration is newly created, so a loaded configuration keeps its saved values.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name = "OzConf_P_EmailImapServer", Namespace = OzNameSpaces.Ozeki)]
    public class OzConf_P_EmailImapServer : OzConf_P
    {
        /// <summary>
        /// The base constructor receives the display name of this layer's configuration.
        /// </summary>
        public OzConf_P_EmailImapServer() : base("IMAP server")
        {
            
        }

        [DataMember]
        [OzA_Form("Pop3Domain",
            Label = "Domain",
            Type = typeof(OzGPC_TextBox),
            Order = 1001,
            Description = "Optionally you can setup a domain name to append to message to and from addresses",
            GroupBox = "Domain",
            TabPage = "Advanced",
            GroupBoxHidden = false,
            Popup = "This domain name will be used in the address of downloaded messages.")]
        public string ImapDomain { get; set; }

        [DataMember]
        [OzA_Form("CanLog",
            Label = "",
            Type = typeof(OzGPC_CheckBox),
            Order = 1001,
            GroupBox = "Log level",
            TabPage = "Advanced",
            GroupBoxHidden = true,
            After = "Log communication at Imap protocol layer.")]
        public override Boolean CanLogCommunication
        {
            get;
            set;
        }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            // The base initialisation runs first, so the defaults below are applied after it.
            base.InitLoadedOrCreated(createAction);
            // Runs only for a fresh configuration; a loaded one keeps its stored domain and
            // logging choice.
            if (createAction == OzCreateAction.Created)
            {
                CanLogCommunication = false;
                ImapDomain = "localhost";
            }
        }

    }


}
