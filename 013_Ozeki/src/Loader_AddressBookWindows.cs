/*
 * Registers the LDAP pieces at startup: it installs an LDAP import provider, registers the LDAP
 * address book type and adds the LDAP authentication feature.
 */
namespace Ozeki
{
	public class Loader_AddressBookWindows : OzLoader
	{
		public override void CreateTypes(object context)
		{
			OzAddressBook_LDAP_Provider_DotNet.TakeOver();
			// This runs after the .NET provider's TakeOver, so on systems other than Windows this
			// TakeOver is the later of the two to run.
			if (!OperatingSystem.IsWindows()) OzAddressBook_LDAP_Provider_Protocols.TakeOver();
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
