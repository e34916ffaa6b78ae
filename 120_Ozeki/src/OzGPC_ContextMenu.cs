/*
 * Builds a named context menu as a list of entries, each wrapped in a context-menu item that shows
 * inline-block and closes the menu when clicked. The Name is what a parent entry shows when this
 * menu is nested as a submenu.
 */
namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_ContextMenu_Model), "ContextMenu")]
    public class OzGPC_ContextMenu : OzGPC_List
    {
        public string Name { get; private set; }

        public OzGPC_ContextMenu(string name)
        {
            Name = name;
        }

        private OzGPC_ContextMenu_Model Model
        {
            get { return base.Model as OzGPC_ContextMenu_Model; }
        }

        public OzGPC_ContextMenuItem AddMenuItem(OzGPC menuItem)
        {
            OzGPC_ContextMenuItem item = new OzGPC_ContextMenuItem(menuItem);

            item.CSS.Box.Display = BoxDisplay.Inline_Block;
            item.CSSUpdate();

            item.JS.Script.InitScript(OzScriptType.OnClick);

            item.JS.Script.OnClick.Function = new OzJSFunction(item.GetCloseJS());
            Add<OzGPC_ContextMenuItem>(item);
            return item;
        }

        public OzGPC_ContextMenuItem AddMenuItem(string menuItemText)
        {
            return AddMenuItem(new OzGPC_Label(menuItemText));
        }
    }
}
