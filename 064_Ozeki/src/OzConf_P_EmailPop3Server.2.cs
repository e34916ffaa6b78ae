/*
 * Holds the saved settings of the POP3 server protocol layer. These are a domain name used in the
 * addresses of downloaded messages and a switch for logging POP3 traffic. The defaults are written
 * only when the configuration is first created, and values read back from storage are left as they
 * are.
 */
using System;
using System.Runtime.Serialization;
using Ozeki.Ext.Email;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name = "OzConf_P_EmailPop3Server", Namespace = OzNameSpaces.Ozeki)]
    public class OzConf_P_EmailPop3Server : OzConf_P
    {
        /// <summary>
        /// The base constructor receives the display name of this layer's configuration.
        /// </summary>
        public OzConf_P_EmailPop3Server() : base("POP3 server") 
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
        public string Pop3Domain { get; set; }

        [DataMember]
        [OzA_Form("CanLog",
            Label = "",
            Type = typeof(OzGPC_CheckBox),
            Order = 1001,
            GroupBox = "Log level",
            TabPage = "Advanced",
            GroupBoxHidden = true,
            After = "Log communication at POP3 protocol layer.")]
        public override Boolean CanLogCommunication
        {
            get;
            set;
        }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            // The base initialisation runs first, so the defaults below are applied after it.
            base.InitLoadedOrCreated(createAction);
            // Runs only on creation, so saving and reloading never resets the domain to localhost.
            if (createAction == OzCreateAction.Created)
            {
                CanLogCommunication = false;
                Pop3Domain = "localhost";
            }
        }

    }


}
