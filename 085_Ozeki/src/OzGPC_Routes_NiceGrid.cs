/*
 * Shows routing rules in a grid, passing true to the base and applying no grid style.
 */
namespace Ozeki
{
    internal class OzGPC_Routes_NiceGrid : OzGPC_Routes
    {
        public OzGPC_Routes_NiceGrid(System.Linq.Expressions.Expression<System.Func<OzRoutingRule, bool>> filter, System.String href, OzAdminType type = OzAdminType.GridWithForm) : base(filter, href, type, true)
        {
        }

        /// <summary>
        /// Empty override, so the base's grid styling does nothing here.
        /// </summary>
        protected override void SetGridStyle(OzAdminType type)
        {
        }
    }
}
