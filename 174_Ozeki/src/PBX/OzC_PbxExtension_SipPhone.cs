/*
 * A SIP phone extension of the PBX. It keeps the dial number, display name, voicemail settings and
 * a password stored as a digest hash. When InnerExtension is assigned, the current registration is
 * logged, the phone's user agent and remote endpoint are recorded, an in-memory log source keyed
 * by that endpoint is set up, and the connection manager is told of the update. The SIP client
 * members forward to InnerClient, which is the inner extension seen as a client. With no inner
 * extension they return null, 0 or false instead of calling through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;

namespace Ozeki.PBX
{
    [OzA_NiceTypeName("Phone")]
    [OzA_Icon("OzTelephone.png")]
    [OzA_Description("Use this option to attach a VoIP desktop phone or a softphone to you phone system.", DescriptionTitle = "Extensions")]
    [OzA_FormHeader(DescriptionLabel = "Please setup the account your phone will use to connect to your system.")]
    [DataContract(Name = "OzC_PbxExtension_SipPhone", Namespace = "Ozeki.PBX")]
    public partial class OzC_PbxExtension_SipPhone
        : OzC_PbxExtension
        , IOzPBXCallCapture
        , Ozeki.Common.ILog
        , IOzPBXSIPClient
        , VoIP.IPBXSIPClient
    {
        /// <summary>
        /// Holds the extension number; CreateName fills it, so a new extension's name and number
        /// start out equal.
        /// </summary>
        string _extensionPhoneNumber;

        public VoIP.ISIPExtension RegistrationDetails;

        public override string CreateName(Type t)
        {
            // Allocates the next free extension number from the extension manager and uses it as
            // both the name and ExtensionID.
            _extensionPhoneNumber = OzPbxExtensionManager.CreateNextPhoneNumber();
            return _extensionPhoneNumber;
        }

        [DataMember]
        [OzA_Validator(typeof(OzValidator_ExtensionNameOrPhoneNumber))]
        [OzA_Details_ControlTable("Phone number", Section = "Connection", Order = 3)]
        [OzA_Form("ExtensionPhoneNumber", Label = "Phone number", Description = "Please provide the phone number to use to call this extension. This will be the username used by the SIP/VoIP phone to log into the system.", Popup = "This is the extension phone number. For example if you use 4 digit extension numbers, this can be 1234. This is the phone number you will have to dial to reach this extension from a desktop phone.", TabPage = "General", GroupBox = "Connection", Order = 1)]
        public override string ExtensionID
        {
            get
            {
                return _extensionPhoneNumber;
            }
            set
            {
                MatchID(value);

                _extensionPhoneNumber = value;
                // The change is reported under PropNamePhoneNumber, not under the name
                // ExtensionID.
                CallOnPropertyChanged(PropNamePhoneNumber);
            }
        }

        [DataMember]
        [OzA_Form("Display name", Label = "Display name", Description = "The display name is normally set by the client phone. Some phones dial by the display name if the user uses the call history. Provide a display name to make name based dialing of this extension possible.", Type = typeof(Ozeki.OzGPC_TextBox), TabPage = "Advanced", GroupBox = "Display name", Order = 20)]
        public string DisplayName { get; set; }

        /// <summary>
        /// Lets callers reach this extension by dialing its display name. The match ignores case
        /// and uses the invariant culture, so "Reception" is captured by "reception". An empty
        /// display name never captures.
        /// </summary>
        public bool CallCaptured(string dialedNumber)
        {
            if (string.IsNullOrEmpty(DisplayName))
            {
                return false;
            }

            if (DisplayName.Equals(dialedNumber, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        [DataMember]
        [OzA_Form("VoiceMailNotification")]
        public OzConf_VoiceMail_Notification VoiceMail_Notification { get; set; }


        public override bool IsAuthenticationRequired()
        {
            return true;
        }

        public OzC_PbxExtension_SipPhone()
        {
            VoiceMail_Notification = new OzConf_VoiceMail_Notification();
        }

        string _UA;

        [DataMember]
        [OzA_Details_ControlTable("UserAgent", Section = "Client")]
        public string UA
        {
            get
            {
                return _UA;
            }
            set
            {
                _UA = value;
                // The change is reported as "UserAgent", the label shown in the details table, not
                // as "UA".
                CallOnPropertyChanged("UserAgent");
            }
        }
        string _EP;
        
        [DataMember]
        [OzA_Details_ControlTable("Endpoint", Section = "Client")]
        public string EP
        {
            get
            {
                return _EP;
            }
            set
            {
                _EP = value;
                // Reported as "Endpoint", matching the details label.
                CallOnPropertyChanged("Endpoint");
            }
        }

        void setupClient()
        {

            if (InnerClient == null)
            {
                return;
            }

            UA = InnerClient.InstanceInfo.UserAgent.ToString();
            EP = InnerClient.InstanceInfo.Transport.RemoteEndPoint.Address?.ToString() + ":" + InnerClient.InstanceInfo.Transport.RemoteEndPoint.Port;

            // This must run after EP is set, because the log source is created from EP.
            setupLogConsumer();
            OzConnectionManager.Instance.UpdateItem(this);
        }

        VoIP.SIPExtension _innerExtension;

        string prevInfo;

        public override VoIP.IExtensionBase InnerExtension
        {
            get
            {
                return _innerExtension;
            }
            set
            {
                // The incoming value is logged before the field changes.
                logUpdates(value);

                // A value that is not a SIPExtension makes this cast throw. A null value clears
                // the extension, and setupClient then returns without doing anything.
                _innerExtension = (VoIP.SIPExtension)value;
                setupClient();
            }
        }

        /// <summary>
        /// Derived from InnerExtension on every read; the setter discards what it is given.
        /// </summary>
        public VoIP.IPBXSIPClient InnerClient
        {
            get
            {
                if (InnerExtension == null)
                {
                    return null;
                }

                return InnerExtension as VoIP.IPBXSIPClient;
            }
            set
            {
            }
        }

        /// <summary>
        /// This and the forwarding members below return null when no client is attached.
        /// </summary>
        public VoIP.IOptionsManager Options
        {
            get
            {
                if (InnerClient == null)
                {
                    return null;
                }

                return InnerClient.Options;
            }
        }

        public VoIP.SIPUAInstanceInfo InstanceInfo
        {
            get
            {
                if (InnerClient == null)
                {
                    return null;
                }

                return InnerClient.InstanceInfo;
            }
        }

        public VoIP.ISIPConfiguration BaseConfig
        {
            get
            {
                if (InnerClient == null)
                {
                    return null;
                }

                return InnerClient.BaseConfig;
            }
        }

        public VoIP.OutboundCallHeaderMapper OutboundCallHeaderMapper
        {
            get
            {
                if (InnerClient == null)
                {
                    return null;
                }

                return InnerClient.OutboundCallHeaderMapper;
            }
        }

        public VoIP.InboundCallHeaderMapper InboundCallHeaderMapper
        {
            get
            {
                if (InnerClient == null)
                {
                    return null;
                }

                return InnerClient.InboundCallHeaderMapper;
            }
        }


        public VoIP.SIPAddress GetDialInfoSIPAddress(string userID)
        {
            if (InnerClient == null)
            {
                return null;
            }

            return InnerClient.GetDialInfoSIPAddress(userID);
        }

        public T GetManager<T>() where T : class
        {
            if (InnerClient == null)
            {
                return null;
            }

            return InnerClient.GetManager<T>();
        }

        public int GetNextCSeq()
        {
            if (InnerClient == null)
            {
                // Without a client the sequence number is 0, not a value taken from a counter.
                return 0;
            }

            return InnerClient.GetNextCSeq();
        }

        public VoIP.SIPAddress GetRequestURI(VoIP.InternalDialInfo dialedInfo)
        {
            if (InnerClient == null)
            {
                return null;
            }

            return InnerClient.GetRequestURI(dialedInfo);
        }

        public void OnCalled(VoIP.ISessionCall call, VoIP.ISessionCall caller)
        {
            if (InnerClient == null)
            {
                return;
            }

            InnerClient.OnCalled(call, caller);
        }

        public bool Recognize(VoIP.Request req)
        {
            if (InnerClient == null)
            {
                // Without a client, no request is claimed by this extension.
                return false;
            }

            return InnerClient.Recognize(req);
        }

        void logUpdates(VoIP.IExtensionBase sipRegsitration)
        {
            logRegsitrationDetails(sipRegsitration);
        }

        public void Log(LogLevel level, int code, string message)
        {
            // Prepends the numeric code to the message, so code 42 with "ok" is logged as "42 ok".
            OzLogger.Log(M.LogSource, level, code.ToString() + " " + message);
        }

        void setupLogConsumer()
        {
            // The key uses the same address:port form that addSIPLogTab builds for its log viewer.
            // The source is kept out of syslog and buffered in memory.
            OzLogSource x = OzLogSource.Create(EP);
            OzSystemLogger.ExcludeFromSyslog(x);
            OzLogConsumerMemCache.Create(x);
        }

        string _password;

        /// <summary>
        /// The realm part of the stored hash H(name:realm:password). Changing it makes every stored
        /// password hash stop matching.
        /// </summary>
        public const string PbxRealm = "OzekiPBX";

        [DataMember]
        [OzA_Form("Password", Type = typeof(OzGPC_PasswordBoxSimple), TabPage = "General", GroupBox = "Connection", Order = 3, LabelPosition = OzA.LabelPosition.Before, Label = "Password")]
        public string Password
        {
            get
            {
                // With no password stored there is none, so the extension cannot register until
                // one is set.
                return _password;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    // A null or empty value keeps the current hash, so an unchanged empty password
                    // field does not wipe it.
                    return;
                }
                // A value as long as a hex hash of the current scheme (32 for MD5, 64 for SHA-256)
                // is taken as an already computed hash and stored as is. Any other length is
                // hashed. A plain password of that length would be stored unhashed.
                if (value.Length == CreateHashAlgorithm().HashSize / 4)
                {
                    _password = value;
                }
                else
                {
                    SetPassword(value);
                }
            }
        }

        public void SetPassword(string password)
        {
            _password = BuildPasswordHash(password);
        }

        /// <summary>
        /// The hash is tied to Name as it is when the password is set. For Name 1234 and password
        /// "pw", it hashes "1234:OzekiPBX:pw". With no Name it returns an empty string, and the SIP
        /// provider then rejects every login.
        /// </summary>
        public string BuildPasswordHash(string password)
        {
            if (this.Name == null || password == null)
            {
                return string.Empty;
            }
            return ComputeHash(string.Format("{0}:{1}:{2}", this.Name, PbxRealm, password));
        }

        public static string ComputeHash(string text)
        {
            HashAlgorithm pwd = CreateHashAlgorithm();

            System.Text.Encoding enc = System.Text.Encoding.UTF8;
            try
            {
                // Text is encoded as ISO-8859-2 when that encoding can be loaded, and as UTF-8
                // otherwise. The two differ only for characters outside ASCII.
                enc = System.Text.Encoding.GetEncoding("ISO-8859-2");
            }
            catch
            {
                enc = System.Text.Encoding.UTF8;
            }
            byte[] buffer = pwd.ComputeHash(enc.GetBytes(text));

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < buffer.Length; i++)
            {
                // Each byte becomes two lowercase hex digits, so MD5 gives 32 characters and
                // SHA-256 gives 64. This is the length the Password setter checks for.
                sb.Append(buffer[i].ToString("x2"));
            }
            return sb.ToString();
        }

        private static HashAlgorithm CreateHashAlgorithm()
        {
            // The scheme is read from the PBX service configuration each time. After a change, new
            // hashes use the new algorithm and length.
            Ozeki.VoIP.AuthenticationScheme s = OzSrv_Pbx.Instance.Conf_PbxService.AuthenticationScheme;
            switch (s)
            {
                case VoIP.AuthenticationScheme.MD5:
                    return MD5.Create();
                case VoIP.AuthenticationScheme.SHA256:
                    return SHA256.Create();
                default:
                    // Any scheme other than MD5 or SHA256 makes every hash computation throw.
                    throw new NotImplementedException("Authentication scheme not supported: " + s);
            }
        }

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            List<OzProvidedTabPage> ret = base.GetTabs(r);

            addSIPLogTab(ret);
            return ret;
        }

        void addSIPLogTab(List<OzProvidedTabPage> ret)
        {
            // The SIP log tab is added only while a client with instance info is attached;
            // otherwise the base tabs are returned unchanged.
            if (InnerClient == null)
            {
                return;
            }

            if (InnerClient.InstanceInfo == null)
            {
                return;
            }

            OzLogSource logSource = OzLogSource.Create(InnerClient.InstanceInfo.Transport.RemoteEndPoint.Address?.ToString() + ":" + InnerClient.InstanceInfo.Transport.RemoteEndPoint.Port);

            OzProvidedTabPage t = new OzProvidedTabPage("SIP", new OzGPC_Logviewer(logSource, 500), "events.svg", OzVisibility.AdminOnly, "OzBlueControlButton OzControlButton");
            ret.Add(t);
        }
    }
}
