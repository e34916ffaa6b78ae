namespace Ozeki
{
    /// <summary>Protocol stack with device manager.</summary>
    public class OzProtocolStackWithDeviceManager : OzProtocolStack
    {
        /// <summary>Manager for device.</summary>
        public OzDeviceManager DeviceManager;

        /// <summary>Initializes a new instance of the Ozeki.OzProtocolStackWithDeviceManager class.</summary>
        public OzProtocolStackWithDeviceManager()
        {
        }

        /// <summary>Initializes a new instance of the Ozeki.OzProtocolStackWithDeviceManager class.</summary>
        /// <param name="conf">The configuration.</param>
        public OzProtocolStackWithDeviceManager(OzConf_P conf)
            : base(conf)
        {
        }

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            return "Protocol stack with Device Manager";
        }
    }
}
