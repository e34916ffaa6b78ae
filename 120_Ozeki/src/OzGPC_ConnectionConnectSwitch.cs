/*
 * Switch button that connects or disconnects a connection when the user toggles it, and follows
 * the connection's own state. Turning it on calls Connect and turning it off calls Disconnect with
 * an empty string; either way a note is shown in the shared message box. The connected and
 * disconnected events set the switch from ConnectionState, and Dispose detaches them.
 */
using System;

namespace Ozeki {
	public class OzGPC_ConnectionConnectSwitch
		: OzGPC_SwitchButton {
		#region - - - - - - Fields - - - - - -
		private IOzConnectionManagement Connection;
        OzGPC_MessageBox ConnectionMsgBox;
        #endregion - - - - - - Fields - - - - - -


        #region - - - - - - Constructors - - - - - -
        public OzGPC_ConnectionConnectSwitch(IOzConnectionManagement connection, OzGPC_MessageBox messageBox) : base() {
            Connection = connection;
            ConnectionMsgBox=messageBox;
            Connection.OnConnected += Connection_OnConnectionStateChanged;
            Connection.OnDisconnected += Connection_OnConnectionStateChanged;
            // A ConnectionState of 1 counts as on; every other value shows the switch as off.
            this.IsChecked = Connection.ConnectionState == 1;
        }
        #endregion - - - - - - Constructors - - - - - -


        #region - - - - - - OzGPC_SwitchButton - - - - - -
		protected override void CallOnInputValueChange(OzAjaxUpdateArgs e) {
			// The base handler runs first, so IsChecked already holds the user's new position when
			// it is read below.
			base.CallOnInputValueChange(e);
			if (IsChecked) {
				Connection.Connect();
                if (ConnectionMsgBox != null) {
                    ConnectionMsgBox.Text = "Connection request sent";
                    ConnectionMsgBox.Show();
                }

            }
            else {
				Connection.Disconnect("");
                if (ConnectionMsgBox != null) {
                    ConnectionMsgBox.Text = "Disconnection request sent";
                    ConnectionMsgBox.Show();
                }
            }
		}
		#endregion - - - - - - OzGPC_SwitchButton - - - - - -


		#region - - - - - - Connection state changed - - - - - -
		private void Connection_OnConnectionStateChanged(object sender, EventArgs e) {
			Enabled = true;
			var newChecked = Connection.ConnectionState == 1;
			// Redraws only when the state actually differs from what the switch shows.
			if (IsChecked != newChecked) {
				IsChecked = newChecked;
				Refresh();
			}
		}
		#endregion - - - - - - Connection state changed - - - - - -


		#region - - - - - - IDisposable - - - - - -
		public override void Dispose() {
			if (IsDisposed) {
				return;
			}
			lock (SYNC) {
				if (IsDisposed) {
					return;
				}
				// Detached so the connection no longer calls into a disposed switch.
				Connection.OnConnected -= Connection_OnConnectionStateChanged;
				Connection.OnDisconnected -= Connection_OnConnectionStateChanged;
                if (ConnectionMsgBox != null) {
                    ConnectionMsgBox.Dispose();
                    ConnectionMsgBox = null;
                }
                base.Dispose();
			}
		}
		#endregion - - - - - - IDisposable - - - - - -
	}
}
