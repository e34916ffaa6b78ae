/*
 * Wires authentication into the program. Initialization renames legacy stored-user files, starts
 * logging, creates the user group and user managers, and loads the login policy config. The
 * feature then adds login pages open to guests to the site map and registers the HTTP and RADIUS
 * provider types. After a provider accepts a login, processSuccessfulGuiLogin resolves or creates
 * the user, applies the result's tags and the provider's groups, binds the user to the HTTP
 * session and raises OnLogin. While the feature is running, a one-minute background check logs out
 * sessions idle longer than the configured timeout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ozeki
{
	[OzA_NiceTypeName("Authentication")]
	public class OzFeatureAuthentication : OzFeature
	{
		// Instance properties
		public OzLoginPolicy LoginPolicy;

		public OzConf_LoginSessions ConfLoginSessions;

		#region Data stored in data directory
		public static string DataAuthDir			=> Path.Combine(ZenbeNex.DataDir, PageName_Authentication);
		#endregion

		public const string PageName_Expired = "Expired";
		public const string PageName_License = "License";
		public const string PageName_Login = "Login";
		public const string PageName_NotAvailable = "NotAvailable";

		public const string PageName_Authentication = "Authentication";
		public const string PageName_AuthenticationProviders = "Authentication providers";
		public const string PageName_AuthenticationProviders_URLencoded = "Authentication+providers";

		public const string PageName_Users = "Users";
		public const string PageName_UserGroups = "User groups";

		public System.Type LoginPageType;

		private static List<Type> _allowedAuthenticationProviders;

		/// <summary>
		/// Seeds the list with the basic provider on first use and returns a copy, so callers
		/// cannot change the shared list through the result.
		/// </summary>
		public static List<Type> AllowedAuthenticationProviders
		{
			get
			{
				createDefaultAllowedAuthProviderList();
				return _allowedAuthenticationProviders.ToList();
			}
		}

		/// <summary>
		/// A type already in the list is skipped, so repeated registration leaves one entry per
		/// type.
		/// </summary>
		public static void AddAuthenticationProviderType(Type t)
		{
			createDefaultAllowedAuthProviderList();

			foreach (var aapt in _allowedAuthenticationProviders)
			{
				if (aapt == t) return;
			}
			_allowedAuthenticationProviders.Add(t);
		}

		private static void createDefaultAllowedAuthProviderList()
		{
			if (_allowedAuthenticationProviders == null)
			{
				_allowedAuthenticationProviders = new List<Type> { typeof (OzAuthenticationProviderBasic) };
			}
		}

		/// <summary>
		/// Runs from the constructor, before DoInitialize.
		/// </summary>
		private void Setup()
		{
			LoginPolicy = ProgramSettings.LoginPolicy;

			LoginPageType = typeof(Page_SystemLogin);
		}

		/// <summary>
		/// The file upgrade runs first. Creating the user manager also creates the default admin
		/// and guest users.
		/// </summary>
		protected override void DoInitialize()
		{
			OzFeatureVersionUpgrade.Instance.RunUpgrade(
				new Version(10, 3, 168),
				"Authentication/Authentication providers/HTTP/", 	// Reason - location
				upgradeTo10_3_168);

			setupLoggin();
			OzUserGroupManager.CreateInstance();
			OzUserManager.CreateInstance();

			bool created;
			ConfLoginSessions = OzConfigManager.Instance.Select<OzConf_LoginSessions>(OzConf_LoginSessions.ConfigID, out created);
		}

		/// <summary>
		/// In each subdirectory of the old HTTP provider folder, inserts the hardware-id hash into
		/// stored-user file names. Example: "StoredUser__alice.dat" becomes
		/// "StoredUser_&lt;hash&gt;__alice.dat" in the same folder. Any existing file with the new
		/// name is overwritten. Empty subdirectories are skipped without logging.
		/// </summary>
		private void upgradeTo10_3_168(OzLogSource logSource)
		{
			var dir_PrevVersion = Path.Combine(
										ZenbeNex.DataDir,
										PageName_Authentication,
										"Authentication_providers",
										"HTTP");

			if (!Directory.Exists(dir_PrevVersion)) return;

			var subDirs = Directory.GetDirectories(dir_PrevVersion);
			if (subDirs.Length == 0) return;
			foreach (var subDir in subDirs)
			{
				var files = Directory.GetFiles(subDir);
				if (files.Length == 0) continue;

				OzLogger.Log(logSource, LogLevel.Info, "Working dir: " + subDir); 

				foreach (var file in files)
				{
					var fileName = Path.GetFileNameWithoutExtension(file);

					if (fileName.StartsWith("StoredUser__"))
					{
						var newFileName = 
							$"StoredUser_{ZaltaVel.FileHashFromHardwareId}__{fileName.Substring("StoredUser__".Length)}{Path.GetExtension(file)}";
						var newFilePath = Path.Combine(subDir, newFileName);
						File.Move(file, newFilePath, true);
						OzLogger.Log(logSource, LogLevel.Info, "File renamed: " + file.Substring(subDir.Length) + " --> " + newFilePath.Substring(subDir.Length));
					}
				}
			}
		}

		#region Sitemap
		protected override void DoAddSitemapNodes()
		{
			addLoginPage();
			addNotAvailablePage();
			addChangePasswordPage();

			AddUserGroupsToSitemap();
			OzSiteMap.Instance.AddDetailsPage<OzUser>(typeof(Page_Details<OzUser>), addToNavigation: true);
		}

		private void addLoginPage()
		{
			OzGSN gsn = OzSiteMap.Instance.AddChildLayoutType(PageName_Login, this.LoginPageType, OzSessionType.SessionBased);
			AllowGuestAccess(gsn);
		}

		private void addNotAvailablePage()
		{
			var gsn = OzSiteMap.Instance.AddChildLayoutType(PageName_NotAvailable, typeof(Page_NotAvailable), OzSessionType.SessionBased);
			AllowGuestAccess(gsn);
		}

		/// <summary>
		/// Checks by group ID before adding, so calling this again on the same node adds no
		/// duplicate Guests or SystemUsers entries.
		/// </summary>
		public void AllowGuestAccess(OzGSN gsn)
		{
			if (!gsn.AllowedUserGroups.ContainsKey(OzUserGroupManager.Instance.GroupGuests.ID))
				gsn.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupGuests);
			if (!gsn.AllowedUserGroups.ContainsKey(OzUserGroupManager.Instance.GroupSystemUsers.ID))
				gsn.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupSystemUsers);
		}

		private void addChangePasswordPage()
		{
		}

		private void AddUserGroupsToSitemap()
		{
			if (!OzSiteMap.Instance.AllowedUserGroups.ContainsKey(OzUserGroupManager.Instance.GroupSystemUsers.ID))
				OzSiteMap.Instance.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupSystemUsers);
		}
		#endregion
		#region Stored Users

		/// <summary>
		/// Only the HTTP and RADIUS providers are offered in the type selector; the basic provider
		/// comes from the allowed and default provider lists instead.
		/// </summary>
		protected override void DoRegisterTypes()
		{
			var entityDescription = OzEntityDescription.Create(typeof (OzAuthenticationProvider));
			entityDescription.TypeSelector = typeof(OzGPC_TypeSelector_Authentication);
			OzTypeSelector_Reg<OzAuthenticationProvider>.RegisterType(typeof(OzAuthenticationProviderHTTP));
			OzTypeSelector_Reg<OzAuthenticationProvider>.RegisterType(typeof(OzAuthenticationProviderRADIUS));
		}
		#endregion

		#region Authentication API
		public void Authenticate(OzAuthenticationProvider provider, OzAuthenticationRequestSynchronized request)
		{
			request.Result = provider.Authenticate(request.Request);
		}

		/// <summary>
		/// Order matters here. The provider is recorded on the session before the user is resolved.
		/// Then session.UserID is set before findUserC and UpdateItem, and OnLogin is raised only
		/// after the session is saved. An empty password in the request leaves the user's stored
		/// password unchanged.
		/// </summary>
		public void processSuccessfulGuiLogin(string userID, OzHttpSession session, OzAuthenticationProvider provider, OzAuthenticationResult Result)
		{
			OzLogger.Log(this.LogSource, LogLevel.Info, $"Successful GUI login. User: '{userID}'. From: {session.RemoteNetworkId}. Provider: {provider}");
			session.AuthenticatedBy = provider.ID;

			OzC c = findOrCreateC_and_AssignAuthProviderGroups(userID, provider, session, Result);

			if (c as OzUser != null)
			{
				if (!string.IsNullOrEmpty(Result.Request.Password))
				{
					(c as OzUser).PasswordPlain = Result.Request.Password;
				}	
			}

			session.UserID = c.ID;

			bool created;
			OzHttpSessionManager.Instance.findUserC(session, out created);
			OzHttpSessionManager.Instance.UpdateItem(session);
			CallOnLogin(session);
			if (c.Domain == "localhost")
			{
				c.ConnectionStateInfo = "Connected";
			}
		}

		/// <summary>
		/// A bare name such as "alice" becomes "alice@localhost" before lookup. The user is found
		/// or created, gets its full name from the request nickname on every login, receives tags
		/// and groups, and is then saved with MasterUpdate.
		/// </summary>
		private OzC findOrCreateC_and_AssignAuthProviderGroups(
			string username_at_domain,
			OzAuthenticationProvider authProvider,
			OzHttpSession session, OzAuthenticationResult result)
		{
			if (!username_at_domain.Contains("@"))
				username_at_domain += "@localhost";

			OzC c = findLocalCWithUserID(username_at_domain);
			if (c is OzUser) ((OzUser)c).FullName = result.Request.UserNickname;

			processAuthResultTags(c, result);
			
			assignGroupsToUser(c, authProvider);
			OzConnectionManager.Instance.MasterUpdate(c, false);

			OzLogger.Log(c.LogSource, LogLevel.Info, $"Successfull login using {authProvider}.");
			return c;
		}

		/// <summary>
		/// Only the "SenderID" tag is used. An empty value changes nothing. Otherwise the sender-ID
		/// power is created if missing, its from-address replacement is set, and the power data is
		/// saved.
		/// </summary>
		private void processAuthResultTags(OzC c, OzAuthenticationResult result)
		{
			if (result.Tags == null) return;

			if (result.Tags.ContainsKey("SenderID"))
			{
				var senderID = result.Tags["SenderID"];
				if (string.IsNullOrEmpty(senderID)) return;

				if (!c.PowerHost.HasPower(typeof (OzPowerSenderID)))
				{
					c.PowerHost.CreatePower(typeof(OzPowerSenderID));
				}

				c.PowerHost.GetPower<OzPowerSenderID>().Conf_FromAddressToEngine.ReplaceFromAddress = senderID;
				c.PowerHost.SavePowerData();
			}
		}

		#region C userTime from name

		private static OzC findLocalCWithUserID(string userID)
		{
			// Find existing local user
			OzC c = OzConnectionManager.Instance[userID];
			if (c != null)	return c;

			// Create new local user
			return OzUserManager.Instance.CreateUser(userID);
		}
		#endregion

		/// <summary>
		/// Groups are only added, never removed, and a user without the group-member power gets
		/// none.
		/// </summary>
		private void assignGroupsToUser(OzC usr, OzAuthenticationProvider authProvider)
		{
			if (!usr.PowerHost.HasPower<OzPowerGroupMember>()) return;

			var powerGM = usr.PowerHost.GetPower<OzPowerGroupMember>();
			foreach (var group in authProvider.Groups.Select().Query())
			{
				if (!powerGM.MemberOf(group.ID))
				{
					OzLogger.Log(usr.LogSource, LogLevel.Info, "User assigned to group " + group.ID + " by auth provider.");
					powerGM.Add(group.ID);
				}
			}
		}

		#endregion
		#region Control manager mechanism
		/// <summary>
		/// The lazy default yields a list holding only the basic provider. Assigning null restores
		/// that default on the next read.
		/// </summary>
		public static Func<List<Type>> DefaultProviders
		{
			get
			{
				return _defaultProviders ?? (_defaultProviders = getDefaultProviders);
			}
			set
			{
				_defaultProviders = value;
			}
		}

		private static Func<List<Type>> _defaultProviders;

		private static List<Type> getDefaultProviders() => new List<Type> { typeof(OzAuthenticationProviderBasic) };
		#endregion
		#region Dependency mechanism

		protected override OzFeature[] DoGetDependencies()
		{
			return new OzFeature[] { OzFeatureLogging.Instance };
		}
		#endregion
		#region Events
		public event EventHandler<OzEventArgs<OzHttpSession>> OnLogin;
		public void CallOnLogin(OzHttpSession session) => OnLogin.Raise(this, new OzEventArgs<OzHttpSession>(session));
		
		public event EventHandler<OzEventArgs<OzHttpSession>> OnLogout;
		public void CallOnLogout (OzHttpSession session) => OnLogout.Raise(this, new OzEventArgs<OzHttpSession>(session));

		public event EventHandler<OzEventArgs<string>> OnForgetUser;
		/// <summary>
		/// Stored logins are cleared from every HTTP session before OnForgetUser is raised.
		/// </summary>
		public void CallOnForgetStoredUser(string username)
		{
			removeStoredLoginFromSessions(username);
			OnForgetUser.Raise(this, new OzEventArgs<string>(username));
		}

		private void removeStoredLoginFromSessions(string username)
		{
			foreach (var httpSession in OzHttpSessionManager.Instance.Select().Query())
			{
				Page_Login.ForgetStoredUsers(username, httpSession); 
			}
		}
		#endregion
		#region Log
		private void setupLoggin()
		{
			InitLogFile();
			OzLogger.Log(this.LogSource, LogLevel.Info, "-------------- Boot -------------");
			Page_SystemEvents.RegisterLogSource(PageName_Authentication, this.LogSource);
		}
		#endregion

		#region Login provider
		public static OzLoginVersionProvider LoginVersionProvider
		{ 
			get
			{
				return _loginVersionProvider ?? (_loginVersionProvider = defaultLoginVersionProvider);
			}
			set
			{
				_loginVersionProvider = value;
			}
		}
		static OzLoginVersionProvider _loginVersionProvider;
		/// <summary>
		/// Version.ToString(3) keeps major, minor and build, as in "10.3.168".
		/// </summary>
		private static string defaultLoginVersionProvider(OzHttpRequestParams request)
		{
			return OzFeatureMyComputer.MasterVersion.ToString(3);
		}
		#endregion

		#region User sessions
		public static Func<OzHttpRequestParams, IOzLoginPage> LoginFormGPCType;
		#endregion
		#region Session management
		OzHeartBeatEntry _hbeSessionTimeout;

		void setupSessionTimeout()
		{
			_hbeSessionTimeout = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule(
				"OzFeatureAuthentication/SessionTimeout",
				checkSessionTimeout,
				TimeSpan.FromMinutes(1));
		}

		void stopSessionTimeout()
		{
			OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(_hbeSessionTimeout);
		}

		/// <summary>
		/// Returns without checking when timeouts are disabled or shorter than 3 minutes.
		/// </summary>
		void checkSessionTimeout()
		{
			if (!this.ConfLoginSessions.SessionTimeout) return;
			if (this.ConfLoginSessions.SessionTimeoutMinutes < 3) return;

			logoutExpiredSessions();
		}

		void logoutExpiredSessions()
		{
			foreach (var httpSession in OzHttpSessionManager.Instance.Select().Query())
			{
				logoutExpiredSession(httpSession);
			}
		}

		/// <summary>
		/// Example: with a last human visit at 10:00 and a 60-minute timeout, the session is logged
		/// out by the first check at or after 11:00. Equality counts as expired.
		/// </summary>
		private void logoutExpiredSession(OzHttpSession session)
		{
			if (session.LastVisitDateTimeByHuman.AddMinutes(ConfLoginSessions.SessionTimeoutMinutes) > OzDateTime.Now)
				return;

			session.LogoutAndGoToLogin();
		}
		#endregion
		#region Start / Stop
		/// <summary>
		/// The session-timeout schedule is added last, after every provider has started; DoStop
		/// removes it after the providers are stopped.
		/// </summary>
		protected override void DoStart()
		{
			base.DoStart();
			foreach (OzAuthenticationProvider provider in OzAuthenticationProviderManager.Instance.Select().Query())
				provider.Start();

			setupSessionTimeout();
		}
		protected override void DoStop()
		{
			foreach (OzAuthenticationProvider provider in OzAuthenticationProviderManager.Instance.Select().Query())
				provider.Stop();

			base.DoStop();

			stopSessionTimeout();
		}
		#endregion
		#region isAdmin
		/// <summary>
		/// Determines whether administrative rights are granted to the
		/// user specified.
		/// </summary>
		public bool IsAdmin(string userID)
		{
			// Admin rights mean membership in the group with ID "Administrators". A null or empty
			// ID, an unknown user, or a user without the group-member power yields false.
			if (string.IsNullOrEmpty(userID)) return false;
			OzC c = OzConnectionManager.Instance.FindItem(userID);
			if (c == null) return false;
			if (!c.PowerHost.HasPower<OzPowerGroupMember>()) return false;

			OzPowerGroupMember pwrGroupMembership = c.PowerHost.GetPower<OzPowerGroupMember>();

			if (pwrGroupMembership.MemberOf("Administrators")) return true;
			return false;
		}
		#endregion
		#region Singleton stuff
		#region Instance and factory method
		private static readonly object _sync = new object();
		private static OzFeatureAuthentication _instance;
		public static OzFeatureAuthentication Instance
		{
			get
			{
				if (_instance != null) return _instance; 
				lock (_sync)
				{
					if (_instance != null) return _instance;
					_instance = new OzFeatureAuthentication();
				}
				return _instance;
			}
		}
		/// <summary>
		/// Protected constructor; the Instance property creates the single shared object with
		/// double-checked locking.
		/// </summary>
		protected OzFeatureAuthentication() { Setup(); }
		#endregion
		#endregion
	}
}
