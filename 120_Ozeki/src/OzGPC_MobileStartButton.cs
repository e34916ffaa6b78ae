/*
 * Builds a collapsible start menu: an image that toggles a hidden list with jQuery when clicked.
 * That list holds three sub-lists for application, main and help links. The constructor creates
 * the menu and its sections before adding the button and the menu. The Add*Link methods append
 * hyperlink rows to the matching section, so links appear in the order they are added.
 */
namespace Ozeki
{
    /// <summary>
    /// The start button of the desktop on small screens: an icon that opens a list of the
    /// applications, the main links and the help links.
    /// </summary>
    public class OzGPC_MobileStartButton : OzGPC_List
    {
        private readonly OzGPC_List _menu;
        private readonly OzGPC_List _apps;
        private readonly OzGPC_List _main;
        private readonly OzGPC_List _help;

        public OzGPC_MobileStartButton(string icon)
        {
            Orientation = OzListItemType.Vertical;
            AddClass("MobileStartButton");

            var button = new OzGPC_Image(icon);
            button.AddClass("MobileStartButtonIcon");

            _menu = new OzGPC_List { Orientation = OzListItemType.Vertical };
            _menu.AddClass("MobileStartMenu");
            // The menu starts hidden with display none, and the click script toggles it by its ID.
            _menu.CSS.Box.Display = BoxDisplay.None;
            _menu.CSSUpdate();
            button.JS.Script.InitScript(OzScriptType.OnClick, "$('#" + _menu.ID + "').toggle();");

            _apps = section("MobileStartMenuApps");
            _main = section("MobileStartMenuMain");
            _help = section("MobileStartMenuHelp");

            Add(button);
            Add(_menu);
        }

        /// <summary>
        /// Each call appends a new section to the menu, so the order of the calls in the
        /// constructor is the order on screen.
        /// </summary>
        private OzGPC_List section(string cls)
        {
            var list = new OzGPC_List { Orientation = OzListItemType.Vertical };
            list.AddClass(cls);
            _menu.Add(list);
            return list;
        }

        private static OzGPC link(string text, string url, string icon)
        {
            // A horizontal row with an optional 16x16 icon and the text, wrapped in a hyperlink
            // that opens in the same page.
            var row = new OzGPC_List { Orientation = OzListItemType.Horizontal, ItemDistance = "6px" };
            if (!string.IsNullOrEmpty(icon))
            {
                var img = new OzGPC_Image(icon);
                img.AddClass("Icon16x16");
                row.Add(img);
            }
            row.Add(new OzGPC_Label(text));
            return new OzGPC_Hyperlink(url, row, OzTargetPage._self);
        }

        /// <summary>
        /// Adds the link of an installed application.
        /// </summary>
        public void AddAppLink(string text, string url, string icon, OzApp app)
        {
            _apps.Add(link(text, url, icon));
        }

        public void AddMainLink(string text, string url, string icon)
        {
            _main.Add(link(text, url, icon));
        }

        public void AddHelpLink(string text, string url, string icon)
        {
            _help.Add(link(text, url, icon));
        }
    }
}
