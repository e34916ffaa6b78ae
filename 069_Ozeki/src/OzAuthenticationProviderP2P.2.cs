/*
 * Base class for an authentication provider whose users log in through chat accounts. Its
 * protected helpers support one login flow. isChatLoginAllowed and determineDomain check the
 * request. registerSessionForResponse stores it in the shared stateObjects dictionary under its
 * name-at-domain key, and reportPendingState reports Pending. When an account raises its login
 * success or failure event, the handler unsubscribes and loginResult removes the stored request
 * and reports the final status. clearOutdatedStateOjbects empties that dictionary after 20 seconds
 * without a call.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.Serialization;
#nullable disable

namespace Ozeki{

	/// <summary> </summary>
	[OzA_NiceTypeName("Chat authentication", ShortName = "Chat authentication")]
	[OzA_Description("Users are authenticated by remote chat servers.")]
	[OzA_Icon("OzAddressBook_LDAP.svg", Mini16x16 = "databases_top_menu.svg")]
	[DataContract(Name = "OzAuthenticationProviderP2P", Namespace = "Ozeki")]
	abstract public class OzAuthenticationProviderP2P : OzAuthenticationProvider{
				
		/// <summary> </summary>
		private ConcurrentDictionary<string, object> _stateObjects;

		/// <summary>
		/// Tick count of the previous clearOutdatedStateOjbects call; it starts at 0.
		/// </summary>
		private int lastLoginRequest;

		/// <summary> </summary>
		protected ConcurrentDictionary<string, object> stateObjects{
			get{
				// Created on first use, so the dictionary also exists after DataContract
				// deserialization, which runs no constructors or field initializers.
				if (_stateObjects == null) _stateObjects = new ConcurrentDictionary<string, object>();
				return _stateObjects;
			}
		}

		/// <summary> </summary>
		protected void clearOutdatedStateOjbects(){
			//if previous request with name at domain outdated, delete. (20s)
			if (Math.Abs(Environment.TickCount - lastLoginRequest) > 20000) {
				// Drops every pending request, not only old ones. Example: last call at 5000, now
				// 30000, gap 25000 > 20000, so all are cleared.
				this.stateObjects.Clear();
			}
			// Updated on every call, so calls less than 20 seconds apart never clear the
			// dictionary.
			lastLoginRequest = Environment.TickCount;
		}



		private void setupGroups(){
			this.Name = "Chat";

			OzUserGroup g;
			
			g = OzUserGroupManager.Instance.FindOrCreateGroup("Chat", true);
			// The ContainsKey guards keep a group from being added twice when setupGroups runs
			// again after deserialization.
			if (!Groups.ContainsKey(g.ID)) {
				Groups.Add(g);
			}

			g = OzUserGroupManager.Instance.FindOrCreateGroup("System users", true);
			if (!Groups.ContainsKey(g.ID)) {
				Groups.Add(g);
			}

		}


		///<inheritdoc/>
		public override string ToString() {
			return "Chat network authentication";
		}

		/// <summary> </summary>
		virtual protected void logLoginRequest(OzAuthenticationRequest request, string domain) {
		}

		/// <summary> </summary>
		protected void Account_OnLoginFailed(object sender, OzEventArgs<string> e) {
			// Both handlers are removed, so each account reports one login outcome and a later
			// opposite event is ignored.
			OzChatAccount account = (OzChatAccount)sender;
			account.OnLoginSuccessful -= Account_OnLoginSuccessful;
			account.OnLoginFailed -= Account_OnLoginFailed;
			this.loginResult(account, false, e.Item);
		}

		/// <summary> </summary>
		protected void Account_OnLoginSuccessful(object sender, EventArgs e) {
			OzChatAccount account = (OzChatAccount)sender;
			account.OnLoginSuccessful -= Account_OnLoginSuccessful;
			account.OnLoginFailed -= Account_OnLoginFailed;
			this.loginResult(account, true, null);
		}

		/// <summary> </summary>
		protected bool isChatLoginAllowed(OzAuthenticationRequest request, out OzAuthenticationResult ret) {
			// Each failed check reports UserLogonFailed itself and returns false with ret set, so
			// a caller only has to return ret.
			if (OzFeatureP2P.Config.ChatLoginMode == OzConf_P2P.OzChatLoginMode.Disabled) {
				ret = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, "Chat user logins are disabled.");
				CallOnAuthenticationResult(ret);
				return false;
			}


			// Only requests whose StateObject is an OzHttpSession may log in.
			OzHttpSession session = request.StateObject as OzHttpSession;
			if (session == null) {
				ret = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, "Chat user logins are only allowed from a webbrowser or the ozeki chat client.");
				CallOnAuthenticationResult(ret);
				return false;
			}

			if (OzFeatureP2P.Config.ChatLoginMode == OzConf_P2P.OzChatLoginMode.Local && session.IsLocalClient == false) {
				ret = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, "Chat user logins are not allowed from remote browsers.");
				CallOnAuthenticationResult(ret);
				return false;
			}


			ret = null;
			return true;
		}


		/// <summary> </summary>
		protected string determineDomain(OzAuthenticationRequest request) {
			
			OzHttpSession session = request.StateObject as OzHttpSession;
			// Without an HTTP session, "localhost" is returned and nothing is stored.
			if (session == null) return "localhost";
			string domain = request.Domain;

			// Null, empty or "localhost" becomes "localhost" and is saved on the session; any
			// other domain is returned without changing the session.
			if (string.IsNullOrEmpty(domain) || domain == "localhost") {
				domain = "localhost";
				session.Domain = domain;
				OzHttpSessionManager.Instance.UpdateItem(session);
			}

			return domain;
		}

		/// <summary> </summary>
		protected void registerSessionForResponse(OzAuthenticationRequest request, string usernameAtDomain) {
			// Must use the same format as account.NameAtDomain, which loginResult uses to find the
			// request.
			string key = usernameAtDomain;

			//only allow one request so domain server can respond really fast
			if (stateObjects.ContainsKey(key)) {
				object removedObj;
				// A newer request for the same user replaces the older one, so the older one never
				// receives a result.
				stateObjects.TryRemove(key, out removedObj);
			}
			stateObjects.TryAdd(key, request);
		}

		/// <summary> </summary>
		protected void reportPendingState(OzAuthenticationRequest request, out OzAuthenticationResult ret) {
			ret = new OzAuthenticationResult(this, request, OzAuthenticationStatus.Pending, "");
			CallOnAuthenticationResult(ret);
		}
		
		/// <summary> </summary>
		void loginResult(OzChatAccount account, bool IsSuccess, string errorMessage) {
			string key = account.NameAtDomain;
			object reqObj = null;
			
			//check if this is a request that was cancelled.
			if (!this.stateObjects.TryRemove(key, out reqObj)) {
				return;
			}
			
			OzAuthenticationRequest req = (OzAuthenticationRequest)reqObj;

			//if the correct nickname arrived, update the request
			if (!string.IsNullOrEmpty(account.NickName)) {
				req.UserNickname = account.NickName;
			}

			// logLoginResponse and handleSuccessfulLogin are empty hooks for derived classes;
			// success is handled before its result is reported.
			this.logLoginResponse(req, IsSuccess, errorMessage);

			OzAuthenticationResult ret;
			if (IsSuccess) {
				ret = new OzAuthenticationResult(this, req, OzAuthenticationStatus.UserSuccessfullyLoggedIn, errorMessage);
				handleSuccessfulLogin(account, req);
			}
			else {
				ret = new OzAuthenticationResult(this, req, OzAuthenticationStatus.UserLogonFailed, errorMessage);
				CallOnLoginProgress(req, "Login failed: " + errorMessage);
				CallOnAuthenticationResult(ret);
			}

			CallOnAuthenticationResult(ret);
		}

		/// <summary> </summary>
		virtual protected void logLoginResponse(OzAuthenticationRequest session, bool success, string error) {
		}

		/// <summary> </summary>
		virtual protected void handleSuccessfulLogin(OzChatAccount account, OzAuthenticationRequest req) {
		}

		/// <summary> </summary>
		protected OzAuthenticationProviderP2P() : base() {
			// OnDeserialized calls setupGroups as well, because deserialized objects skip this
			// constructor.
			setupGroups();
		}

		/// <summary> </summary>
		protected override void OnDeserialized() {
			base.OnDeserialized();
			setupGroups();
		}
	
	}

}
