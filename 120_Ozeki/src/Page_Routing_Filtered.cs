using System.Linq.Expressions;

namespace Ozeki;

/// <summary>
/// Provides a graphical user interface component that displays a filtered grid of routing rules.
/// </summary>
public class Page_Routing_Filtered : OzGPC_List {
    /// <summary>
    /// Gets the grid that lists the routing rules.
    /// </summary>
    public OzGPC_Grid<OzRoutingRule> Grid { get; private set; }

    /// <summary>
    /// Provides a graphical user interface component that displays a filtered grid of routing rules.
    /// </summary>
    public Page_Routing_Filtered(Expression<Func<OzRoutingRule, bool>> category, OzAdminType type = OzAdminType.Grid) {
        Orientation = OzListItemType.Vertical;
        ItemDistance = "0";
        CSS.Box.Height = "100%";
        CSS.Box.Width = "100%";
        CSSUpdate();

        if (type == OzAdminType.Grid) {
            // The Grid type shows the grid alone and hides checkboxes and removal, so rows cannot
            // be deleted from this list.
            Grid = (OzRoutingRuleManager.Instance.Admin(OzAdminType.Grid) as OzGPC_Grid<OzRoutingRule>)!;
            Grid.FilterManager.CheckBoxesVisible = OzVisibility.Hidden;
            Grid.Display.RemoveVisible = OzVisibility.Hidden;

            Add(Grid);
        }
        else {
            // Any other type embeds the whole grid-with-form control while Grid points to its
            // inner grid.
            var gpc = OzRoutingRuleManager.Instance.Admin(OzAdminType.GridWithForm) as OzGPC_GWF<OzRoutingRule>;
            Grid = gpc!.Grid;

            Add(gpc);
        }

        // The category expression becomes the grid's default filter, restricting which rules are
        // listed.
        Grid.FilterManager.Filter.Default = category;
    }
}
