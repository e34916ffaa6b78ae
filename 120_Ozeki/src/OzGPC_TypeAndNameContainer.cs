/*
 * Renders a managed item as a horizontal row. With a mini icon, it shows a 16-pixel image followed
 * by the bare name; otherwise, a label of the short type name with the name in parentheses. For
 * OzC items the ID takes the place of the name. The name becomes a link built from the item's URL
 * when one exists, else a plain label, and is kept in Name.
 */
namespace Ozeki
{
    public class OzGPC_TypeAndNameContainer : OzGPC_List
    {
        protected OzGPC Name { get; private set; }

        public OzGPC_TypeAndNameContainer(OzManagedItemWithName item)
        {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "5px";

            OzA_Icon iconAttr = item.EntityDescription.Icon;
            // A missing attribute or an empty mini path both count as having no icon.
            if (iconAttr == null || iconAttr.Mini16x16 == "")
            {
                if (item is OzC)
                {
                    AddName(item, item.EntityDescription.NiceTypeNameShort + " (" + item.ID + ")");
                }
                else
                {
                    AddName(item, item.EntityDescription.NiceTypeNameShort + " (" + item.Name + ")");
                }
            }
            else
            {
                var iconGPC = new OzGPC_Image(iconAttr.Mini16x16);
                iconGPC.CSS.Box.Height = "16px";
                iconGPC.CSS.Box.Width = "16px";
                iconGPC.CSSUpdate();
                Add(iconGPC);

                if (item is OzC)
                {
                    AddName(item, (item as OzC).ID);
                }
                else
                {
                    AddName(item, item.Name);
                }
            }
        }

        private void AddName(OzManagedItemWithName connection, string name)
        {
            string url = connection.GetURL();
            if (string.IsNullOrEmpty(url))
            {
                this.Name = this.Add_Label(name);
            }
            else
            {
                // The link target is the root path with the item's URL as the a query parameter.
                this.Name = this.Add_Link("/?a=" + url, name);
            }
        }
    }
}
