/*
 * Imports LDAP address books through System.DirectoryServices. ImportAddressbook reads the book's
 * settings, builds a DirectoryEntry and a DirectorySearcher, and then runs the search on a
 * background task. That task replaces the book's items with one contact per search result, using
 * ParseMapping to choose which attributes fill each contact field. A private lock makes queued
 * imports on this provider run one after another.
 */
using System.Collections.Generic;
using System.DirectoryServices;
using System.Text;
using System.Threading.Tasks;

namespace Ozeki
{
    /// <summary>
    /// Imports the addressbook using LDAP services.
    /// </summary>
    internal class OzAddressBook_LDAP_Provider_DotNet : OzAddressBook_LDAP_Provider
    {
        /// <summary>
        /// Shared by every import task that this provider starts, so two imports never search and
        /// rewrite books at the same time.
        /// </summary>
        private readonly object _sync;

        /// <summary>
        /// The constructor is private, so instances come only from TakeOver, which installs a new
        /// one as the shared Instance.
        /// </summary>
        private OzAddressBook_LDAP_Provider_DotNet()
        {
            _sync = new object();
        }

        public static void TakeOver()
        {
            SetInstance(new OzAddressBook_LDAP_Provider_DotNet());
        }

        /// <summary>
        /// Looks up the keys "Name", "Email" and "PhoneNumber", which match the OzA_NiceTypeName
        /// names in the mapping class. A field whose key is absent from the mapping is set to an
        /// empty string.
        /// </summary>
        private OzContactDialer CreateAddressbookEntry(SearchResult searchResult, Dictionary<string, string> mapping)
        {
            OzContactDialer contactDialer = new OzContactDialer();

            string nameValueName, emailValueName, phoneNumberValueName;
            mapping.TryGetValue("Name", out nameValueName);
            mapping.TryGetValue("Email", out emailValueName);
            mapping.TryGetValue("PhoneNumber", out phoneNumberValueName);

            contactDialer.Name = nameValueName != null ? ConvertResultPropertyValueCollectionToString(searchResult.Properties[nameValueName]) : "";
            contactDialer.PhoneNumber = phoneNumberValueName != null ? ConvertResultPropertyValueCollectionToString(searchResult.Properties[phoneNumberValueName]) : "";
            contactDialer.Email = emailValueName != null ? ConvertResultPropertyValueCollectionToString(searchResult.Properties[emailValueName]) : "";

            return contactDialer;
        }

        /// <summary>
        /// Joins every value of a multi-valued attribute with no separator. For example, two mobile
        /// values "123" and "456" give "123456", and an empty collection gives "".
        /// </summary>
        private string ConvertResultPropertyValueCollectionToString(ResultPropertyValueCollection valueCollection)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i != valueCollection.Count; ++i)
            {
                builder.Append(valueCollection[i].ToString());
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns at once after queuing the search task. Callers get no result or exception back;
        /// the outcome is written only to the book's log.
        /// </summary>
        public override void ImportAddressbook(OzAddressBook_LDAP addressbook)
        {
            if (addressbook == null)
                return;

            // The settings are read on the calling thread before the task starts, so the search
            // uses the values as they were at call time.
            var ldapserver = addressbook.LDAPserver;
            var searchDN = addressbook.SearchDN;
            var user = addressbook.User;
            var password = addressbook.Password;
            var windowsSecureAuthentication = addressbook.WindowsSecureAuthentication;
            var filter = addressbook.Filter;
            var addressbookMapping = addressbook.Mapping;


            var root = new DirectoryEntry("LDAP://" + ldapserver + "/" + searchDN, user, password,
                    windowsSecureAuthentication ? AuthenticationTypes.Secure : AuthenticationTypes.None);

            // OneLevel returns only the direct children of the search DN. Results are not cached,
            // and SizeLimit is set to int.MaxValue.
            var searcher = new DirectorySearcher(root)
            {
                SearchScope = SearchScope.OneLevel,
                SizeLimit = int.MaxValue,
                CacheResults = false,
                Filter = filter
            };

            System.Threading.Tasks.Task.Factory.StartNew(new System.Action(()
                => {
                    lock(_sync)
                    {
                        SearchResultCollection searchResults = null;
                        try
                        {
                            searchResults = searcher.FindAll();
                            List<OzContact> list = new List<OzContact>();

                            // The old items are cleared only after FindAll and ParseMapping have
                            // succeeded, so a failed search leaves the existing contacts in place.
                            // An exception while building entries after Clear leaves the book
                            // empty.
                            Dictionary<string, string> mapping = addressbookMapping.ParseMapping();

                            //clear old items
                            addressbook.Clear();

                            //add refreshed items
                            foreach (SearchResult searchResult in searchResults)
                            {
                                list.Add(CreateAddressbookEntry(searchResult, mapping));
                            }

                            //add refreshed items to list
                            addressbook.Add(list);

                            //update addressbook
                            OzAddressbookManager.FindOrCreateAddressbookManager("admin@localhost").UpdateItem(addressbook);

                            // Raises the "Items" change after the book has been saved through the
                            // manager.
                            addressbook.CallOnPropertyChanged("Items");

                            // Chooses singular or plural wording, for example "1 LDAP contact has
                            // been imported." or "3 LDAP contacts have been imported.".
                            OzLogger.Log(addressbook.LogSource, LogLevel.Info, $"{list.Count} LDAP contact{(list.Count == 1 ? " has" : "s have")} been imported.");
                            OzLogger.Log(addressbook.LogSource, LogLevel.Info, "LDAP import has been successfully finished.");
                        }
                        catch (System.Exception ex)
                        {
                            OzLogger.Log(addressbook.LogSource, LogLevel.Error, $"LDAP search failed: {ex.Message}.");
                        }
                        finally
                        {
                            // The result collection is disposed whether the import succeeds or
                            // fails.
                            if (searchResults != null)
                                searchResults.Dispose();
                        }
                    }
                }
                    ));
        }
    }
}
