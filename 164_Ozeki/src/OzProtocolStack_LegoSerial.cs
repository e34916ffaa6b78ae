/*
 * Builds the Lego serial protocol stack. On init it pushes the Lego protocol, then the queued
 * device-manager protocol, and it exposes that protocol's device manager as the stack's
 * DeviceManager.
 */
namespace Ozeki
{
    using C = OzProtocolStack_LegoSerial;

    public partial class OzProtocolStack_LegoSerial : OzProtocolStackWithDeviceManager
    {
        public OzProtocolStack_LegoSerial()
        {
        }

        public OzProtocolStack_LegoSerial(OzConf_P conf) : base(conf)
        {
        }

        protected override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            // Push order sets the layer order: the Lego protocol goes in first and the
            // device-manager protocol second, built from the same config.
            Push(new OzProtocolLego());
            var legoManagerProtocol = new OzProtocolWithQ_DeviceManager_Lego(Config);
            Push(legoManagerProtocol);
            // The connection reaches the device manager and the file-system protocol through this
            // property.
            DeviceManager = legoManagerProtocol.DeviceManager;
        }

        public override string ToString()
        {
            return "Lego serial protocol";
        }
    }
}
