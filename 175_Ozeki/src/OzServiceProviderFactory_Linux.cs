/*
 * Makes the single Linux service manager the shared service provider.
 */
namespace Ozeki {

  public class OzServiceProviderFactory_Linux : OzServiceProvider
  {
    public static void TakeOver()
    {
      OzServiceProvider.SetInstance(OzLinuxServiceManager.Instance);
    }
  }
}
