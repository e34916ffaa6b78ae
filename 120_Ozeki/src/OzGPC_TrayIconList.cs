/*
 * A vertical, centered list of tray icons that can be added, removed by ID, or hidden and shown.
 * Hiding sets display to none, while showing removes the display property so the item falls back
 * to its default. Both hiding and showing search a copy of the items and ignore unknown IDs.
 */
using System.Linq;

namespace Ozeki
{
    public class OzGPC_TrayIconList : OzGPC_List
    {
        public OzGPC_TrayIconList()
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = "5px";
            CSS.Box.AlignItems = BoxAlignItems.Center;
            CSSUpdate();
        }


        public void AddTrayIcon(OzGPC trayicon)
        {
            Add(trayicon);
            Refresh();
        }

        public void RemoveTrayIcon(string id)
        {
            RemoveById(id);
        }

        public void HideTrayIcon(string id)
        {
            OzGPC item = ItemsCopy.FirstOrDefault(x => x.ID == id);
            if (item == null) return;

            item.CSS.Box.Display = BoxDisplay.None;
            item.RefreshStyle();
        }

        public void ShowTrayicon(string id)
        {
            OzGPC item = ItemsCopy.FirstOrDefault(x => x.ID == id);
            if (item == null) return;

            item.CSS.Box.RemoveCSS(BoxPropertiesEnum.Display);
            item.RefreshStyle();
        }
    }
}
