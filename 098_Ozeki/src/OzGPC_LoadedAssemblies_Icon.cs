/*
 * Entry that replaces the inherited chart row with an extension icon and a "Loaded assemblies"
 * label. Its content is the loaded-assembly manager's admin grid, with filter checkboxes hidden
 * and up to 500 rows per page.
 */
namespace Ozeki
{
    public class OzGPC_LoadedAssemblies_Icon : OzGPC_PerformanceEntry_LineChart
    {
        public OzGPC_LoadedAssemblies_Icon() 
            : base()
        {
            AddClass("SystemIcon");

            HorizontalList.Clear(false);

            var image = new OzGPC_Image("Extension_TypeIcon.svg", "details");
            image.CSS.Box.MinWidth = "50px";
            image.CSS.Box.MinHeight = "30px";
            image.CSSUpdate();
            image.Class = "LittleChart";

            HorizontalList.Add(image, "auto", "30px");

            var assembliesData = new OzGPC_SystemData("Loaded assemblies");
            assembliesData.SystemInfo.Class = "SystemInfoLittleChart";
            HorizontalList.Add(assembliesData);

            // The grid comes from the singleton manager, so the first use of this entry also scans
            // the loaded assemblies.
            var assemblyGrid = OzLoadedAssemblyManager.Instance.Admin(OzAdminType.Grid) as OzGPC_Grid<OzLoadedAssembly>;
            assemblyGrid.FilterManager.CheckBoxesVisible = OzVisibility.Hidden;
            assemblyGrid.Display.ItemsPerPage = 500;

            Content = assemblyGrid;

            return;
        }
    }
}
