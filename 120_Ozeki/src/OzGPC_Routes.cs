using System.Linq.Expressions;

namespace Ozeki;

/// <summary>
/// Provides a GUI container for displaying a grid of routing rules matching a filter expression.
/// </summary>
public class OzGPC_Routes : OzGPC_BluePanel {
    /// <summary>
    /// The page that hosts the grid of routing rules.
    /// </summary>
    public Page_Routing_Filtered PageGrid;

    /// <summary>
    /// Created only when a footer link href is given; null means the footer has no count label.
    /// </summary>
    OzGPC_Label? _labelCount;
    /// <summary>
    /// Set by the item-count event and consumed on the next AJAX update, so the label is recomputed
    /// on the refresh path only.
    /// </summary>
    bool itemCountChangedflag = false;

    /// <summary>
    /// Provides a GUI container for displaying a grid of routing rules matching a filter expression.
    /// </summary>
    public OzGPC_Routes(Expression<Func<OzRoutingRule, bool>> filter, string href, OzAdminType type, bool hideAdvanced) {
        CSS.Box.Height = "100%";
        CSSUpdate();

        PageGrid = new Page_Routing_Filtered(filter, type);
        PageGrid.Grid.AddClass("BlueGrid");

        PageGrid.Grid.ItemManager.OnItemCountChanged += ItemManager_OnItemCountChanged;
        PageGrid.Grid.Model.Footer = createGridFooter(href);

        // IgnoreProperties is replaced rather than appended to, so only the Advanced column is
        // hidden.
        if (hideAdvanced) {
            PageGrid.Grid.Display.IgnoreProperties = [];
            PageGrid.Grid.Display.IgnoreProperties.Add("Advanced");
        }

        SetGridStyle(type);

        Add(PageGrid);
    }

    OzGPC createGridFooter(string href) {
        var layout = new OzGPC_List();

        if (!String.IsNullOrEmpty(href)) {
            layout.ItemDistance = "0";
            layout.CSS.Box.Flex = "100 1 0";
            layout.CSS.Box.JustifyContent = BoxJustifyContent.Space_Between;
            layout.CSS.Box.MinHeight = "40px";
            layout.CSS.Box.Margin = "0.5em";
            layout.CSSUpdate();

            layout.Add(createAddNewRouteLink(href));
            layout.Add(createFooterLabel());
        }

        // Runs after the label is created so the initial count is shown; with no href the label is
        // null and this returns at once.
        updateFooterLabel_RouteCount(false);

        return layout;
    }

    OzGPC createAddNewRouteLink(string href) {
        // The form-open link is appended to the caller's href, then the whole value is
        // HTML-encoded with a no-cache suffix so the page is not served from cache.
        href += OzGPC_OpenNewForm.GetOpenLink(typeof(OzRoutingRule).Name);

        var hyperlink = new OzGPC_Hyperlink($"?a={OzHttpUtility.HtmlEncode(href)}{CyneTraStrings.NoCacheRandomString()}", "Add new route...") {
            Content = {
                CSS = {
                    Text = {
                        TextDecoration = TextDecoration.Underline
                    }
                }
            }
        };

        hyperlink.Content.CSSUpdate();

        return hyperlink;
    }

    /// <summary>
    /// Sets the appearance of the grid according to the administration type.
    /// </summary>
    protected virtual void SetGridStyle(OzAdminType type) {
        if (type == OzAdminType.Grid) {
            PageGrid.Grid.Display.HeadVisibility = OzVisibility.Hidden;
            PageGrid.Grid.Model.IsFooterHidden = true;
        }
    }

    /// <summary>
    /// Performs AJAX update if needed for the specified request parameters.
    /// </summary>
    protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams request) {
        // The footer is refreshed before the base update so the new count goes out in the same
        // response.
        updateFooterLabel_IfChanged();
        base.IndexAjax_UpdateIfNeeded(request);
    }

    /// <summary>
    /// Creates a filtered grid control for routing packets based on the specified filter, title, and filter options.
    /// </summary>
    public static OzGPC_Routes CreateFilterGrid(Expression<Func<OzRoutingRule, bool>> filter, string title, bool addfilters) {
        var ret = new OzGPC_Routes(filter, string.Empty, OzAdminType.GridWithForm, false);
        ret.CSS.Box.Width = "100%";
        ret.CSSUpdate();

        if (addfilters) {
            ret.PageGrid.Grid.FilterManager.AddComboGenericFilter<OzC>(null, x => x.Source, "- Source -");
            ret.PageGrid.Grid.FilterManager.AddComboGenericFilter<OzC>(null, x => x.Destination, "- Destination -");
        }

        // OzGPC_Grid<indexItem>。Display。Title may be changed below.
        if ((ret.PageGrid.Grid.Display.Title) is OzGPC_Label label) {
            label.Text = title;
        }

        return ret;
    }

    /// <summary>
    /// Releases the resources used by the OzGPC_Routes instance and removes event handlers to prevent memory leaks.
    /// </summary>
    public override void Dispose() {
        // Checked again inside the lock so two concurrent Dispose calls release the handler and
        // label only once.
        if (IsDisposed) {
            return;
        }

        lock (SYNC) {
            if (IsDisposed) {
                return;
            }

            disposeGrid();
            disposeFooterLabel();

            base.Dispose();
        }
    }

    void disposeGrid() {
        if (PageGrid == null) {
            return;
        }

        if (PageGrid.Grid != null) {
            // The event handler is detached so the item manager does not keep this disposed panel
            // alive.
            PageGrid.Grid.ItemManager.OnItemCountChanged -= ItemManager_OnItemCountChanged;
        }
    }

    OzGPC createFooterLabel() {
        _labelCount = new OzGPC_Label();

        return _labelCount;
    }

    void updateFooterLabel_RouteCount(bool refresh) {
        if (_labelCount == null) {
            return;
        }

        int count = 0;

        if (!refresh) {
            // On the initial build the count comes from the manager with the grid filter applied,
            // falling back to the filter total when no where clause exists.
            var where = PageGrid.Grid.ItemManager.Select().GetWhereClause(PageGrid.Grid.Filter);

            if (where != null) {
                count = PageGrid.Grid.ItemManager.Select().Count(where);
            }
            else {
                count = PageGrid.Grid.Filter.Total;
            }
        }
        else {
            count = PageGrid.Grid.Filter.Total;
        }

        // Example: 1 gives "1 route installed.", 0 or 3 give "0 routes installed." or "3 routes
        // installed.".
        var text = count != 1 ? count.ToString() + " routes installed." : count.ToString() + " route installed.";

        // The label is changed and pushed to the client only when the text actually differs.
        if (_labelCount.Text != text) {
            _labelCount.Text = text;

            if (refresh) {
                _labelCount.Refresh();
            }
        }
    }

    void ItemManager_OnItemCountChanged(object? sender, EventArgs e) {
        itemCountChangedflag = true;
    }

    void updateFooterLabel_IfChanged() {
        if (itemCountChangedflag) {
            updateFooterLabel_RouteCount(true);
            itemCountChangedflag = false;
        }
    }

    void disposeFooterLabel() {
        if (_labelCount == null) {
            return;
        }

        _labelCount.Dispose();
        _labelCount = null;
    }
}
