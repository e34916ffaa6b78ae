/*
 * Authenticates chat users by logging them into a chat account on a remote chat domain, and
 * reports progress to the caller while that login runs. DoAuthenticate runs the checks, registers
 * the session under the key user@domain, reports a pending state, logs DNS and relay details, and
 * then starts the account login. The final outcome arrives later through the account's login
 * events. Start and Stop attach and detach relay and domain-controller events, which forward
 * progress text to every pending request whose key has the same domain part. A single shared
 * instance is built by CreateInstance, which reuses the provider the manager already holds.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ozeki.Common;
using Ozeki.Ext.P2P.Listen;
using Ozeki.Ext.P2P.Ozeki;
using Ozeki.Ext.P2P.Ozeki.Authentication;
using Ozeki.Gui;
using Ozeki.Libs.Dialog;
using Ozeki.Ext.P2P.OnvifServer.Source.Api;
using P2P = Ozeki.Ext.P2P;

namespace Ozeki
{
    [DataContractAttribute(Name = "OzAuthenticationProviderP2PClassic", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Chat authentication", ShortName="Chat authentication")]
    [OzA_Description("Users are authenticated by remote chat servers.")]
    [OzA_Icon("OzAddressBook_LDAP.svg", Mini16x16 = "databases_top_menu.svg")]
    public class OzAuthenticationProviderP2PClassic : OzAuthenticationProviderP2P
    {
        /// <summary>
        /// Cached by CreateInstance. Once it is set, it is never replaced.
        /// </summary>
        static OzAuthenticationProviderP2PClassic _instance;

        protected override OzAuthenticationResult DoAuthenticate(OzAuthenticationRequest request)
        {
            clearOutdatedStateOjbects();
            if (!isChatLoginAllowed(request, out var ret)) return ret;
            if (!isValidAuthenticationRequests(request, out var domain, out ret)) return ret;

            registerSessionForResponse(request, request.Username+"@"+domain);
            reportPendingState(request, out ret);
            logLoginRequest(request, domain);

            // The event handlers are attached before Login is called, so a login that completes
            // inside Login still reaches them.
            OzChatAccount acc = OzChatAccountManager.Instance.FindOrCreateChatAccount(request.Username + "@" + domain, request.Password);
            acc.OnLoginSuccessful += Account_OnLoginSuccessful;
            acc.OnLoginFailed += Account_OnLoginFailed;
            acc.Login();

            return ret;
        }

        /// <summary>
        /// Runs three checks in order: a reserved name, a missing HTTP session, then no usable
        /// domain. Each failure raises the result through CallOnAuthenticationResult and returns
        /// false with ret set. On success ret is null. The name test is case-sensitive, so "ADMIN"
        /// passes it.
        /// </summary>
        bool isValidAuthenticationRequests(OzAuthenticationRequest request, out string domain, out OzAuthenticationResult ret)
        {
            // This default is what the caller receives when either of the first two checks fails.
            domain = "localhost";

            if (request.Username == "admin" || request.Username == "Guest")
            {
                ret = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, "The " + request.Username + " user cannot be used as a chat user");
                base.CallOnAuthenticationResult(ret);
                return false;
            }

            if (!(request.StateObject is OzHttpSession))
            {
                ret = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, "The login request did not contain a login session");
                base.CallOnAuthenticationResult(ret);
                return false;
            }

            // determineDomain returning "localhost" means the request carried no chat domain.
            domain = determineDomain(request);
            if (domain == "localhost")
            {
                ret = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, "The login request did not contain a valid chat domain");
                base.CallOnAuthenticationResult(ret);
                return false;
            }

            ret = null;
            return true;
        }

        /// <summary>
        /// Fills the session's domain from the logged-in account only when the session has none
        /// yet, so an existing domain is never overwritten. The change is then stored through
        /// UpdateItem. The cast relies on isValidAuthenticationRequests having required an
        /// OzHttpSession.
        /// </summary>
        protected override void handleSuccessfulLogin(OzChatAccount account, OzAuthenticationRequest req)
        {
            OzHttpSession s = (OzHttpSession)req.StateObject;
            if (string.IsNullOrEmpty(s.Domain))
            {
                s.Domain = account.Domain;
                OzHttpSessionManager.Instance.UpdateItem(s);
            }
        }

        public static OzAuthenticationProviderP2PClassic Instance
        {
            get
            {
                return CreateInstance();
            }
        }

        /// <summary>
        /// The first call resolves the instance and registers this provider type with
        /// OzFeatureAuthentication. Later calls return the cached object without registering again.
        /// </summary>
        public static OzAuthenticationProviderP2PClassic CreateInstance()
        {
            if (_instance != null) return _instance;

            _instance = FindOrCreateInstance();
            OzFeatureAuthentication.AddAuthenticationProviderType(typeof(OzAuthenticationProviderP2PClassic));
            return _instance;
        }

        /// <summary>
        /// Prefers a provider of this type that the manager already holds, and creates one only
        /// when there is none. Both branches mark it protected: the found case passes the type, and
        /// the new case passes the instance.
        /// </summary>
        static OzAuthenticationProviderP2PClassic FindOrCreateInstance()
        {
            var item = OzAuthenticationProviderManager.Instance.GetItemOfType(typeof(OzAuthenticationProviderP2PClassic));
            if (item != null)
            {
                OzAuthenticationProviderManager.Instance.AddProtectedType(typeof(OzAuthenticationProviderP2PClassic));
                return (OzAuthenticationProviderP2PClassic)item;
            }
            else
            {
                OzAuthenticationProviderP2PClassic ret = new OzAuthenticationProviderP2PClassic();
                OzAuthenticationProviderManager.Instance.AddProtectedType(ret);
                return ret;
            }
        }

        /// <summary>
        /// Stop removes these handlers with freshly built delegates. That works because delegates
        /// compare equal when they have the same target and method.
        /// </summary>
        public override void Start()
        {
            OzChatClient.Instance.OnRelayRegistrationSuccess += new EventHandler<OzEventArgs<OzP2PRemoteStation>>(ChatClient_OnRelayregistrationSuccess);
            OzChatClient.Instance.OnRelayRegistrationFailed += new EventHandler<OzEventArgs<OzP2PRemoteStation>>(ChatClient_OnRelayRegistrationFailed);
            OzChatDomainManager.Instance.OnDomainControllerRegistrationSuccess += DomainManager_OnDomainConnectionCreated;
        }

        public override void Stop()
        {
            OzChatClient.Instance.OnRelayRegistrationSuccess -= new EventHandler<OzEventArgs<OzP2PRemoteStation>>(ChatClient_OnRelayregistrationSuccess);
            OzChatClient.Instance.OnRelayRegistrationFailed -= new EventHandler<OzEventArgs<OzP2PRemoteStation>>(ChatClient_OnRelayRegistrationFailed);
            OzChatDomainManager.Instance.OnDomainControllerRegistrationSuccess -= DomainManager_OnDomainConnectionCreated;
        }

        /// <summary>
        /// For each domain the relay station serves, apart from names starting with "localhost", it
        /// sends a failure progress line to every pending request in that domain. The text names
        /// the station, not the domain.
        /// </summary>
        private void ChatClient_OnRelayRegistrationFailed(object sender, OzEventArgs<OzP2PRemoteStation> e)
        {
            foreach (string domain in e.Item.ServicedDomainsCopy)
            {
                if (domain.StartsWith("localhost"))
                    continue;
                foreach (OzAuthenticationRequest req in getLoginRequestsForDomain(domain))
                {
                    base.CallOnLoginProgress(req, "Relay connection registration failed for domain " + e.Item.ToString());
                }
            }

        }

        private void ChatClient_OnRelayregistrationSuccess(object sender, OzEventArgs<OzP2PRemoteStation> e)
        {
            foreach (string domain in e.Item.ServicedDomainsCopy)
            {
                if (domain.StartsWith("localhost"))
                    continue;
                foreach (OzAuthenticationRequest req in getLoginRequestsForDomain(domain))
                {
                    base.CallOnLoginProgress(req, "Relay connection established for domain " + e.Item.ToString());
                }
            }

        }
        /// <summary>
        /// The domain's Name is matched against the domain part of each pending key.
        /// </summary>
        private void DomainManager_OnDomainConnectionCreated(object sender, OzEventArgs<OzChatDomain> e)
        {
            foreach (OzAuthenticationRequest req in getLoginRequestsForDomain(e.Item.Name))
            {
                base.CallOnLoginProgress(req, "Domain controller registration successful in domain " + e.Item.Name);
            }
        }

        /// <summary>
        /// Emits one status line, plus a second line carrying the error text when there is one.
        /// </summary>
        protected override void logLoginResponse(OzAuthenticationRequest req, bool success, string error)
        {
            base.CallOnLoginProgress(req, "Login response: " + (success ? "Successful login" : "Login failed"));
            if (!string.IsNullOrEmpty(error)) base.CallOnLoginProgress(req, error);
        }

        /// <summary>
        /// Iterates over an array copy of stateObjects, so the table can change while it is being
        /// scanned. Only keys whose domain part equals the argument exactly are taken.
        /// </summary>
        List<OzAuthenticationRequest> getLoginRequestsForDomain(string domain)
        {
            List<OzAuthenticationRequest> ret = new List<OzAuthenticationRequest>();
            foreach (KeyValuePair<string, object> item in stateObjects.ToArray())
            {
                if (CyneTraStrings.GetDomain(item.Key) != domain)
                    continue;

                OzAuthenticationRequest req = item.Value as OzAuthenticationRequest;
                ret.Add(req);
            }
            return ret;
        }


        /// <summary>
        /// The DNS query URLs are always logged. For a domain that OzChatDomainManager does not
        /// know yet, logging stops after the "unknown domain" line, because there is no domain
        /// object to read relay details from.
        /// </summary>
        protected override void logLoginRequest(OzAuthenticationRequest request, string domain)
        {
            logDNSUrl(request, domain);
            if (logIsNewDomain(request, domain))
                return;

            OzChatDomain dom = OzChatDomainManager.Instance[domain];
            logSelectedRelay(request, dom);
            logRelayState(request, dom);
        }

        void logDNSUrl(OzAuthenticationRequest request, string domain)
        {
            base.CallOnLoginProgress(request, "Domain information is available at the following DNS servers:");
            foreach (string s in OzChatDNSServerManager.Instance.DnsServerList())
            {
                base.CallOnLoginProgress(request, OzChatDNSClient.CreateDNSQueryURL(s, domain));
            }
        }

        bool logIsNewDomain(OzAuthenticationRequest request, string domain)
        {
            if (!OzChatDomainManager.Instance.ContainsKey(domain))
            {
                base.CallOnLoginProgress(request, "Logging into unknown domain: " + domain);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Logs nothing until a relay endpoint is known. With an endpoint but no DNS record, it
        /// logs only an error.
        /// </summary>
        void logSelectedRelay(OzAuthenticationRequest request, OzChatDomain dom)
        {
            if (dom.RelayEndpoint == null)
                return;

            if (dom.DNSRecord == null)
            {
                base.CallOnLoginProgress(request, "Error: Could not download DNS record.");
                return;
            }

            base.CallOnLoginProgress(request, "Using: " + dom.DNSRecord.DNSRecordDownloadedFrom);
            base.CallOnLoginProgress(request, "Relay: " + dom.RelayEndpoint.ToString());
        }

        /// <summary>
        /// Domain availability at the relay is shown only while the relay state is Unregistered.
        /// </summary>
        void logRelayState(OzAuthenticationRequest request, OzChatDomain dom)
        {
            OzRegistrationType regstatus = dom.RelayRegistrationState;
            base.CallOnLoginProgress(request, "Relay connection state: " + regstatus.ToString());
            if (regstatus == OzRegistrationType.Unregistered)
            {
                var isReg = dom.DomainAvailableAtRelay.ToString();
                base.CallOnLoginProgress(request, "Domain at relay: " + isReg);
            }
        }
    }
}
