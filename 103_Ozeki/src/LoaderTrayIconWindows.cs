/*
 * Sets OzTrayIconWindows as the tray icon provider type when types are created; app and feature
 * creation do nothing.
 */
namespace Ozeki;

public class LoaderTrayIconWindows : OzLoader
{
    public override void CreateApps(object context) { }
    public override void CreateFeatures(object context) { }

    public override void CreateTypes(object context)
    {
        //Setup Feature Trayicon
        OzFeatureTrayIcon.TrayIconProviderType = typeof(OzTrayIconWindows);
    }
}
