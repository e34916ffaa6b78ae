/*
 * Authenticates users against a domain through System.DirectoryServices.AccountManagement.
 * DoAuthenticate opens a domain PrincipalContext with the configured server, container and bind
 * credentials, then validates the supplied password. If group membership is not required, valid
 * credentials are accepted at once. Otherwise it accepts a user in the group named by the
 * container's CN, found by membership or by matching each member's name, account name or
 * configured login field. Failing that, it accepts a user whose entry sits directly in the
 * container. Each outcome, exceptions included, is reported through CallOnAuthenticationResult and
 * returned, and successful group logons can carry the user's or group's telephone field as the
 * SenderID tag.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Authentication provider for LDAP. Tags can be defined by the TelephoneNumberFieldName give the user attribute to map.
    /// </summary>
    [OzA_NiceTypeName("LDAP Authentication", ShortName = "LDAP")]
    [OzA_Description("Users are authenticated using the LDAP protocol. This makes it possible to use Microsoft Active Directory for authentication.")]
    [OzA_Icon("OzAddressBook_LDAP.svg", Mini16x16 = "OzAddressBook_LDAPMini.svg")]
    [DataContract(Name = "OzAuthenticationProviderLDAP", Namespace = "Ozeki")]
    public class OzAuthenticationProviderLDAP : OzAuthenticationProvider
    {
        /// LDAP server
        [DataMember] [OzA_Validator(typeof(OzValidator_IpPlusPort))]
        [OzA_Form("LDAP server", Label = "LDAP server",
            GroupBox = "Connection settings", TabPage = "General",
            Order = 1, InitParameters = new object[] { "LDAP Server", "localhost:389", "localhost:389" })]
        public string LDAPserver { get; set; }

        /// User
        [DataMember]
        [OzA_Form("User DN or username", Label = "Username or DN",
            GroupBox = "Connection settings", TabPage = "General",
            Order = 550, InitParameters = new object[] { "Username or DN", "", "User" },
            Popup = "The search query will be initiated using this user. If not specified, the search will be anonymous.")]
        public string User { get; set; }

        /// Password
        [DataMember]
        [OzA_Form("Password", Type = typeof(OzGPC_PasswordBoxSimple), Label = "Password",
            GroupBox = "Connection settings", TabPage = "General", Order = 550, CSSStyle = "width: 100%")]
        public string Password { get; set; }


        /// Container
        [DataMember]
        [OzA_Form("Container", Label = "Container",
            LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_TextArea),
            GroupBox = "Container options", TabPage = "General",
            Order = 3, InitParameters = new object[] { "Container", "", "OU=MyOrg,DC=domain,DC=com", 2, 1, 340, false },
            Description = "The container on the store to use as the root of the context.")]
        public string Container { get; set; }

        /// RequireGroupMembership
        [DataMember]
        [OzA_Form("RequireGM", Label = "",
            LabelPosition=OzA.LabelPosition.Above, After="Require group membership",
            Type = typeof(OzGPC_CheckBox),
            GroupBox = "Container options", TabPage = "General", Order = 4)]
        public bool RequireGroupMembership { get; set; }

        /// LoginFieldName
        [DataMember]
        [OzA_Form("LoginFieldName", Label = "User name in field", Type = typeof(OzGPC_TextBox),
            GroupBox = "Container options", TabPage = "General", Order = 5)]
        public string LoginFieldName { get; set; }

        /// UseTelephoneNumberAsSenderID
        [DataMember]
        [OzA_Form("UseTelephoneNumberAsSenderID", Label = "",
            LabelPosition = OzA.LabelPosition.Above, Description = "You can use the telephone number in the LDAP directory entry as the Sender ID", After = "Use LDAP telephone number as Sender ID",
            Type = typeof(OzGPC_CheckBox),
            GroupBox = "Telephone number", TabPage = "General", Order = 6)]
        public bool UseTelephoneNumberAsSenderID { get; set; }

        /// UseTelephoneNumberFieldName
        [DataMember]
        [OzA_Form("UseTelephoneNumberFieldName", Label = "Field name",
            Type = typeof(OzGPC_TextBox),
            GroupBox = "Telephone number", TabPage = "General", Order = 7)]
        public string TelephoneNumberFieldName { get; set; }

        public OzAuthenticationProviderLDAP()
        {
            LDAPserver = string.Empty;
            Container = string.Empty;
            Name = ToString();
        }

        /// <summary>
        /// Returns the value of the first comma-separated component that begins exactly with "CN=".
        /// For example, "CN=Staff,OU=MyOrg,DC=domain,DC=com" gives "Staff". A value without a
        /// comma, such as "CN=Staff", is returned unchanged, as is a value with no CN= component.
        /// Matching is case-sensitive, and a space after a comma prevents a match.
        /// </summary>
        private string getCommonName(string ldapContainerName)
        {
            if (!ldapContainerName.Contains(","))
            {
                return ldapContainerName;
            }

            string[] parts = ldapContainerName.Split(',');
            foreach (var part in parts)
            {
                if (part.StartsWith("CN="))
                {
                    return part.Substring(3);
                }
            }

            return ldapContainerName;
        }

        protected override OzAuthenticationResult DoAuthenticate(OzAuthenticationRequest request)
        {
            try
            {
                // The context binds with the configured User and Password; the request's own
                // credentials are checked separately below.
                using (PrincipalContext context = new PrincipalContext(ContextType.Domain,
                                                    LDAPserver,
                                                    Container,
                                                    User, Password))
                {
                    // Normalizes the requested name with CyneTraStrings.GetUsername; every later
                    // comparison uses this normalized form.
                    String username = CyneTraStrings.GetUsername(request.Username);
                    String password = request.Password;
                    var tags = new Dictionary<string, string>();
                        
                    // Validate credentials.
                    if (!context.ValidateCredentials(username, password))
                    {
                        // Wrong password or unknown user: the logon fails with an empty message
                        // and no group lookup takes place.
                        var result = new Ozeki.OzAuthenticationResult(this, request, 
                            OzAuthenticationStatus.UserLogonFailed, "");
                        CallOnAuthenticationResult(result);
                        return result;
                    }

                    // When group membership is not required, valid credentials alone are enough,
                    // and no SenderID tag is loaded on this path.
                    if (!RequireGroupMembership)
                    {
                        var result = new OzAuthenticationResult(this, request,
                            OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");
                        CallOnAuthenticationResult(result);
                        return result;
                    }

                    // The group that is looked up is the CN taken from Container.
                    var ldapContainerName = getCommonName(Container);
                    // Tries the account name first and falls back to a lookup by name.
                    var uc = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, username);
                    if (uc == null)
                    {
                        uc = UserPrincipal.FindByIdentity(context, IdentityType.Name, username);
                    }

                    var studentGroup = GroupPrincipal.FindByIdentity(context, IdentityType.Name, ldapContainerName);
                    // Direct path: the user and the group were both found, and the user is a
                    // member of the group.
                    if (uc != null && studentGroup != null && uc.IsMemberOf(studentGroup))
                    {
                        var result = new OzAuthenticationResult(this, request,
                            OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");
                        // The user's telephone field is tried first. loadTags adds SenderID only
                        // when it is absent, so the group's number is used only when the user
                        // yields none.
                        if (UseTelephoneNumberAsSenderID && loadTags(context, uc, tags))
                            result.Tags = tags;
                        if (UseTelephoneNumberAsSenderID && loadTags(context, studentGroup, tags))
                            result.Tags = tags;

                        CallOnAuthenticationResult(result);
                        return result;
                    }
                    else
                    {
                        // Fallback when the direct check fails: the group's members are scanned,
                        // and the first one that matches by name, by normalized account name or by
                        // the configured login field is accepted.
                        if (studentGroup != null)
                        {
                            foreach (var user in studentGroup.Members)
                            {
                                // Compared ordinally and case-sensitively with the normalized
                                // request name.
                                String currentUsername = user.Name;
                                if (currentUsername == username)
                                {
                                    var result = new OzAuthenticationResult(this, request,
                                        OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");
                                    if (UseTelephoneNumberAsSenderID && loadTags(context, user, tags))
                                        result.Tags = tags;
                                    if (UseTelephoneNumberAsSenderID && loadTags(context, studentGroup, tags))
                                        result.Tags = tags;

                                    CallOnAuthenticationResult(result);
                                    return result;
                                }

                                    
                                if (!string.IsNullOrEmpty(user.SamAccountName))
                                {
                                    currentUsername = CyneTraStrings.GetUsername(user.SamAccountName);
                                    if (currentUsername == username)
                                    {
                                        var result = new OzAuthenticationResult(this, request,
                                            OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");
                                        if (UseTelephoneNumberAsSenderID && loadTags(context, user, tags))
                                            result.Tags = tags;
                                        if (UseTelephoneNumberAsSenderID && loadTags(context, studentGroup, tags))
                                            result.Tags = tags;

                                        CallOnAuthenticationResult(result);
                                        return result;
                                    }
                                }

                                // LoginFieldName defaults to sAMAccountName; the raw attribute
                                // value is compared without normalization.
                                if (GetProperty(context, user, LoginFieldName, out currentUsername))
                                {
                                    if (currentUsername == username)
                                    {
                                        var result = new OzAuthenticationResult(this, request,
                                            OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");
                                        if (UseTelephoneNumberAsSenderID && loadTags(context, user, tags))
                                            result.Tags = tags;
                                        if (UseTelephoneNumberAsSenderID && loadTags(context, studentGroup, tags))
                                            result.Tags = tags;

                                        CallOnAuthenticationResult(result);
                                        return result;
                                    }
                                }
                            }
                        }
                    }
                        
                    // Last path: a user whose direct parent container equals Container, compared
                    // case-insensitively, is accepted even without group membership.
                    using (var searcher = new PrincipalSearcher(new UserPrincipal(context)))
                    {
                        // This uses the normalized username above.
                        // Finding nothing throws, which the catch turns into Denied.
                        searcher.QueryFilter.SamAccountName = username;
                        var user = searcher.FindOne();
                        if (user == null) throw new Exception("User not found.");
                        // For example, "CN=Ann,OU=MyOrg,DC=domain,DC=com" yields
                        // "OU=MYORG,DC=DOMAIN,DC=COM", which matches a Container of
                        // "OU=MyOrg,DC=domain,DC=com" in any letter case.
                        var userOu = GetContainer(user.DistinguishedName).ToUpperInvariant();

                        if (userOu == Container.ToUpperInvariant())
                        {
                            var result = new OzAuthenticationResult(this, request,
                                OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");
                            CallOnAuthenticationResult(result);
                            return result;
                        }
                    }
                }

                {
                    // Reached when the group checks and the container check have all failed, or
                    // when the group was not found and the container did not match.
                    var result = new Ozeki.OzAuthenticationResult(this, request,
                        OzAuthenticationStatus.UserLogonFailed, "");
                    CallOnAuthenticationResult(result);
                    return result;
                }
            }
            catch (System.DirectoryServices.DirectoryServicesCOMException dse)
            {
                // Directory errors fail the logon and use their message as the failure text.
                var result = new Ozeki.OzAuthenticationResult(this, request,
                    OzAuthenticationStatus.UserLogonFailed, dse.Message);
                CallOnAuthenticationResult(result);
                return result;
            }
            catch (Exception ex)
            {
                // Any other error, including the "User not found." thrown by the search above,
                // fails the logon with its message.
                var result = new Ozeki.OzAuthenticationResult(this, request,
                    OzAuthenticationStatus.UserLogonFailed, ex.Message);
                CallOnAuthenticationResult(result);
                return result;
            }
        }

        /// <summary>
        /// Adds the principal's telephone field as SenderID only if no SenderID is present yet.
        /// Returns true whenever the field was read, even when nothing was added.
        /// </summary>
        private bool loadTags(PrincipalContext context, System.DirectoryServices.AccountManagement.Principal user,
            Dictionary<string, string> tags)
        {
            if (tags == null)
            {
                tags = new Dictionary<string, string>();
            }

            string telephoneNumber;
            if (!GetProperty(context, user, TelephoneNumberFieldName, out telephoneNumber))
            {
                return false;
            }

            if (!tags.ContainsKey("SenderID"))
            {
                tags.Add("SenderID", telephoneNumber);
            }

            return true;
        }

        /// <summary>
        /// Reads one attribute from the principal's underlying DirectoryEntry through
        /// Value.ToString(). Returns false for a null user or context, an underlying object that is
        /// not a DirectoryEntry, a missing attribute, an empty value or any exception. The out
        /// value carries whichever attribute is named, such as the login field, despite its name.
        /// </summary>
        public bool GetProperty(PrincipalContext context, System.DirectoryServices.AccountManagement.Principal user, string propertyName, 
            out string telephoneNumber)
        {
            telephoneNumber = null;

            if (user == null)
            {
                return false;
            }
            if (context == null)
            {
                return false;
            }

            try
            {
                using (var entry = user.GetUnderlyingObject() as System.DirectoryServices.DirectoryEntry)
                {
                    if (entry != null && entry.Properties.Contains(propertyName))
                    {
                        telephoneNumber = entry.Properties[propertyName].Value.ToString();
                        if (string.IsNullOrEmpty(telephoneNumber))
                        {
                            return false;
                        }

                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns everything after the first unescaped comma, or "" when there is none.
        /// </summary>
        private static string GetContainer(string name)
        {
            int firstCommaPosition = -1;
            for (int j = 0; j < name.Length; j++)
            {
                // A backslash skips the next character, so the escaped comma in "CN=Doe\,
                // Ann,OU=X" is passed over and the result is "OU=X".
                if (name[j] == '\\')
                    j++;
                else if (name[j] == ',')
                {
                    firstCommaPosition = j;
                    break;
                }
            }
            if (firstCommaPosition == -1) return "";
            return name.Substring(firstCommaPosition + 1);
        }

        /// <summary>
        /// Also used by the constructor to set Name.
        /// </summary>
        public override string ToString()
        {
            return "LDAP authentication provider at LDAP://" + LDAPserver + "/" + Container;
        }

        /// <summary>
        /// Fills defaults after load or creation, so configurations without these fields get
        /// "telephoneNumber" and "sAMAccountName" before the base initialization runs.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            if (string.IsNullOrEmpty(TelephoneNumberFieldName))
            {
                TelephoneNumberFieldName = "telephoneNumber";
            }

            if (string.IsNullOrEmpty(LoginFieldName))
            {
                LoginFieldName = "sAMAccountName";
            }

            base.InitLoadedOrCreated(createAction);
        }
    }
}
