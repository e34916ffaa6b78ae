/*
 * Authenticates users against local connection objects, checking an API key when the request has
 * one and the password otherwise. Both paths look up a connection by name in the connection
 * manager. They accept it only if it is an OzC_ServiceUser or assignable to a type added through
 * RegisterType. They then verify the matching power on its power host. Every outcome is reported
 * through CallOnAuthenticationResult before it is returned. InstallIfNotInstalled adds one
 * protected provider when the manager holds none of this type.
 */
using Ozeki.Libs.Rex;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
	[DataContract (Name = "OzStoredUserInfo", Namespace = "Ozeki")]
	class OzStoredUserInfo : OzManagedItem
	{
		[DataMember]
		public string Username;
		[DataMember]
		public string Passwordhash;
	}

	/// <summary>
	/// This authentication login can authentication users against credentials stored
	/// in the OzC_ServiceUser objects.
	/// <seealso cref="OzC_ServiceUser"/>
	/// </summary>
	[OzA_NiceTypeName ("Network service authentication", ShortName = "Service")]
	[OzA_Description ("Users are authenticated by a local network service such as SMPP, UCP, HTTP API, etc.")]
	[DataContract(Name = "OzAuthenticationProviderNetworkUser", Namespace = "Ozeki")]
	public class OzAuthenticationProviderNetworkUser : OzAuthenticationProvider
	{
		/// <summary>
		/// Used internally for allowing 3rd party extensions of <seealso cref="OzC_ServiceUser">OzC_ServiceUser</seealso>
		/// to be used.
		/// </summary>
		/// <param name="t">Type to be registered</param>
		public static void RegisterType (Type t)
		{
			// The list is created on first registration, and registering a type that is already
			// present does nothing.
			if (_supportedTypes == null) {
				_supportedTypes = new List<Type> ();
			}
			lock (_supportedTypes) {
				if (_supportedTypes.Contains (t)) {
					return;
				}
				_supportedTypes.Add (t);
			}
		}
		public OzAuthenticationProviderNetworkUser () : base ()
		{
			Init ();
		}

		private void Init ()
		{
			Name = "Network users";
		}

		/// <summary>
		/// Extra connection types accepted besides OzC_ServiceUser. It stays null until
		/// RegisterType is first called and is shared by every provider instance.
		/// </summary>
		static List<Type> _supportedTypes;

		protected override OzAuthenticationResult DoAuthenticate (OzAuthenticationRequest request)
		{
			// A non-empty API key takes precedence, so the password is ignored when both are
			// present.
			if (!string.IsNullOrEmpty (request.ApiKey)) {
				return doAuthenticateUsingApiKey (request);
			}
			return doAuthenticateUsingPassword (request);
		}

		OzAuthenticationResult doAuthenticateUsingApiKey (OzAuthenticationRequest request)
		{
			string username;
			// The connection id is taken from the key itself; if that fails, the request is
			// rejected as a logon failure before any lookup.
			if (!OzPowerApiKey.TryGetConnectionId (request.ApiKey, out username)) {
				OzAuthenticationResult rresult = new OzAuthenticationResult (this, request, OzAuthenticationStatus.UserLogonFailed, "Invalid API key");
				CallOnAuthenticationResult (rresult);
				return rresult;
			}
			var u = OzConnectionManager.Instance [username];
			// A connection of an unsupported type is treated the same as a missing one and yields
			// UserNotFound.
			if (!isSupportedType (u)) {
				u = null;
			}
			if (u == null) {
				OzAuthenticationResult rresult = new OzAuthenticationResult (this, request, OzAuthenticationStatus.UserNotFound, "User '" + username + "' not found");
				CallOnAuthenticationResult (rresult);
				return rresult;
			}
			if (!u.PowerHost.HasPower<OzPowerApiKey> ()) {
				OzAuthenticationResult rresult = new OzAuthenticationResult (this, request, OzAuthenticationStatus.UserLogonFailed, "No API key power is configured for " + username);
				CallOnAuthenticationResult (rresult);
				return rresult;
			}
			// Finding the user through the key is not enough; the key must also pass that user's
			// own API key power.
			if (u.PowerHost.GetPower<OzPowerApiKey> ().Verify (request.ApiKey)) {
				OzAuthenticationResult rresult = new OzAuthenticationResult (this, request, OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");
				CallOnAuthenticationResult (rresult);
				return rresult;
			}
			OzAuthenticationResult rresult_ = new OzAuthenticationResult (this, request, OzAuthenticationStatus.UserLogonFailed, "Invalid API key");
			CallOnAuthenticationResult (rresult_);
			return rresult_;
		}

		OzAuthenticationResult doAuthenticateUsingPassword (OzAuthenticationRequest request)
		{
			string username;
			string domain;
			string station;
			// The login name is split into user, domain and station; the station is not used
			// further.
			CyneTraStrings.GetUsernameAndDomainAndStation (request.Username, out username, out domain, out station);
			if (string.IsNullOrEmpty (domain)) {
				// With no domain, the lookup id becomes name@localhost, so "alice" is looked up as
				// "alice@localhost".
				domain = "localhost";
			}
			string uid = username + "@" + domain;
			var u = OzConnectionManager.Instance [uid];
			if (!isSupportedType (u)) {
				u = null;
			}
			if (u == null) {
				// Failure messages show the username as the client sent it, not the built lookup
				// id.
				OzAuthenticationResult rresult = new OzAuthenticationResult (this, request, OzAuthenticationStatus.UserNotFound, "User '" + request.Username + "' not found");
				CallOnAuthenticationResult (rresult);
				return rresult;
			}
			if (!u.PowerHost.HasPower<OzPowerPassword> ()) {
				OzAuthenticationResult rresult = new OzAuthenticationResult (this, request, OzAuthenticationStatus.UserLogonFailed, "No password power is configured for " + request.Username);
				CallOnAuthenticationResult (rresult);
				return rresult;
			}
			if (u.PowerHost.GetPower<OzPowerPassword> ().IsPasswordMatch (request.Password)) {
				OzAuthenticationResult rresult = new OzAuthenticationResult (this, request, OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");
				CallOnAuthenticationResult (rresult);
				return rresult;
			}
			OzAuthenticationResult rresult_ = new OzAuthenticationResult (this, request, OzAuthenticationStatus.UserLogonFailed, "Invalid username or password");
			CallOnAuthenticationResult (rresult_);
			return rresult_;

		}

		public static void InstallIfNotInstalled ()
		{
			var lst = OzAuthenticationProviderManager.Instance.Select ().Where (x => x is OzAuthenticationProviderNetworkUser);
			// It installs only when no provider of this type exists, so repeated calls add at most
			// one.
			if (lst.Length < 1) {
				OzAuthenticationProviderManager.Instance.AddProtectedType (new OzAuthenticationProviderNetworkUser ());
			}
		}

		private bool isSupportedType (OzC c)
		{
			if (c == null)
				return false;
			// OzC_ServiceUser and its subclasses are accepted without consulting the registered
			// list.
			if (c is OzC_ServiceUser) {
				return true;
			}
			if (_supportedTypes == null) {
				return false;
			}
			lock (_supportedTypes) {
				var intf = c.GetType ();
				foreach (Type t in _supportedTypes) {
					// A registered base class or interface accepts any connection type derived
					// from it or implementing it.
					if (t.IsAssignableFrom (intf)) {
						return true;
					}
				}
			}
			return false;
		}

		public override string ToString ()
		{
			return "Network user authentication";
		}
	}
}
