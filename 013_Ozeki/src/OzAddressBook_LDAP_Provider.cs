/*
 * Holds one process-wide address book import provider in Instance. Each SetInstance call replaces
 * the previous provider, and Instance stays null until one is set.
 */
namespace Ozeki
{
    public abstract class OzAddressBook_LDAP_Provider
    {
        public static OzAddressBook_LDAP_Provider Instance { get; private set; }
        protected static void SetInstance(OzAddressBook_LDAP_Provider instance)
        {
            Instance = instance;
        }

        public abstract void ImportAddressbook(OzAddressBook_LDAP addressbook);
    }
}
