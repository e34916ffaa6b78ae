/*
 * Appends a Devices tab, which lists this connection's OzC_LegoDev devices, after the tabs the
 * base class provides.
 */
using System.Collections.Generic;

namespace Ozeki
{
    partial class OzC_LegoConn
    {
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            var tabs = base.GetTabs(r);
            
            var devicesPage = new Page_DeviceManager_DeviceList(this, typeof(OzC_LegoDev));
            var tab = new OzProvidedTabPage("Devices", devicesPage, "events.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton", false);
            tabs.Add(tab);
            return tabs;
        }
    }
}
