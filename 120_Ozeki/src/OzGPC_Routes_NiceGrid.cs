using System.Linq.Expressions;

namespace Ozeki;

/// <summary>
/// Represents a graphical user interface control that displays a collection of routing rules in a grid format with a nice design.
/// </summary>
public class OzGPC_Routes_NiceGrid : OzGPC_Routes {
    /// <summary>
    /// Represents a graphical user interface control that displays a collection of routing rules in a grid format with a nice design.
    /// </summary>
    public OzGPC_Routes_NiceGrid(Expression<Func<OzRoutingRule, bool>> filter, string href, OzAdminType type) : base(filter, href, type, true) {
    }

    /// <summary>
    /// Keeps the default grid appearance.
    /// </summary>
    protected override void SetGridStyle(OzAdminType type) {
    }
}
