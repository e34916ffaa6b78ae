/*
 * Base preview panel for a grid row: a list laid out vertically with 5px spacing by default that
 * keeps the row it belongs to, so subclasses can restyle that row in an overridden SetRow.
 */
namespace Ozeki
{
    public class OzGPC_GridPreview : OzGPC_List
    {
        protected OzGPC_GridTableRow? Row = null;

        public OzGPC_GridPreview(OzListItemType type = OzListItemType.Vertical, string distance = "5px")
        {
            this.Orientation = type;
            this.ItemDistance = distance;
        }
        public virtual void SetRow(OzGPC_GridTableRow row)
        {
            this.Row = row;
        }
    }
}
