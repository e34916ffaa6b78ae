using System;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;

namespace Ozeki
{
    /// <summary>
    /// A store the installer talks to (OzStoreClient): its address, the certificate it sent, its
    /// station, and its periodic work. The store's log goes to the installer's log too.
    /// </summary>
    [DataContract(Name = "OzStore", Namespace = "Ozeki")]
    public abstract class OzStore : OzManagedItemWithName
    {
        // The name its product cards show ("Store: ...").
        [OzA_List("Name", Order = 0)]
        [OzA_Form("Name", Label = "Name", Order = 0, Description = "A name for this store, shown on its product cards")]
        public override string Name { get => base.Name; set => base.Name = value; }

        [DataMember]
        [OzA_List("Url", Order = 10)]
        [OzA_SQLColumn("url")]
        [OzA_Form("Url", Label = "Url", Order = 10,
            Description = "The address of the store server, e.g. http://127.0.0.1:9600/")]
        public string Url { get; set; }

        [DataMember]
        public string StationID { get; set; }

        /// <summary>
        /// Persisted as the raw certificate; null until a certificate is received.
        /// </summary>
        [DataMember]
        public byte[] CertificateBytes { get; set; }

        X509Certificate2 _certificate;
        public X509Certificate2 Certificate
        {
            get
            {
                if (_certificate == null && CertificateBytes != null && CertificateBytes.Length > 0)
                    _certificate = X509CertificateLoader.LoadCertificate(CertificateBytes);
                return _certificate;
            }
            set
            {
                _certificate = value;
                CertificateBytes = value?.RawData;
            }
        }

        /// <summary>
        /// The store's own log and the installer's log.
        /// </summary>
        public OzLogSource[] CombinedLogSource
        {
            get
            {
                if (OzFeatureInstaller.Instance == null || OzFeatureInstaller.Instance.LogSource == M.LogSource)
                    return new[] { M.LogSource };
                return new[] { M.LogSource, OzFeatureInstaller.Instance.LogSource };
            }
        }

        protected sealed override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            InitLoadedOrCreated2(createAction);
        }

        protected virtual void InitLoadedOrCreated2(OzCreateAction createAction)
        {
        }

        OzLogSource _logSourceMessaging;

        /// <summary>
        /// Where the messages to and from the store are logged (the installer's store messaging
        /// log unless the app sets one).
        /// </summary>
        public OzLogSource LogSourceMessaging
        {
            get { return _logSourceMessaging ?? OzFeatureInstaller.Instance.LogSourceStoreClientMessaging; }
            set { _logSourceMessaging = value; }
        }

        /// <summary>
        /// How often (seconds) the store asked to be polled for messages; kept with the store.
        /// </summary>
        [DataMember]
        public int MessageDownloadInterval { get; set; }

        public void SetupMessageDownload(int seconds)
        {
            MessageDownloadInterval = seconds;
        }

        /// <summary>
        /// No channel to a store controller is in the program: nothing is fetched.
        /// </summary>
        public void DownloadMessagesFromStore(string appID)
        {
            OzLogger.Log(CombinedLogSource, LogLevel.Debug, "No messaging channel to store " + Name + ". No messages fetched for " + appID + ".");
        }

        public event EventHandler<OzEventArgs<OzProduct, string>> OnProductLoadFailed;

        protected void CallOnProductLoadFailed(OzProduct product, string errorMessage)
        {
            OnProductLoadFailed.Raise(this, new OzEventArgs<OzProduct, string>(product, errorMessage));
        }

        protected abstract bool isPrivateKeyAvailableForDecryption();

        protected abstract string getDecryptionKey();

        public event EventHandler<OzEventArgs<OzMessage>> OnAppStoreMessageReceived;

        protected virtual void CallOnOnAppStoreMessageReceived(OzMessage msg)
        {
            OnAppStoreMessageReceived.Raise(this, new OzEventArgs<OzMessage>(msg));
        }

        /// <summary>
        /// The periodic work of a store; a client adds its own downloads before this.
        /// </summary>
        protected virtual void periodicDownloadNow()
        {
        }

        /// <summary>
        /// No channel to a store controller is in the program: the message is logged and not sent.
        /// </summary>
        protected void SendMessageToStore(string destination, X509Certificate2 certificate, OzMessage message)
        {
            OzLogger.Log(CombinedLogSource, LogLevel.Warning, "No messaging channel to store " + Name + ". Message to " + destination + " not sent.");
        }

        public override string ToString()
        {
            return Name + " (" + Url + ")";
        }
    }
}
