/*
 * Builds a vertical panel holding a connect/disconnect switch and a message box for one
 * connection. The switch and box are added only when the connection is enabled and not in modem
 * mode. For an OzP, its bottom layer must pass the same test. Otherwise the panel stays empty.
 */
namespace Ozeki {
    public class OzGPC_ConnectionConnect
		: OzGPC_List {
		#region - - - - - - Fields - - - - - -
		private IOzConnectionManagement Connection;
		OzGPC_MessageBox _connectionMsgBox;
        #endregion - - - - - - Fields - - - - - -


        #region - - - - - - Constructors - - - - - -
		public OzGPC_ConnectionConnect() : base() {
			Orientation = OzListItemType.Vertical;
			ItemDistance = "0";
		}

		public OzGPC_ConnectionConnect(IOzConnectionManagement b) : this() {
            Connection = b;
            // Modem or disabled connections get no switch; the panel stays empty but still
            // renders.
            if (b.ConnectionMode==OzConnectionMode.Modem||b.Enabled == OzEnabledType.Disabled) {
				return;
			}

            if(b is OzP){
                OzP p=b as OzP;
                if(p.LayerBelowToTheBottom.ConnectionMode==OzConnectionMode.Modem||p.LayerBelowToTheBottom.Enabled == OzEnabledType.Disabled) {
                    return;
                }
            }
            // This box is shared with the switch, and both this panel and the switch dispose it.
            _connectionMsgBox = new OzGPC_MessageBox("", "", OzMessageBoxType.Ok);
			OzGPC_ConnectionConnectSwitch t = new OzGPC_ConnectionConnectSwitch(b, _connectionMsgBox);
			Add(t);
            Add(_connectionMsgBox);
        }
        #endregion - - - - - - Constructors - - - - - -


        #region - - - - - - Object - - - - - -
        public override void IndexB(OzHttpRequestParams r = null) {
			// Without a connection, as after the parameterless constructor, nothing is rendered.
			if (Connection == null) {
				return;
			}
			base.IndexB(r);
		}
		#endregion - - - - - - Object - - - - - -


		#region - - - - - - IDisposable - - - - - -
		public override void Dispose() {
			if (IsDisposed) {
				return;
			}
			lock (SYNC) {
				if (IsDisposed) {
					return;
				}
				if (_connectionMsgBox != null) {
					_connectionMsgBox.Dispose();
					_connectionMsgBox = null;
				}
				base.Dispose();
			}
		}
		#endregion - - - - - - IDisposable - - - - - -
	}
}
