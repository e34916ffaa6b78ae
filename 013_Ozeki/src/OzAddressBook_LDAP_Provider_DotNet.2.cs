/*
 * Imports LDAP contacts into an address book using System.DirectoryServices. TakeOver installs one
 * instance as the shared provider. ImportAddressbook reads the book's settings, builds a one-level
 * directory search and runs it on a background task. A single lock serializes all imports through
 * this instance. A successful search replaces the book's contents with contacts built from each
 * result through the parsed field mapping.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Text;
using System.Threading.Tasks;

namespace Ozeki
{
    // Uses .NET implementation
    internal class OzAddressBook_LDAP_Provider_DotNet : OzAddressBook_LDAP_Provider
    {
        /// <summary>
        /// Shared by every import task of this instance, so two imports never clear and fill books
        /// at the same time.
        /// </summary>
        private readonly object _sync;

        /// <summary>
        /// Private, so instances come only from TakeOver.
        /// </summary>
        private OzAddressBook_LDAP_Provider_DotNet()
        {
            _sync = new object();
        }

        /// <summary>
        /// Called by the loader at startup; replaces any provider that is already installed.
        /// </summary>
        public static void TakeOver()
        {
            SetInstance(new OzAddressBook_LDAP_Provider_DotNet());
        }

        public override void ImportAddressbook(OzAddressBook_LDAP addressbook)
        {
            // A null book is ignored without logging.
            if (addressbook == null)
            {
                return;
            }

            // Gather info
            string server = addressbook.LDAPserver;
            string searchDN = addressbook.SearchDN;
            string username = addressbook.User;
            string password = addressbook.Password;
            // True selects AuthenticationTypes.Secure, false selects None.
            bool encript = addressbook.WindowsSecureAuthentication;
            string filter = addressbook.Filter;
            OzAddressBook_LDAP_Mapping mapping = addressbook.Mapping;

            // Create object
            DirectoryEntry entry = new DirectoryEntry("LDAP://" + server + "/" + searchDN, username, password, encript ? AuthenticationTypes.Secure : AuthenticationTypes.None);
            DirectorySearcher searcher = new DirectorySearcher(entry)
            {
                SearchScope = SearchScope.OneLevel,
                SizeLimit = int.MaxValue,
                CacheResults = false,
                Filter = filter
            };
            // The caller returns at once. Settings were read before the task starts, so later
            // edits don't affect a running import, and errors are only logged.
            Task.Factory.StartNew(() =>
            {
                lock (_sync)
                {
                    try
                    {
                        List<OzContact> contacts = new List<OzContact>();
                        using (SearchResultCollection results = searcher.FindAll())
                        {
                            // Parsed on each import, so mapping edits apply on the next run.
                            Dictionary<string, string> actual_mapping = mapping.ParseMapping();
                            // The book is cleared once FindAll has returned. The new contacts are
                            // added in one batch after the result collection is disposed.
                            addressbook.Clear();
                            foreach (SearchResult result in results)
                            {
                                contacts.Add(CreateAddressbookEntry(result, actual_mapping));
                            }
                        }
                        addressbook.Add(contacts);
                        // Persists the updated book before notifying listeners that Items changed.
                        OzAddressbookManager.Instance.UpdateItem(addressbook);
                        addressbook.CallOnPropertyChanged("Items");
                        // Pluralises the message: a count of 1 gives "1 LDAP contact has been
                        // imported", a count of 3 gives "3 LDAP contacts have been imported".
                        OzLogger.Log(addressbook.LogSource, LogLevel.Info, $"{contacts.Count} LDAP contact{(contacts.Count == 1 ? " has" : "s have")} been imported.");
                        OzLogger.Log(addressbook.LogSource, LogLevel.Info, $"LDAP import has been successfully finished.");
                    }
                    catch (Exception err)
                    {
                        OzLogger.Log(addressbook.LogSource, LogLevel.Error, $"LDAP search failed: {err.Message}.");
                    }
                }
            });
        }

        /// <summary>
        /// Looks up the directory attribute names for Name, Email and PhoneNumber in the parsed
        /// mapping; a field with no mapping entry becomes an empty string.
        /// </summary>
        private OzContactDialer CreateAddressbookEntry(SearchResult searchResult, Dictionary<string, string> mapping)
        {
            OzContactDialer contact = new OzContactDialer();
            // Search for the mapped fields and add the corresponding values
            mapping.TryGetValue("Name", out string name);
            mapping.TryGetValue("Email", out string email);
            mapping.TryGetValue("PhoneNumber", out string phone_number);
            // For example, Name mapped to "CN" reads result.Properties["CN"]. An attribute absent
            // from the result gives an empty value collection and therefore an empty string.
            contact.Name = name != null ? ConvertResultPropertyValueCollectionToString(searchResult.Properties[name]) : "";
            contact.PhoneNumber = phone_number != null ? ConvertResultPropertyValueCollectionToString(searchResult.Properties[phone_number]) : "";
            contact.Email = email != null ? ConvertResultPropertyValueCollectionToString(searchResult.Properties[email]) : "";

            return contact;
        }

        /// <summary>
        /// Concatenates every value with no separator: values "a" and "b" become "ab", and an empty
        /// collection gives "".
        /// </summary>
        private string ConvertResultPropertyValueCollectionToString(ResultPropertyValueCollection valueCollection)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i != valueCollection.Count; ++i)
            {
                sb.Append(valueCollection[i].ToString());
            }

            return sb.ToString();
        }
    }
}
