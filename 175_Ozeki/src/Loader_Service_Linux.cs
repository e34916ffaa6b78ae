/*
 * On Linux only, type creation replaces the shared service provider with the Linux service
 * manager; feature and app creation do nothing.
 */
namespace Ozeki {
  public class Loader_Service_Linux : OzLoader
  {
    public override void CreateTypes(object context)
    {
      if ( !CyneTraWindows.IsRunningOnLinux() )
        return;

      OzServiceProviderFactory_Linux.TakeOver();
    }

    public override void CreateFeatures(object context)
    {

    }

    public override void CreateApps(object context)
    {

    }

  }
}
