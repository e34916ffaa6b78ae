/*
 * Holds the MessageBird protocol settings: access key, proxy, and receive options. The callback
 * base URL is PublishedURL + "/messagebird/" + Name. OzP_MessageBird attaches it as the report URL
 * when CreateListener is set, and the MessageBird request filter only accepts paths starting with
 * "/messagebird/". ReceiveURL shows the same value read-only. Both constructors create a proxy
 * config so it is never null after construction.
 */
using System;
using Ozeki.Base;
using Ozeki.Common;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzConf_P_MessageBird", Namespace = "Ozeki")]
    public class OzConf_P_MessageBird : OzConf_P
    {   
        

        /// <summary>
        /// The form field id is "ApiKey" although the property is AccessKey; the validator rejects
        /// an empty value.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("ApiKey", Label = "API key", Type = typeof(OzGPC_TextBox), TabPage = "General", GroupBox = "Credentials", Description = "Please provide your API key to access the service.")]
        public string AccessKey { get; set; }

        [DataMember]
        [OzA_Form("Proxy")]
        public OzConf_Proxy Proxy { get; set; }

        [DataMember]
        [OzA_Form("CreateListener", Label="", LabelPosition=OzA.LabelPosition.After, Description="In order to receive incoming messages and delivery reports, you must setup your firewall to forward incoming requests from the message bird server to your system. if you use NAT (Network Address Translation) on your firewall, please provide your public IP address and port in the following URL", After="Create listener for incoming messages", Popup = "If this checkbox is not enabled, you will not receive delivery reports. For incoming messages, you have to setup your listener URL at the MessageBird website.",
            TabPage="Advanced", GroupBox="Receive")]
        public bool CreateListener { get; set; }

        /// <summary>
        /// Starts null; string concatenation treats null as empty, so GetCallBackURLBase then
        /// returns only "/messagebird/" + Name.
        /// </summary>
        private string _publishedURL = null;
        [DataMember]
        [OzA_Form("PublishedURL", Label = "Published callback URL", Type = typeof(OzGPC_TextBox), CSSStyle = "width:300px", Popup = "Please provide your public IP address (or host name) and public port. This will be used by MessageBird to send in delivery reports, and incoming messages. If your Ozeki 10 GUI runs on https, you must purchase and setup a valid HTTPS certificate. If you don't want to purchase a HTTPS certificate, switch the Ozeki 10 GUI back to http, and use http:// as the prefix here.",
            TabPage = "Advanced", GroupBox = "Receive", LabelPosition=OzA.LabelPosition.After)]
        public string PublishedURL
        {
            get { return _publishedURL; }
            set
            {
                _publishedURL = value;
                CallOnPropertyChanged("PublishedURL");
                // ReceiveURL is computed and has no setter, so its change event must be raised
                // here when its source changes.
                CallOnPropertyChanged("ReceiveURL");
            }
        }

        /// <summary>
        /// Not a DataMember: it is recomputed on every read and is not serialized.
        /// </summary>
        [OzA_Form("ReceiveURL", Label = "URL to setup in MessageBird", Type = typeof(OzGPC_Label), CSSStyle = "width:300px",
            TabPage = "Advanced", GroupBox = "Receive", LabelPosition = OzA.LabelPosition.After)]
        public string ReceiveURL
        {
            get
            {
                return GetCallBackURLBase();
            }      
        }

        public string GetCallBackURLBase()
        {
            return PublishedURL + "/messagebird/" + Name;
        }

        public OzConf_P_MessageBird()
        {
            init();
        }

        public OzConf_P_MessageBird(string name)
            : base(name)
        {
            init();
        }

        /// <summary>
        /// InjectProxyConfiguration in OzP_MessageBird dereferences Proxy without a null check.
        /// </summary>
        private void init()
        {
            Proxy = new OzConf_Proxy();
        }
    }   
}
