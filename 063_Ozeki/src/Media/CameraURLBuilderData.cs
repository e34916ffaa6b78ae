namespace Ozeki.Media
{
    /// <summary>
    /// Contains data for the <see cref="DiscoverCameras"/> class
    /// </summary>
    public class CameraURLBuilderData
    {
        public DiscoverDeviceType DeviceTypeFilter { get; set; }

        public bool LoadSavedDevices { get; set; }
        
        public CameraURLBuilderData()
        {
            // By default both device types are discovered and saved devices are loaded.
            DeviceTypeFilter = DiscoverDeviceType.Both;
            LoadSavedDevices = true;
        }
    }
}
