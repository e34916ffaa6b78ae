/*
 * Holds the configuration for Ozeki authentication. The service URL is fixed in code, and only the
 * admin public key is persisted, as PEM text through a private data member.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name = "OzConf_Account", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Ozeki authentication")]
    [OzA_Icon("TwoUsers_top_menu.svg")]
    [OzA_FormHeader(DescriptionLabel = "Please specify the authentication service URL to use, to validate your valmenia.")]
    public class OzConf_Account : OzConf, IOzUpdateNotification
    {
        public string Url { get { return "http://accounts.example/index.php"; } }

        public OzRSAKeys MyOzekiAdminPublicKey { get; set; }

        /// <summary>
        /// Serialization reads and writes the key through this property. It yields null when there
        /// is no key or no public part. On load it rebuilds MyOzekiAdminPublicKey from the stored
        /// PEM.
        /// </summary>
        [DataMember]
        private string RSAKeySaved
        {
            get
            {
                if (MyOzekiAdminPublicKey == null) { return null; }
                if (MyOzekiAdminPublicKey.PublicKey == null) { return null; }
                return MyOzekiAdminPublicKey.ExportPublicKeyAsPEM();
            }
            set
            {
                MyOzekiAdminPublicKey = OzRSAKeys.CreateFromPEM(value);
            }
        }

        public OzConf_Account()
            : base()
        {
            setDefault();
        }

        public OzConf_Account(string name)
            : base(name)
        {
            setDefault();
        }

        private void setDefault()
        {
        }
    }
}
