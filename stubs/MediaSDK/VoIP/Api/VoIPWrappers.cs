// Stand-in for the absent VoIP SDK: the wrapper bases the program's outside lines derive from.
// They hand every member of the SIP extension (or SIP client) they wrap to it; a subclass
// overrides the ID, the type and the password check.
using System;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>An ISIPExtension that passes everything on to the extension it wraps.</summary>
    public abstract class SIPExtensionWrapper : ISIPExtension
    {
        protected ISIPExtension InnerExtension { get; private set; }

        protected SIPExtensionWrapper(ISIPExtension extension)
        {
            InnerExtension = extension;
        }

        public virtual string ExtensionID { get { return InnerExtension.ExtensionID; } }
        public virtual string Type { get { return InnerExtension.Type; } }
        public string AuthName { get { return InnerExtension.AuthName; } }
        public SIPClientID ClientID { get { return InnerExtension.ClientID; } }
        public SIPUAInstanceInfo InstanceInfo { get { return InnerExtension.InstanceInfo; } }
        public IOptionsManager Options { get { return InnerExtension.Options; } }
        public ISIPConfiguration BaseConfig { get { return InnerExtension.BaseConfig; } }
        public OutboundCallHeaderMapper OutboundCallHeaderMapper { get { return InnerExtension.OutboundCallHeaderMapper; } }
        public InboundCallHeaderMapper InboundCallHeaderMapper { get { return InnerExtension.InboundCallHeaderMapper; } }

        public SIPAddress GetDialInfoSIPAddress(string userID) { return InnerExtension.GetDialInfoSIPAddress(userID); }
        public T GetManager<T>() where T : class { return InnerExtension.GetManager<T>(); }
        public int GetNextCSeq() { return InnerExtension.GetNextCSeq(); }
        public SIPAddress GetRequestURI(InternalDialInfo dialedInfo) { return InnerExtension.GetRequestURI(dialedInfo); }
        public void OnCalled(ISessionCall call, ISessionCall caller) { InnerExtension.OnCalled(call, caller); }
        public bool Recognize(Request req) { return InnerExtension.Recognize(req); }
        public virtual void OnMessageReceived(Message message) { InnerExtension.OnMessageReceived(message); }

        /// <summary>No password is known to the wrapper: refused unless a subclass checks it.</summary>
        public virtual AuthenticationResult CheckPassword(string authName, string password, RequestAuthenticationInfo authInfo)
        {
            return new AuthenticationResult(false);
        }

        public override string ToString() { return ExtensionID + "@" + InstanceInfo?.Transport; }
    }

    /// <summary>An ISIPClientExtension that passes everything on to the SIP client it wraps.</summary>
    public abstract class SIPClientWrapper : ISIPClientExtension
    {
        public ISIPClientExtension SIPClient { get; private set; }

        protected SIPClientWrapper(ISIPClientExtension sipClient)
        {
            SIPClient = sipClient;
            if (SIPClient != null)
                SIPClient.RegistrationStateChanged += SIPClient_RegistrationStateChanged;
        }

        public event EventHandler<RegistrationStateChangedArgs> RegistrationStateChanged;

        private void SIPClient_RegistrationStateChanged(object sender, RegistrationStateChangedArgs e)
        {
            RegistrationStateChanged?.Invoke(this, e);
        }

        public virtual string ExtensionID { get { return SIPClient.ExtensionID; } }
        public virtual string Type { get { return SIPClient.Type; } }
        public string AuthName { get { return SIPClient.AuthName; } }
        public SIPClientID ClientID { get { return SIPClient.ClientID; } }
        public SIPUAInstanceInfo InstanceInfo { get { return SIPClient.InstanceInfo; } }
        public IOptionsManager Options { get { return SIPClient.Options; } }
        public ISIPConfiguration BaseConfig { get { return SIPClient.BaseConfig; } }
        public OutboundCallHeaderMapper OutboundCallHeaderMapper { get { return SIPClient.OutboundCallHeaderMapper; } }
        public InboundCallHeaderMapper InboundCallHeaderMapper { get { return SIPClient.InboundCallHeaderMapper; } }

        public OzLogSource GetLogsource() { return SIPClient.GetLogsource(); }
        public SIPAddress GetDialInfoSIPAddress(string userID) { return SIPClient.GetDialInfoSIPAddress(userID); }
        public T GetManager<T>() where T : class { return SIPClient.GetManager<T>(); }
        public int GetNextCSeq() { return SIPClient.GetNextCSeq(); }
        public SIPAddress GetRequestURI(InternalDialInfo dialedInfo) { return SIPClient.GetRequestURI(dialedInfo); }
        public void OnCalled(ISessionCall call, ISessionCall caller) { SIPClient.OnCalled(call, caller); }
        public bool Recognize(Request req) { return SIPClient.Recognize(req); }
        public virtual void OnMessageReceived(Message message) { SIPClient.OnMessageReceived(message); }

        /// <summary>Stops passing on the client's registration state.</summary>
        public virtual void Close()
        {
            if (SIPClient != null)
                SIPClient.RegistrationStateChanged -= SIPClient_RegistrationStateChanged;
        }

        public override string ToString() { return ExtensionID + "@" + InstanceInfo?.Transport; }
    }
}
