/*
 * Builds one front-menu entry: an icon on the left and, on the right, a vertical stack with a
 * title over a smaller hint. The icon, the title and the hint are each wrapped in a hyperlink to
 * the same href, so a click on any of them goes to the same place. The title and the hint are
 * first styled as labels, then wrapped, and then the wrapper gets its own styling.
 */
namespace Ozeki
{
    /// <summary>
    ///  Menu item
    /// </summary>
    public class OzGPC_FrontMenuItem : OzGPC_List
    {
        /// <summary>
        /// hyper link of menu icon
        /// </summary>
        public OzGPC_FrontMenuItem(string href, string iconpath, string title, string hint, string color)
        {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "8px";

            OzGPC_Image icon = new OzGPC_Image(iconpath);
            icon.CSS.Box.MarginTop = "5px";
            icon.CSS.Box.MarginLeft = "3px";
            icon.CSSUpdate();

            // Declared as the base type OzGPC so that the same variable can later hold the
            // hyperlink that wraps this label.
            OzGPC title_label = new OzGPC_Label(title);
            title_label.CSS.Text.FontSize = "15px";
            title_label.CSS.Text.LineHeight = "16px";
            title_label.CSS.Color.ColorStr = color;
            title_label.CSS.Text.TextDecoration = TextDecoration.None;
            title_label.CSSUpdate();
            // From here on the variable refers to the hyperlink, which contains the styled label,
            // so the CSS lines below style the link and not the text.
            title_label = new OzGPC_Hyperlink(href, title_label);
            // The underline is turned off on the link as well as on the inner label.
            title_label.CSS.Text.TextDecoration = TextDecoration.None;
            title_label.CSS.Box.Margin = "0px";
            title_label.CSS.Box.Padding = "0px";
            title_label.CSSUpdate();

            OzGPC hint_label = new OzGPC_Label(hint);
            hint_label.CSS.Text.FontSize = "11px";
            hint_label.CSS.Text.LineHeight = "13px";
            hint_label.CSS.Color.ColorStr = color;
            hint_label.CSS.Text.TextDecoration = TextDecoration.None;
            hint_label.CSSUpdate();
            hint_label = new OzGPC_Hyperlink(href, hint_label);
            hint_label.CSS.Text.TextDecoration = TextDecoration.None;
            hint_label.CSS.Box.Margin = "0px";
            hint_label.CSS.Box.Padding = "0px";
            hint_label.CSSUpdate();

            OzGPC_List list = new OzGPC_List();
            list.Orientation = OzListItemType.Vertical;
            // The negative spacing pulls the 13px-line hint up close to the 16px-line title.
            list.ItemDistance = "-3px";
            list.CSS.Box.MarginTop = "5px";
            list.CSSUpdate();
            list.Add(title_label);
            list.Add(hint_label);

            // The icon is wrapped in its own hyperlink only here, as it is added.
            Add(new OzGPC_Hyperlink(href, icon));
            Add(list);
        }

    }
}
