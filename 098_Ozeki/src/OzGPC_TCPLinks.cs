/*
 * Builds a performance line-chart entry for TCP connections, with an icon and a "TCP connections"
 * data label in its header row and the TCP client manager's admin grid as its body.
 */
using Ozeki.Common;
using Ozeki.Gui;

namespace Ozeki {
    public class OzGPC_TCPLinks : OzGPC_PerformanceEntry_LineChart {
        public OzGPC_TCPLinks() {
            Class += " SystemIcon";

            OzGPC_Image icon = new OzGPC_Image("OzGPC_UsedPorts_Icon.svg", "details");
            icon.CSS.Box.MinWidth = "50px"; icon.CSS.Box.MinHeight = "30px"; icon.CSSUpdate();

            OzGPC_SystemData systemData = new OzGPC_SystemData("TCP connections");
            systemData.SystemInfo.Class = "SystemInfoLittleChart";

            // Empties the header row first, so the icon and label added next are laid out in it.
            HorizontalList.Clear(false);
            HorizontalList.Add(icon, "auto", "30px");
            HorizontalList.Add(systemData);

            Content = OzP_TCPClient_Manager.Instance.Admin(OzAdminType.Grid);
        }
    }
}
