/*
 * Keeps the product entries of one store, persisted under a path that includes the store name, and
 * finds them by their "Name vVersion" string.
 */
namespace Ozeki
{
    public class OzProductInfoOnStoreServerManager : OzItemManager<OzProductInfoOnStoreServer>
    {
        public bool TryGetValue(string namePlusVersion, out OzProductInfoOnStoreServer productInfo)
        {
            // Compares against NamePlusVersion, so the argument must use exactly the "Name
            // vVersion" form.
            productInfo = Select().Where(x => x.NamePlusVersion == namePlusVersion).First();
            return productInfo != null;
        }

        public OzProductInfoOnStoreServerManager(string storeName) : base()
        {
            MakePersistent("AppData", "AppStore", "ProductInfoOnStoreServer", storeName, "ProductInfo_");
        }
    }
}
