/*
 * During type creation, installs the Windows port presence monitor factory; feature and app
 * creation do nothing.
 */
namespace Ozeki;

public class Loader_HW_Windows : OzLoader
{
    public override void CreateTypes(object context)
    {
        OzPortPresenceMonitor_Factory_Windows.TakeOver();
    }

    public override void CreateFeatures(object context)
    {
    }

    public override void CreateApps(object context)
    {
    }
}
