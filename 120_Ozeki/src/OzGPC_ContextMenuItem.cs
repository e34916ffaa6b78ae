/*
 * Wraps one piece of content as a context-menu entry whose model holds the shown content and, for
 * nested menus, the submenu itself. When the wrapped content is a context menu, the entry shows
 * the menu's name with an arrow glyph floated right, carries the submenu as Children and takes the
 * dropdown submenu classes; any other content is shown as it is.
 */
namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_ContextMenuItem_Model), "ContextMenuItem")]
    public class OzGPC_ContextMenuItem : OzGPC
    {
        public OzGPC_ContextMenuItem_Model Model
        {
            get { return base.Model as OzGPC_ContextMenuItem_Model; }
        }

        public OzGPC_ContextMenuItem(OzGPC item)
        {
            OzGPC_ContextMenu menu = item as OzGPC_ContextMenu;
            if (menu != null)
            {
                OzGPC_Label label = new OzGPC_Label("&#9658;", OzGPC_Label.ContentMode.HTML);
                label.CSS.Box.Float = BoxFloat.Right;
                label.CSSUpdate();

                OzGPC_Label menuNameLabel = new OzGPC_Label(menu.Name);

                OzGPC_List menunameList = new OzGPC_List();
                menunameList.Orientation = OzListItemType.Vertical;
                menunameList.CSS.Box.Width = "100%";
                menunameList.CSSUpdate();
                menunameList.Add(menuNameLabel);
                menunameList.Add(label);
                menunameList.Class = "dropdown-toggle";

                Item = menunameList;

                Children = menu;

                base.Class = "dropdown dropdown-submenu";
            }
            else
            {
                Item = item;
            }
        }

        public OzGPC Item
        {
            get { return Model.Content; }
            private set { Model.Content = value; }
        }

        public OzGPC_ContextMenu Children
        {
            get { return Model.Children; }
            private set { Model.Children = value; }
        }

        /// <summary>
        /// The owning menu installs this call as the entry's click handler, so clicking closes the
        /// menu identified by this entry's ID.
        /// </summary>
        public string GetCloseJS()
        {
            return "CloseContextMenu('" + base.ID + "');";
        }

        public override string ToString()
        {
            return Item.ToString();
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            // The check is repeated under the lock because another thread may have finished
            // disposing between the first check and taking the lock.
            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                if (Item != null)
                {
                    Item.Dispose();
                    Item = null;
                }
                if (Children != null)
                {
                    Children.Dispose();
                    Children = null;
                }

                base.Dispose();
            }
        }
    }
}
