namespace Ozeki
{
    /// <summary>
    /// Provides the GPC to the UI for <see cref="OzC_OrientationSensor_Web"/>.
    /// </summary>
    public class OzTrayIcon_OrientationSensor : OzGPC_BrowserConnectionContainer<OzC_OrientationSensor_Web>
    {
        /// <inheritdoc/>
        public OzTrayIcon_OrientationSensor() { }
    }
}
