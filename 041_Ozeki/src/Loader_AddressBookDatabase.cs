/*
 * Loader that adds the database address book feature to the feature manager when features are
 * created; app and type creation do nothing.
 */
namespace Ozeki
{
    public class Loader_AddressBookDatabase : OzLoader
    {
        public override void CreateApps(object context)
        {

        }

        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureDatabaseAddressBook.Instance);
        }

        public override void CreateTypes(object context)
        {
        }
    }

}
