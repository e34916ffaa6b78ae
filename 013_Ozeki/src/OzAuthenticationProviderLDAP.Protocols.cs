using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Net;

namespace Ozeki
{
    /// <summary>
    /// The LDAP login where System.DirectoryServices.AccountManagement does not run (Linux):
    /// the same checks as DoAuthenticate over System.DirectoryServices.Protocols. The user's
    /// entry is the one under Container whose LoginFieldName attribute is the user name; the
    /// password is checked by binding as that entry.
    /// </summary>
    public partial class OzAuthenticationProviderLDAP
    {
        private OzAuthenticationResult doAuthenticateProtocols(OzAuthenticationRequest request)
        {
            try
            {
                string userId = CyneTraStrings.GetUsername(request.Username);
                Dictionary<string, string> tags = new Dictionary<string, string>();

                using (LdapConnection searchDomain = OzAddressBook_LDAP_Provider_Protocols.Connect(LDAPserver, User, Password, false))
                {
                    SearchResultEntry user = findOne(searchDomain, Container, "(" + LoginFieldName + "=" + escape(userId) + ")");

                    if (user == null || !validateCredentials(user.DistinguishedName, request.Password))
                        return result(request, OzAuthenticationStatus.UserLogonFailed, "");

                    if (!RequireGroupMembership)
                        return result(request, OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");

                    // Membership checks use the CN of Container, so Container must be a group DN.
                    string groupName = getCommonName(Container);
                    SearchResultEntry group = findOne(searchDomain, Container, "(cn=" + escape(groupName) + ")");

                    if (group != null && isMember(group, user.DistinguishedName, userId))
                    {
                        var success = result(request, OzAuthenticationStatus.UserSuccessfullyLoggedIn, "", false);
                        if (UseTelephoneNumberAsSenderID && loadTags(user, tags))
                            success.Tags = tags;
                        if (UseTelephoneNumberAsSenderID && loadTags(group, tags))
                            success.Tags = tags;
                        CallOnAuthenticationResult(success);
                        return success;
                    }

                    // Last resort: the parent container of the user equals Container, ignoring case.
                    if (GetContainer(user.DistinguishedName).ToUpperInvariant() == Container.ToUpperInvariant())
                        return result(request, OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");

                    return result(request, OzAuthenticationStatus.UserLogonFailed, "");
                }
            }
            catch (Exception exc)
            {
                return result(request, OzAuthenticationStatus.UserLogonFailed, exc.Message);
            }
        }

        private OzAuthenticationResult result(OzAuthenticationRequest request, OzAuthenticationStatus status, string message, bool call = true)
        {
            var authenticationResult = new OzAuthenticationResult(this, request, status, message);
            if (call)
                CallOnAuthenticationResult(authenticationResult);
            return authenticationResult;
        }

        /// <summary>
        /// True when a simple bind as the entry with the password succeeds.
        /// </summary>
        private bool validateCredentials(string dn, string password)
        {
            try
            {
                using (OzAddressBook_LDAP_Provider_Protocols.Connect(LDAPserver, dn, password, false))
                    return true;
            }
            catch (LdapException)
            {
                return false;
            }
        }

        private static SearchResultEntry findOne(LdapConnection connection, string baseDN, string filter)
        {
            var response = (SearchResponse)connection.SendRequest(new SearchRequest(baseDN, filter, SearchScope.Subtree));
            return response.Entries.Count == 0 ? null : response.Entries[0];
        }

        /// <summary>
        /// A group lists its members by DN (member, uniqueMember) or by user name (memberUid).
        /// </summary>
        private static bool isMember(SearchResultEntry group, string userDN, string userId)
        {
            foreach (string attribute in new[] { "member", "uniqueMember" })
                if (group.Attributes.Contains(attribute) && group.Attributes[attribute].GetValues(typeof(string)).Cast<string>().Any(v => string.Equals(v, userDN, StringComparison.OrdinalIgnoreCase)))
                    return true;
            return group.Attributes.Contains("memberUid") && group.Attributes["memberUid"].GetValues(typeof(string)).Cast<string>().Contains(userId);
        }

        private bool loadTags(SearchResultEntry entry, Dictionary<string, string> tags)
        {
            string telephoneNumber = OzAddressBook_LDAP_Provider_Protocols.Value(entry, TelephoneNumberFieldName);
            if (string.IsNullOrEmpty(telephoneNumber)) return false;
            if (!tags.ContainsKey("SenderID"))
                tags.Add("SenderID", telephoneNumber);
            return true;
        }

        /// <summary>
        /// Escapes a value for an LDAP search filter (RFC 4515).
        /// </summary>
        private static string escape(string value)
        {
            var builder = new System.Text.StringBuilder();
            foreach (char c in value ?? "")
            {
                if (c == '*' || c == '(' || c == ')' || c == '\\' || c == '\0')
                    builder.Append('\\').Append(((int)c).ToString("x2"));
                else
                    builder.Append(c);
            }
            return builder.ToString();
        }
    }
}
