/*
 * Builds a titled menu section: a vertical list holding a coloured label on top and a nested list,
 * Group, below it. Callers add their menu items to Group. Dispose releases Group under the SYNC
 * lock, using the same double IsDisposed check, and then calls the base Dispose.
 */
using Ozeki.Common;
using Ozeki.Libs;

namespace Ozeki
{
    /// <summary>
    ///  Menu group
    /// </summary>
    public class OzGPC_FrontMenuGroup : OzGPC_List
    {
        /// <summary>
        ///  Group list
        /// </summary>
        public OzGPC_List Group;

        /// <summary>
        /// arrange menu list to group
        /// </summary>
        public OzGPC_FrontMenuGroup(string title, string color)
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = "4px";

            // The title label sits 4px above Group, while items inside Group are spaced 8px apart.
            OzGPC_Label label = new OzGPC_Label(title);
            label.CSS.Text.FontSize = "15px";
            label.CSS.Text.FontWeight = OzFontWeight.Normal;
            label.CSS.Box.MarginLeft = "4px";
            // The color argument is parsed as an HTML colour string.
            label.CSS.Color.Color = OzColorTranslator.FromHtml(color);
            label.CSSUpdate();

            // Group is public so that callers can fill it with items after construction.
            Group = new OzGPC_List();
            Group.Orientation = OzListItemType.Vertical;
            Group.ItemDistance = "8px";

            Add(label);
            Add(Group);
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            lock (SYNC)
                if (IsDisposed)
                    return;
                else
                {
                    if (Group != null)
                    {
                        // Group is nulled after disposal so that the public field no longer
                        // exposes a disposed list.
                        Group.Dispose();
                        Group = null;
                    }
                    base.Dispose();
                }
        }


    }
}
