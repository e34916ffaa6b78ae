/*
 * Authenticates users against a directory. On Windows it validates the credentials through a
 * PrincipalContext; on other systems it calls doAuthenticateProtocols. When group membership is
 * required, the group is the common name taken from Container, and the user is checked in several
 * ways in turn: direct membership, a scan of the group's members, and finally a comparison of the
 * user's parent container. A successful check can attach a "SenderID" tag read from a directory
 * attribute. Each path in DoAuthenticate passes its result to CallOnAuthenticationResult before
 * returning it.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// LDAP authentication provider
	/// </summary>
	[OzA_Description("Users are authenticated using the LDAP protocol. This makes it possible to use Microsoft Active Directory for authentication.")]
	[OzA_NiceTypeName("LDAP Authentication", ShortName = "LDAP")]
	[OzA_Icon("OzAddressBook_LDAP.svg", Mini16x16 = "OzAddressBook_LDAPMini.svg")]
	[DataContract(Name = "OzAuthenticationProviderLDAP", Namespace = "Ozeki")]
	public partial class OzAuthenticationProviderLDAP : OzAuthenticationProvider
	{
		/// <summary>
		/// LDAP server to use for authentication
		/// </summary>
		[DataMember]
		[OzA_Validator(typeof(OzValidator_IpPlusPort))]
		[OzA_Form("LDAP server", Label = "LDAP server", GroupBox = "Connection settings", TabPage = "General", Order = 1, InitParameters = new object[] { "LDAP Server", "localhost:389", "localhost:389" })]
		public string LDAPserver { get; set; }

		/// <summary>
		/// These credentials open the domain context that validates the logging-in user; they are
		/// not the credentials of that user.
		/// </summary>
		[DataMember]
		[OzA_Form("User DN or username", Label = "Username or DN", GroupBox = "Connection settings", TabPage = "General", Order = 550, InitParameters = new object[] { "Username or DN", "", "User" }, Popup = "The search query will be initiated using this user. If not specified, the search will be anonymous.")]
		public string User { get; set; }

		[DataMember]
		[OzA_Form("Password", Type = typeof(OzGPC_PasswordBoxSimple), Label = "Password", GroupBox = "Connection settings", TabPage = "General", Order = 550, CSSStyle = "width: 100%")]
		public string Password { get; set; }

		/// <summary>
		/// Container where to check Users within
		/// </summary>
		[DataMember]
		[OzA_Form("Container", Label = "Container", LabelPosition = OzA.LabelPosition.None, Type = typeof(OzGPC_TextArea), GroupBox = "Container options", TabPage = "General", Order = 3, InitParameters = new object[] { "Container", "", "OU=MyOrg,DC=domain,DC=com", 2, 1, 340, false }, Description = "The container on the store to use as the root of the context.")]
		public string Container { get; set; }

		/// <summary>
		/// Require the user to be member of the container `Group` group
		/// </summary>
		[DataMember]
		[OzA_Form("RequireGM", Label = "", LabelPosition = OzA.LabelPosition.None, After = "Require group membership", Type = typeof(OzGPC_CheckBox), GroupBox = "Container options", TabPage = "General", Order = 4)]
		public bool RequireGroupMembership { get; set; }

		/// <summary>
		/// Field name of which contains the name of the user
		/// </summary>
		[DataMember]
		[OzA_Form("LoginFieldName", Label = "User name in field", Type = typeof(OzGPC_TextBox), GroupBox = "Container options", TabPage = "General", Order = 5)]
		public string LoginFieldName { get; set; }

		/// <summary>
		/// Use the telephone number in the LDAP directory entry of the current user as the senderId
		/// </summary>
		[DataMember]
		[OzA_Form("UseTelephoneNumberAsSenderID", Label = "", LabelPosition = OzA.LabelPosition.None, Description = "You can use the telephone number in the LDAP directory entry as the Sender ID", After = "Use LDAP telephone number as Sender ID", Type = typeof(OzGPC_CheckBox), GroupBox = "Telephone number", TabPage = "General", Order = 6)]
		public bool UseTelephoneNumberAsSenderID { get; set; }

		/// <summary>
		/// The field name of the LDAP directory entry which contains the telephone number
		/// </summary>
		[DataMember]
		[OzA_Form("UseTelephoneNumberFieldName", Label = "Field name", Type = typeof(OzGPC_TextBox), GroupBox = "Telephone number", TabPage = "General", Order = 7)]
		public string TelephoneNumberFieldName { get; set; }

		public OzAuthenticationProviderLDAP()
		{
			LDAPserver = String.Empty;
			Container = String.Empty;
			Name = ToString();
		}

		/// <summary>
		/// Returns the text after "CN=" in the first comma-separated part that starts with it. For
		/// example, "CN=Sales,OU=Groups,DC=domain,DC=com" gives "Sales". A value with no comma, or
		/// with no CN part such as "OU=MyOrg,DC=domain,DC=com", is returned whole. The match is
		/// case-sensitive and parts are not trimmed.
		/// </summary>
		private string getCommonName(string ldapContainerName)
		{
			if (!ldapContainerName.Contains(","))
				return ldapContainerName;
			string[] dn = ldapContainerName.Split(new char[] { ',' });
			foreach (string value in dn)
			{
				if (value.StartsWith("CN="))
				{
					return value.Substring(3);
				}
			}

			return ldapContainerName;
		}

		/// <summary>
		/// Authentication a request
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		protected override OzAuthenticationResult DoAuthenticate(OzAuthenticationRequest request)
		{
			if (!OperatingSystem.IsWindows()) return doAuthenticateProtocols(request);
			try
			{

				// The context is rooted at Container on the configured server and is disposed when
				// the using block ends.
				using (PrincipalContext searchDomain = new PrincipalContext(ContextType.Domain, LDAPserver, Container, User, Password))
				{
					string userId = CyneTraStrings.GetUsername(request.Username);
					string userPassword = request.Password;

					// A single dictionary is shared by every loadTags call in this request, so the
					// first "SenderID" stored wins.
					Dictionary<string, string> tags = new Dictionary<string, string>();

					// Wrong credentials end the request here with UserLogonFailed and an empty
					// message.
					if (!searchDomain.ValidateCredentials(userId, userPassword))
					{
						var credentialsRejectedResult = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, "");
						CallOnAuthenticationResult(credentialsRejectedResult);
						return credentialsRejectedResult;
					}

					// If we dont need to check use has container permissions then return positive value

					if (!RequireGroupMembership)
					{
						// Without the group requirement, success is returned with no tags, so no
						// SenderID lookup happens on this path.
						var authenticationSecessfulResult = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");
						CallOnAuthenticationResult(authenticationSecessfulResult);
						return authenticationSecessfulResult;
					}

					string groupName = getCommonName(Container);

					// We need to get user profile and group profile to check if user is in the group or not
					UserPrincipal user = UserPrincipal.FindByIdentity(searchDomain, IdentityType.SamAccountName, userId);

					if (user == null)
						user = UserPrincipal.FindByIdentity(searchDomain, IdentityType.Name, userId);

					GroupPrincipal group = GroupPrincipal.FindByIdentity(searchDomain, IdentityType.Name, groupName);

					if (user != null && group != null && user.IsMemberOf(group))
					{

						var authenticationSecessfulResult = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");

						// The user's entry is read before the group's. loadTags keeps an existing
						// "SenderID", so the group's number is used only when the user has none.
						// Tags are attached if either lookup succeeded.
						if (UseTelephoneNumberAsSenderID && loadTags(searchDomain, user, tags))
						{
							authenticationSecessfulResult.Tags = tags;
						}

						if (UseTelephoneNumberAsSenderID && loadTags(searchDomain, group, tags))
						{
							authenticationSecessfulResult.Tags = tags;
						}
						CallOnAuthenticationResult(authenticationSecessfulResult);
						return authenticationSecessfulResult;
					}


					// Quick check enumerate user principals within group
					if (group != null)
					{


						// The first member that matches by Name, by the user part of its
						// SamAccountName, or by the LoginFieldName attribute succeeds. Each
						// comparison is exact and case-sensitive.
						foreach (Principal principal in group.Members)
						{
							var principalName = principal.Name;

							if (principalName == userId)
							{
								var authenticationSecessfulResult = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");

								if (UseTelephoneNumberAsSenderID && loadTags(searchDomain, principal, tags))
								{
									authenticationSecessfulResult.Tags = tags;
								}

								if (UseTelephoneNumberAsSenderID && loadTags(searchDomain, group, tags))
								{
									authenticationSecessfulResult.Tags = tags;
								}

								CallOnAuthenticationResult(authenticationSecessfulResult);
								return authenticationSecessfulResult;
							}


							if (!string.IsNullOrEmpty(principal.SamAccountName))
							{
								principalName = CyneTraStrings.GetUsername(principal.SamAccountName);

								if (principalName == userId)
								{
									var authenticationSecessfulResult = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");

									if (UseTelephoneNumberAsSenderID && loadTags(searchDomain, principal, tags))
									{
										authenticationSecessfulResult.Tags = tags;
									}

									if (UseTelephoneNumberAsSenderID && loadTags(searchDomain, group, tags))
									{
										authenticationSecessfulResult.Tags = tags;
									}

									CallOnAuthenticationResult(authenticationSecessfulResult);
									return authenticationSecessfulResult;
								}
							}


							if (GetProperty(searchDomain, principal, LoginFieldName, out principalName) && principalName == userId)
							{
								var authenticationSecessfulResult = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");

								if (UseTelephoneNumberAsSenderID && loadTags(searchDomain, principal, tags))
								{
									authenticationSecessfulResult.Tags = tags;
								}

								if (UseTelephoneNumberAsSenderID && loadTags(searchDomain, group, tags))
								{
									authenticationSecessfulResult.Tags = tags;
								}

								CallOnAuthenticationResult(authenticationSecessfulResult);
								return authenticationSecessfulResult;
							}
						}
					}

					// Last resort: succeed when the parent container of the user equals Container,
					// ignoring case. It searches with userId.
					using (PrincipalSearcher searcher = new PrincipalSearcher(new UserPrincipal(searchDomain)))
					{
						// The search is by account name only. If no user is found, the exception
						// is caught below and the request fails with the message "User not
						// found.".
						searcher.QueryFilter.SamAccountName = userId;

						var user1 = searcher.FindOne();

						if (user1 == null)
							throw new Exception("User not found.");

						// The user's parent container is compared with Container, ignoring case.
						// For example, the DN "CN=User1,OU=MyOrg,DC=domain,DC=com" yields
						// "OU=MyOrg,DC=domain,DC=com".
						string tmpGroup = GetContainer(user1.DistinguishedName);
						if (tmpGroup.ToUpperInvariant() == Container.ToUpperInvariant())
						{
							var authenticationSecessfulResult = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");
							CallOnAuthenticationResult(authenticationSecessfulResult);
							return authenticationSecessfulResult;
						}
					}

					var authenticationUnsecessfulResult = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, "");
					CallOnAuthenticationResult(authenticationUnsecessfulResult);
					return authenticationUnsecessfulResult;
				}
			}
			catch (DirectoryServicesCOMException exc)
			{
				var authenticationUnsecessfulResult = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, exc.Message);
				CallOnAuthenticationResult(authenticationUnsecessfulResult);
				return authenticationUnsecessfulResult;
			}
			catch (Exception exc)
			{
				var authenticationUnsecessfulResult = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, exc.Message);
				CallOnAuthenticationResult(authenticationUnsecessfulResult);
				return authenticationUnsecessfulResult;
			}
		}

		/// <summary>
		/// Returns false when the TelephoneNumberFieldName attribute is missing or empty. Otherwise
		/// it adds "SenderID" only if the key is absent and returns true even when an earlier value
		/// was kept.
		/// </summary>
		private bool loadTags(PrincipalContext context, Principal user, Dictionary<string, string> tags)
		{
			string telephoneNumber;

			if (tags == null) tags = new Dictionary<string, string>();

			var result = this.GetProperty(context, user, TelephoneNumberFieldName, out telephoneNumber);

			if (!result) return false;

			if (!tags.ContainsKey("SenderID"))
			{
				tags.Add("SenderID", telephoneNumber);
			}

			return true;
		}

		/// <summary>
		/// Reads any named attribute, not only phone numbers, since the login-name check uses it as
		/// well. It returns false for a null user or context, a missing entry or attribute, an
		/// empty value, or any exception, and it returns true only with a non-empty string in the
		/// out parameter.
		/// </summary>
		public bool GetProperty(PrincipalContext context, Principal user, string propertyName, out string telephoneNumber)
		{

			telephoneNumber = null;

			if (user == null) return false;

			if (context == null) return false;

			try
			{

				// The underlying DirectoryEntry is disposed when the using block ends.
				using (DirectoryEntry de = user.GetUnderlyingObject() as DirectoryEntry)
				{
					if (de != null)
						if (de.Properties.Contains(propertyName))
						{
							telephoneNumber = de.Properties[propertyName].Value.ToString();
							if (string.IsNullOrEmpty(telephoneNumber))
								return false;
							else
								return true;
						};
				}

				return false;
			}
			catch
			{
				return false;
			}

		}

		/// <summary>
		/// Returns everything after the first unescaped comma of a DN, or "" if there is none. A
		/// backslash skips the next character, so "CN=Sales\, East,OU=Staff,DC=domain,DC=com" gives
		/// "OU=Staff,DC=domain,DC=com".
		/// </summary>
		private static string GetContainer(string name)
		{
			int i = -1;
			for (int j = 0; j < name.Length; j++)
			{
				if (name[j] == '\\')
					j++;
				else if (name[j] == ',')
				{
					i = j;
					break;
				}
			}
			if (i == -1)
				return "";
			return name.Substring(i + 1);
		}

		public override string ToString()
		{
			// This text becomes the default Name in the constructor.
			return "LDAP authentication provider at LDAP://" + LDAPserver + "/" + Container;
		}

		/// <summary>
		/// Fills in default attribute names on both new and loaded instances when they are empty,
		/// before the base initialization runs.
		/// </summary>
		protected override void InitLoadedOrCreated(OzCreateAction createAction)
		{
			if (String.IsNullOrEmpty(TelephoneNumberFieldName))
			{
				TelephoneNumberFieldName = "telephoneNumber";
			}
			if (String.IsNullOrEmpty(LoginFieldName))
			{
				LoginFieldName = "sAMAccountName";
			}

			base.InitLoadedOrCreated(createAction);
		}

	}
}
