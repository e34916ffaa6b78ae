/*
 * Registers the shared service manager as the active service provider.
 */
namespace Ozeki
{
    public class OzServiceProviderFactory_Windows : OzServiceProvider
    {
        public static void TakeOver()
        {
            SetInstance(DormeTorManager.Instance);
        }
    }
}
