/*
 * Tray icon hosting the browser connection container for OzC_BrowserGamepad.
 */
namespace Ozeki
{
    public class OzTrayIcon_BrowserSensorGamepad : OzGPC_BrowserConnectionContainer<OzC_BrowserGamepad>
    {
        /// <inheritdoc/>
        public OzTrayIcon_BrowserSensorGamepad() { }
    }
}
