namespace Ozeki
{
    /// <summary>
    /// A computer as stations tell each other about it (registration in a relay or domain
    /// controller, the store, the login of the web client): its system, names, model, hardware
    /// ID and category.
    /// </summary>
    public class OzHardwareDescription
    {
        public string OSVersion { get; set; }
        public string DeviceName { get; set; }
        public string DeviceNameFriendly { get; set; }
        public string ModelName { get; set; }
        public string HardwareID { get; set; }
        public OzHardwareCategory HardwareCategory { get; set; }
        public string IP { get; set; }
        public string PublicIP { get; set; }

        /// <summary>
        /// This computer.
        /// </summary>
        public static OzHardwareDescription Create()
        {
            var helper = OzDeviceDescriptionHelper.Instance;
            return new OzHardwareDescription
            {
                OSVersion = helper?.OzGetOsVersion(false) ?? CommonOS.GetOsVersion(),
                DeviceName = OzFeatureMyComputer.Instance.DeviceName,
                DeviceNameFriendly = OzFeatureMyComputer.Instance.DeviceNameFriendly,
                ModelName = helper?.GetModelName() ?? string.Empty,
                HardwareID = OzFeatureMyComputer.HardwareID,
                HardwareCategory = helper?.GetDeviceType() ?? OzHardwareCategory.Unknown,
                IP = OzFeatureMyComputer.Instance.IPAddress,
                PublicIP = OzFeatureMyComputer.Instance.PublicIPAddress
            };
        }
    }
}
