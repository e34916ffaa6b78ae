/*
 * Builds a performance line-chart entry for threads, with an icon and a "Threads" data label in
 * its header row and the thread module manager's admin grid, paged at 500 rows, as its body.
 */
using Ozeki.Common; using Ozeki.Gui;

namespace Ozeki {
    public class OzGPC_Threads_Icon : OzGPC_PerformanceEntry_LineChart {
        public OzGPC_Threads_Icon() : base() {
            AddClass("SystemIcon");
            HorizontalList.Clear(false);
            OzGPC_Image icon = new OzGPC_Image("Threads_TypeIcon.svg", "details");
            icon.CSS.Box.MinWidth = "50px"; icon.CSS.Box.MinHeight = "30px"; icon.CSSUpdate();
            icon.Class = "LittleChart";
            HorizontalList.Add(icon, "auto", "30px");

            OzGPC_SystemData systemData = new OzGPC_SystemData("Threads");
            systemData.SystemInfo.Class = "SystemInfoLittleChart";
            HorizontalList.Add(systemData);

            // Casting through object lets `as` be tried on any returned type; if the admin view is
            // not an OzGPC_Grid<OzThreadModule>, grid is null and the next line throws.
            OzGPC_Grid<OzThreadModule> grid = (object)OzThreadModuleManager.Instance.Admin(OzAdminType.Grid) as OzGPC_Grid<OzThreadModule>;
            grid.Display.ItemsPerPage = 500; Content = grid;
        }
    }
}
