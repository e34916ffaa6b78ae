namespace Ozeki
{
    /// <summary>
    /// This class can be used to implement modbus protocol stacks.
    /// </summary>
    public class OzProtocolStack_Modbus : OzProtocolStackWithDeviceManager
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public OzProtocolStack_Modbus()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public OzProtocolStack_Modbus(OzConf_P conf) : base(conf)
        {
        }

        /// <summary>
        /// Returns the name of the protocol stack.
        /// </summary>
        public override string ToString()
        {
            // Base of the serial and TCP stacks. Subclasses push their layers and set
            // DeviceManager.
            return "Modbus protocol";
        }
    }
}
