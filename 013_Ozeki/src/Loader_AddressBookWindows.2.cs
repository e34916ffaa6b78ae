/*
 * Startup loader that wires in LDAP support: it installs the DirectoryServices importer as the
 * shared provider, registers the LDAP address book type and adds the LDAP authentication feature.
 */
namespace Ozeki
{
    public class Loader_AddressBookWindows : OzLoader
    {
        public override void CreateTypes(object context)
        {
            OzAddressBook_LDAP_Provider_DotNet.TakeOver();
            OzTypeSelector_Reg<OzAddressBook>.RegisterType(typeof(OzAddressBook_LDAP));
        }

        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureAuthenticationLDAP.Instance);
        }

        public override void CreateApps(object context)
        {
        }
    }
}
