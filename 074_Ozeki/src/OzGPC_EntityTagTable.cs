/*
 * Lists the tags attached to one owner as pairs of a bold "Type:" label and a value. On each
 * IndexB the component clears itself and queries the entity tag records that match both the owner
 * type ID and the owner ID, skipping tags whose value is empty.
 */
using System.Linq;

namespace Ozeki
{
    public class OzGPC_EntityTagTable : OzGPC_List
    {
        string _entityTypeID;
        string _entityID;

        public OzGPC_EntityTagTable(string entityTypeID, string entityID)
        {
            _entityID = entityID;
            _entityTypeID = entityTypeID;
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            base.Clear(false);
            base.Add(createTable());
        }

        OzGPC createTable()
        {
            var tags = OzEntityTagManager.Instance.Select()
                .Where(x => x.OwnerTypeID == _entityTypeID && x.OwnerID == _entityID)
                .Query();

            // With no matching records a null component is returned. If records exist but every
            // value is empty, an empty list is returned instead.
            if (tags.Count == 0)
            {
                return new OzGPC_Null();
            }

            var list = new OzGPC_List();
            list.ItemDistance = "3px";
            foreach (var tag in tags)
            {
                if (addTagToTable(tag, out OzGPC_List gpc))
                {
                    list.Add<OzGPC_List>(gpc);
                }
            }

            return list;
        }

        private bool addTagToTable(OzEntityTag tag, out OzGPC_List gpc)
        {
            gpc = null;

            // A tag with a null or empty Value produces no row; the out component stays null and
            // the caller skips it.
            if (string.IsNullOrEmpty(tag.Value))
            {
                return false;
            }

            OzGPC_Label lName = new OzGPC_Label(tag.TagType.Name + ":");
            // Caps the type-name label at 80px wide.
            lName.CSS.Box.MaxWidth = "80px";
            lName.CSS.Text.FontWeight = OzFontWeight.Bold;
            lName.CSSUpdate();

            OzGPC_Label lValue = new OzGPC_Label(tag.Value);
            lValue.CSSUpdate();

            gpc = new OzGPC_List();
            gpc.Orientation = OzListItemType.Horizontal;
            gpc.ItemDistance = "3px";
            gpc.Add<OzGPC_Label>(lName);
            gpc.Add<OzGPC_Label>(lValue);

            return true;
        }
    }
}
