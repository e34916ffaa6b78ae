/*
 * A horizontal row showing the connection's short type name and a pop-up with its short
 * description as HTML.
 */
namespace Ozeki
{
    public class OzGPC_TypeWithDescription : OzGPC_List
    {
        public OzGPC_TypeWithDescription(OzC c)
        {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "5px";
            this.Add_Label(c.EntityDescription.NiceTypeNameShort, "auto", "auto");
            Add(new OzGPC_PopUpDesc(c.GetShortDescGPC().GetHTML()));
        }
    }
}
