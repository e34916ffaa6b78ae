/*
 * Shows the device manager grid of one Modbus connection. It rebuilds the grid on each page render
 * and whenever the connection connects or disconnects. The event handlers attached in the
 * constructor are removed again in Dispose.
 */
namespace Ozeki
{
    public class Page_ModbusDeviceList : OzGPC_Container
    {
        private OzC_ModbusConn _c;

        public Page_ModbusDeviceList(OzC_ModbusConn c)
        {
            _c = c;
            c.OnConnected += C_OnConnected;
            c.OnDisconnected += C_OnDisconnected;

            CSS.Box.Display = BoxDisplay.Block;
            CSS.Box.Width = "100%";
            CSSUpdate();
        }

        public override void Dispose()
        {
            if(_c != null)
            {
                _c.OnConnected -= C_OnConnected;
                _c.OnDisconnected -= C_OnDisconnected;
            }

            base.Dispose();
        }

        void C_OnDisconnected(object sender, OzConnEventArgs e)
        {
            refreshContent();
            this.Refresh();
        }

        void C_OnConnected(object sender, OzConnEventArgs e)
        {
            refreshContent();
            this.Refresh();
        }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            refreshContent();
            base.IndexB(requestParams);
        }

        /// <summary>
        /// The old content is disposed before it is replaced, so each rebuild releases the previous
        /// control.
        /// </summary>
        private void refreshContent()
        {
            if (Content != null)
            {
                Content.Dispose();
            }
            Content = getDeviceManagerGUI();
        }

        private OzGPC getDeviceManagerGUI()
        {
            // Without a protocol stack there is no device manager to show, so a hint label is
            // shown instead.
            if (_c.Protocol == null)
            {
                return new OzGPC_Label("To configure devices, you need to be connected to the modbus!");
            }

            OzProtocolStack_Modbus m = _c.Protocol as OzProtocolStack_Modbus;

            OzEntityDescription ed = OzEntityDescription.Create(typeof(OzC_ModbusDev));
            // The entity description makes the grid manage OzC_ModbusDev items.
            return m.DeviceManager.Admin(ed, OzAdminTypeForSelection.GridWithFormSelect);
        }
    }
}
