/*
 * Tears down a Lego connection. It disconnects the serial port if it is still open, then removes
 * the protocol event handlers that createProtocol attached. Last, it tells bound views that
 * ConnectionState and Connected have changed.
 */
namespace Ozeki
{
    partial class OzC_LegoConn
    {
        protected override void PerformDisconnect()
        {
            // With no port there is nothing to detach; this early return also skips the
            // property-change notification.
            if (Port == null) return;
            if (Port.ConnectionState != OzConnectionState.Disconnected) {
                Port.Disconnect();
            }
            
            if (Protocol != null) {
                Protocol.OnDataReceived -= Protocol_OnDataReceived;
            }
            
            if (LegoProtocol != null) {
                LegoProtocol.LegoFileSystemWatcher -= LegoProtocol_LegoFileSystemWacher;
                LegoProtocol.LegoFileData -= LegoProtocol_LegoFileData;
            }
            
            updateGUI_ConnectionState();
        }

        private void updateGUI_ConnectionState()
        {
            CallOnPropertyChanged("ConnectionState");
            CallOnPropertyChanged("Connected");
        }
    }
}
