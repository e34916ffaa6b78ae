/*
 * Holds the Nexmo client settings: credentials, segmentation settings, whether to listen for
 * callbacks, and two callback URLs. The constructor fills in defaults, with the listener on. It
 * builds both URLs once from Name: LocalURL is the address the client registers with the request
 * filter, and PublishedURL is a display sample of the public address.
 */
using System;
using System.Runtime.Serialization;
using Ozeki.Base;
using Ozeki.Common;
using Ozeki.Ext.Api.Http;

namespace Ozeki
{
    [OzA_NiceTypeName("Nexmo client config")]
    [DataContract(Name = "OzConf_C_Nexmo", Namespace = "Ozeki")]
    public class OzConf_C_Nexmo : OzConf_C_SMSClient
    {
        [DataMember]
        [OzA_Form("CreateListener", Label = "", LabelPosition = OzA.LabelPosition.After, After = "Create listener for incoming messages and delivery reports",
          TabPage = "Advanced", GroupBox = "Receive")]
        public bool CreateListener { get; set; }

        private string _publishedURL;
        [DataMember]
        [OzA_Form("PublishedURL", Label = "Published callback URL", Type = typeof(OzGPC_Label), TabPage = "Advanced", GroupBox = "Receive", LabelPosition = OzA.LabelPosition.After)]
        public string PublishedURL
        {
            // Changing PublishedURL raises a property-changed event so the bound form label
            // refreshes.
            get { return _publishedURL; }
            set
            {
                _publishedURL = value;
                CallOnPropertyChanged("PublishedURL");
            }
        }

        [DataMember]
        public string LocalURL { get; set; }

        [DataMember]
        [OzA_Form("CredentialsConfig", GroupBox = "Credentials", TabPage = "General")]
        public OzConf_P_Nexmo CredentialsConfig { get; set; }

        [DataMember]
        [OzA_Form("SegmentationConfig", GroupBox = "Segmentation", TabPage = "Advanced")]
        public OzConf_P_SAR SegmentationConfig { get; set; }

        /// <summary>
        /// Chains to the main constructor with a fresh credentials config, so CredentialsConfig is
        /// never null after default construction.
        /// </summary>
        public OzConf_C_Nexmo() : this(new OzConf_P_Nexmo())
        {

        }     

        public OzConf_C_Nexmo(OzConf_P_Nexmo credentialsConfig) : base()
        {            
            CredentialsConfig = credentialsConfig;
            SegmentationConfig = new OzConf_P_SAR();
            CreateListener = true;
            // Writes the backing field directly, so construction raises no PublishedURL change
            // event.
            _publishedURL = CreatePublicURLSample();
            // Name is read while the object is being built; renaming later does not rebuild either
            // URL in the shown code.
            LocalURL = CreatePrivateURL();
        }

        protected virtual string CreatePrivateURL()
        {
            return OzWebserverGui.Instance.GetBrowserRemoteURL() + "/nexmo/" + Name;
        }

        protected virtual string CreatePublicURLSample()
        {
            return "https://[publicIP]:[port]" + OzFeatureNexmo.ListenerPrefix + Name;
        }
    }


}
