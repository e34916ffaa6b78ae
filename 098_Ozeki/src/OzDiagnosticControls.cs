/*
 * Four dashboard tiles, each a line-chart performance entry whose header row is rebuilt as an icon
 * plus a caption and whose Content is swapped for a detail view. The detail views are a TCP/UDP
 * port list, the message engine page, the HTTP session grid and the item manager grid. The two
 * grids come from their managers' Admin calls and are set to show 500 rows per page.
 */
namespace Ozeki
{
    public class OzGPC_UsedPorts_Icon : OzGPC_PerformanceEntry_LineChart
    {
        public OzGPC_UsedPorts_Icon()
        {
            // The existing class string is extended, not replaced, so the base class's own styling
            // survives alongside SystemIcon.
            string CurrentClass = this.Class + " SystemIcon";
            this.Class = CurrentClass;

            // Clearing first drops whatever the base constructor put in the header row, so only
            // this icon and caption remain.
            HorizontalList.Clear();
            OzGPC_Image icon = new OzGPC_Image("OzGPC_UsedPorts_Icon.svg", "details");
            icon.CSS.Box.MinWidth = "50px";
            icon.CSS.Box.MinHeight = "30px";
            icon.CSSUpdate();
            icon.Class = "LittleChart";
            HorizontalList.Add(icon, "auto", "30px");
            OzGPC_SystemData name = new OzGPC_SystemData("Used ports");
            name.SystemInfo.Class = "SystemInfoLittleChart";
            HorizontalList.Add(name);

            this.Content = new OzGPC_PortResourceList();
        }
    }


    public class OzGPC_Engine_Icon : OzGPC_PerformanceEntry_LineChart
    {
        public OzGPC_Engine_Icon()
        {
            string CurrentClass = this.Class + " SystemIcon";
            this.Class = CurrentClass;

            OzGPC_Image icon = new OzGPC_Image("Page_Engine_icon.svg", "details");
            icon.CSS.Box.PaddingLeft = "10px";
            icon.CSS.Box.PaddingRight = "10px";
            icon.CSSUpdate();
            OzGPC_SystemData name = new OzGPC_SystemData("Message engine");
            name.SystemInfo.Class = "SystemInfoLittleChart";
            // Here the clear comes after the icon and caption are built but before they are added,
            // giving the same header as the other tiles.
            HorizontalList.Clear();
            HorizontalList.Add(icon, "auto", "30px");
            HorizontalList.Add(name);

            this.Content = new Page_Engine();
        }
    }

    public class OzGPC_HttpSessions_Icon : OzGPC_PerformanceEntry_LineChart
    {
        public OzGPC_HttpSessions_Icon()
        {
            this.AddClass("SystemIcon");
            HorizontalList.Clear();
            OzGPC_Image icon = new OzGPC_Image("Cloud_TypeIcon.svg", "details");
            icon.CSS.Box.MinWidth = "50px";
            icon.CSS.Box.MinHeight = "30px";
            icon.CSSUpdate();
            icon.Class = "LittleChart";
            HorizontalList.Add(icon, "auto", "30px");
            OzGPC_SystemData name = new OzGPC_SystemData("Http  sessions");
            name.SystemInfo.Class = "SystemInfoLittleChart";
            HorizontalList.Add(name);

            // If Admin returns any other control type, the as cast yields null and the next line
            // throws a NullReferenceException.
            OzGPC_Grid<OzHttpSession> grid = OzHttpSessionManager.Instance.Admin(OzAdminType.Grid) as OzGPC_Grid<OzHttpSession>;
            grid.Display.ItemsPerPage = 500;
            this.Content = grid;
        }
    }

    public class OzGPC_ItemManagers_Icon : OzGPC_PerformanceEntry_LineChart
    {
        public OzGPC_ItemManagers_Icon()
        {
            this.AddClass("SystemIcon");
            HorizontalList.Clear();
            OzGPC_Image icon = new OzGPC_Image("grid.svg", "details");
            icon.CSS.Box.MinWidth = "50px";
            icon.CSS.Box.MinHeight = "30px";
            icon.CSSUpdate();
            icon.Class = "LittleChart";
            HorizontalList.Add(icon, "auto", "30px");
            OzGPC_SystemData name = new OzGPC_SystemData("Item managers");
            name.SystemInfo.Class = "SystemInfoLittleChart";
            HorizontalList.Add(name);

            // The grid is built from the entity description registered for IOzItemManagerDisplay,
            // passed together with the grid admin type.
            OzEntityDescription itemManagersDescription = OzEntityDescription<IOzItemManagerDisplay>.Get;
            OzGPC_Grid<OzItemManager> grid = OzItemManagerManager.Instance.Admin(itemManagersDescription, OzAdminType.Grid) as OzGPC_Grid<OzItemManager>;
            grid.Display.ItemsPerPage = 500;
            this.Content = grid;
        }
    }

    
}
