/*
 * Tray container type bound to OzC_BrowserVR, registered as a tray icon by OzFeatureBrowserVR.
 */
namespace Ozeki
{
    public class OzTrayIcon_VRSensor : OzGPC_BrowserConnectionContainer<OzC_BrowserVR>
    {
    }
}
