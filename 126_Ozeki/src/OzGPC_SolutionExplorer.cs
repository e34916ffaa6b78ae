/*
 * Builds the side panel of the robot controller page, a full-width list that holds one grid of
 * connections. The grid comes from the connection manager and is trimmed to a compact,
 * checkbox-driven view.
 */
namespace Ozeki
{
    public class OzGPC_SolutionExplorer : OzGPC_List_FullWidth
    {
        public OzGPC_SolutionExplorer()
        {
            // Connections
            Add(createConnectionsGrid());
        }

        private OzGPC_Grid<OzC> createConnectionsGrid()
        {
            var desc = new OzEntityDescription(typeof(OzC));
            // The plural name is replaced with an HTML link, so the grid's title is a link to the
            // connections list.
            desc.NiceTypeNamePlural = "<a href='?a=Connections' style='color:#303060; font-size:14px;'>Connections</a>";
            var header = desc.Attribute<OzA_ListHeader>() ?? new OzA_ListHeader(); // OzC has no list header of its own: the grid's defaults
            // Turning off row clicks and showing checkboxes means rows are selected by checkbox
            // only.
            header.RowClickBehaviour = OzEnum_RowClickBehaviour.None;
            header.CheckBoxVisible = OzVisibility.Visible;

            var grid = OzConnectionManager.Instance.AdminGridWithoutFilterCombo(desc);
            // Four columns are hidden by index; the indices must follow the column order of the
            // manager's admin grid, or other columns would vanish.
            grid.FilterManager.HideColumns(0);
            grid.FilterManager.HideColumns(5);
            grid.FilterManager.HideColumns(6);
            grid.FilterManager.HideColumns(7);
            grid.Display.HideColumnHeaders = true;
            grid.Display.CheckboxColumnVisible = OzVisibility.Visible;
            grid.FilterManager.CheckBoxesVisible = OzVisibility.Visible;
            grid.AddClass("BlueGrid");

            return grid;
        }
    }
}
