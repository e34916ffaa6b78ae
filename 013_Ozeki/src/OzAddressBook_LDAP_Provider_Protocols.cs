/*
 * Loads contacts from an LDAP directory into an OzAddressBook_LDAP on a background task. TakeOver
 * registers an instance of this class through SetInstance. ImportAddressbook copies the
 * addressbook's settings, and the task then connects with Connect and runs a one-level search. It
 * turns every entry into an OzContactDialer through CreateAddressbookEntry and Value, using the
 * addressbook's mapping, then replaces the addressbook's items and notifies listeners. The _sync
 * lock lets one import run at a time per provider instance, and every failure is logged rather
 * than thrown.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Net;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Imports the addressbook over LDAP with System.DirectoryServices.Protocols, which works
    /// where System.DirectoryServices does not (Linux): the same search as
    /// OzAddressBook_LDAP_Provider_DotNet, one level under the search DN.
    /// </summary>
    internal class OzAddressBook_LDAP_Provider_Protocols : OzAddressBook_LDAP_Provider
    {
        /// <summary>
        /// Shared by all imports on this instance, so two imports never clear and fill addressbooks
        /// at the same time.
        /// </summary>
        private readonly object _sync = new object();

        /// <summary>
        /// Private, so TakeOver is the only way an instance is created.
        /// </summary>
        private OzAddressBook_LDAP_Provider_Protocols()
        {
        }

        public static void TakeOver()
        {
            SetInstance(new OzAddressBook_LDAP_Provider_Protocols());
        }

        /// <summary>
        /// A bound connection to "host:port" (389 when no port is given): with a user a simple
        /// bind (or Negotiate when secure), without one an anonymous bind.
        /// </summary>
        internal static LdapConnection Connect(string server, string user, string password, bool secure)
        {
            // The port is taken after the last colon, so "dc1:636" gives host "dc1" and port 636.
            // A trailing part that is not a number, or a colon at index 0, leaves the whole text
            // as the host on port 389.
            string host = server;
            int port = 389;
            int colon = server.LastIndexOf(':');
            if (colon > 0 && int.TryParse(server.Substring(colon + 1), out int p))
            {
                host = server.Substring(0, colon);
                port = p;
            }
            var connection = new LdapConnection(new LdapDirectoryIdentifier(host, port));
            connection.SessionOptions.ProtocolVersion = 3;
            if (string.IsNullOrEmpty(user))
            {
                connection.AuthType = AuthType.Anonymous;
                connection.Bind();
            }
            else
            {
                // secure selects Negotiate authentication; otherwise a Basic bind is made with the
                // given name and password. A failed bind throws, and ImportAddressbook catches and
                // logs the exception.
                connection.AuthType = secure ? AuthType.Negotiate : AuthType.Basic;
                connection.Bind(new NetworkCredential(user, password));
            }
            return connection;
        }

        /// <summary>
        /// All values of the attribute joined with no separator; a missing attribute gives "".
        /// </summary>
        internal static string Value(SearchResultEntry entry, string attribute)
        {
            // A mapping key that is absent leaves the attribute name null, which yields "" here
            // instead of an exception.
            if (string.IsNullOrEmpty(attribute) || !entry.Attributes.Contains(attribute))
                return "";
            StringBuilder builder = new StringBuilder();
            // Two values "a" and "b" come back as "ab".
            foreach (string value in entry.Attributes[attribute].GetValues(typeof(string)))
                builder.Append(value);
            return builder.ToString();
        }

        private OzContactDialer CreateAddressbookEntry(SearchResultEntry entry, Dictionary<string, string> mapping)
        {
            OzContactDialer contactDialer = new OzContactDialer();

            // A key missing from the mapping leaves its field empty through Value.
            mapping.TryGetValue("Name", out string nameValueName);
            mapping.TryGetValue("Email", out string emailValueName);
            mapping.TryGetValue("PhoneNumber", out string phoneNumberValueName);

            contactDialer.Name = Value(entry, nameValueName);
            contactDialer.PhoneNumber = Value(entry, phoneNumberValueName);
            contactDialer.Email = Value(entry, emailValueName);

            return contactDialer;
        }

        public override void ImportAddressbook(OzAddressBook_LDAP addressbook)
        {
            if (addressbook == null)
                return;

            // The settings are read before the task starts, so changing the addressbook during an
            // import does not alter the search in progress.
            var ldapserver = addressbook.LDAPserver;
            var searchDN = addressbook.SearchDN;
            var user = addressbook.User;
            var password = addressbook.Password;
            var windowsSecureAuthentication = addressbook.WindowsSecureAuthentication;
            // An empty filter matches every object.
            var filter = string.IsNullOrEmpty(addressbook.Filter) ? "(objectClass=*)" : addressbook.Filter;
            var addressbookMapping = addressbook.Mapping;

            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                lock (_sync)
                {
                    try
                    {
                        List<OzContact> list = new List<OzContact>();
                        Dictionary<string, string> mapping = addressbookMapping.ParseMapping();
                        SearchResponse response;
                        // The connection is disposed as soon as the search returns; the response
                        // already holds all entries.
                        using (LdapConnection connection = Connect(ldapserver, user, password, windowsSecureAuthentication))
                            response = (SearchResponse)connection.SendRequest(new SearchRequest(searchDN, filter, SearchScope.OneLevel));

                        //clear old items
                        addressbook.Clear();

                        // Old items are cleared only after the search has succeeded, so a failed
                        // connection or search leaves the previous contacts in place.
                        foreach (SearchResultEntry entry in response.Entries)
                        {
                            list.Add(CreateAddressbookEntry(entry, mapping));
                        }

                        addressbook.Add(list);

                        // The manager for "admin@localhost" is found or created and given the
                        // updated addressbook before listeners hear about the change to Items.
                        OzAddressbookManager.FindOrCreateAddressbookManager("admin@localhost").UpdateItem(addressbook);

                        addressbook.CallOnPropertyChanged("Items");

                        // One contact logs "1 LDAP contact has been imported."; three log "3 LDAP
                        // contacts have been imported.".
                        OzLogger.Log(addressbook.LogSource, LogLevel.Info, $"{list.Count} LDAP contact{(list.Count == 1 ? " has" : "s have")} been imported.");
                        OzLogger.Log(addressbook.LogSource, LogLevel.Info, "LDAP import has been successfully finished.");
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from binding, the search, the mapping or the addressbook all
                        // end up here. They are logged and the task ends, so the caller of
                        // ImportAddressbook never sees them.
                        OzLogger.Log(addressbook.LogSource, LogLevel.Error, $"LDAP search failed: {ex.Message}.");
                    }
                }
            });
        }
    }
}
