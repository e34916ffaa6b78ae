/*
 * Page section that shows a connection's device manager grid, or a prompt to connect when no
 * device manager can be reached. The grid is rebuilt whenever the connection raises OnConnected
 * and on every page request, and the previous content is disposed each time. Dispose unhooks the
 * event so the connection stops calling into this page.
 */
using System;

namespace Ozeki
{
    public class Page_DeviceManager_DeviceList : OzGPC_Container
    {
        private OzC C;
        private OzProtocolStackWithDeviceManager _protocol;
        private Type _baseDeviceType;

        public Page_DeviceManager_DeviceList(OzC c, Type baseDeviceType)
        {
            this.C = c;
            this.C.OnConnected += this.C_OnConnected;
            // Caches the protocol stack if it has a device manager; getDeviceManagerGUI reads it
            // again on every rebuild and replaces this value.
            var protoHandler = c as IOzProtocol;
            if (protoHandler != null)
                this._protocol = protoHandler.Protocol as OzProtocolStackWithDeviceManager;

            this._baseDeviceType = baseDeviceType;

            this.CSS.Box.Display = BoxDisplay.Inline_Block;
            this.CSS.Box.Width = "100%";
            this.CSSUpdate();
        }

        private void C_OnConnected(object sender, OzConnEventArgs e)
        {
            // Old content is disposed before it is replaced so its resources are not left behind.
            if (this.Content != null)
            {
                this.Content.Dispose();
            }

            this.Content = this.getDeviceManagerGUI();
            this.Refresh();
        }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            if (this.Content != null)
            {
                this.Content.Dispose();
            }

            this.Content = this.getDeviceManagerGUI();
            base.IndexB(requestParams);
        }

        private OzGPC getDeviceManagerGUI()
        {
            // Three checks (no protocol interface, no protocol, a stack without a device manager)
            // all fall back to the same prompt.
            var legoC = this.C as IOzProtocol;
            if (legoC == null)
                return new OzGPC_Label("Please connect first to see the available devices!");

            if (legoC.Protocol == null)
                return new OzGPC_Label("Please connect first to see the available devices!");

            this._protocol = legoC.Protocol as OzProtocolStackWithDeviceManager;
            if (this._protocol == null)
                return new OzGPC_Label("Please connect first to see the available devices!");

            // The entity description of the base device type decides which devices the grid lists,
            // shown as a grid with form selection.
            OzEntityDescription entityDescription = OzEntityDescription.Create(this._baseDeviceType);
            return this._protocol.DeviceManager.Admin(entityDescription, OzAdminTypeForSelection.GridWithFormSelect);
        }

        public override void Dispose()
        {
            if (this.C != null)
            {
                this.C.OnConnected -= this.C_OnConnected;
                this._protocol = null;
            }
            base.Dispose();
        }
    }
}
