/*
 * Connects automatically when the serial port named in the config is registered with the port
 * manager. On dispose it removes that subscription and the port handlers. The init override is
 * sealed, so subclasses hook into setup through PerformInitLoadedOrCreated3.
 */
namespace Ozeki
{
    partial class OzC_LegoConn
    {
        protected sealed override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            OzPortManager.Instance.OnSerialPortRegistered += Instance_OnSerialPortRegistered;
            PerformInitLoadedOrCreated3(createAction);
        }

        protected virtual void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
        }

        private void Instance_OnSerialPortRegistered(object sender, OzSerialPortPresenceArgs e)
        {
            // Registrations for any other port name are ignored.
            if (e.PortName != ConfigOfCLegoConn.SerialConfig.Name) return;
            Connect();
        }

        protected override void SafeDispose()
        {
            OzPortManager.Instance.OnSerialPortRegistered -= Instance_OnSerialPortRegistered;
            // Port is null if no connect has found a port, so there are no port handlers to
            // remove.
            if (Port != null) {
                Port.OnConnected -= Port_OnConnected;
                Port.OnDisconnected -= Port_OnDisconnected;
            }
            base.SafeDispose();
        }
    }
}
