/*
 * Builds dashboard tiles and the container for the quick start page. Each OzGPC_DashboardIcon
 * constructor turns its title and text into labels and passes them to init. init lays out an icon
 * next to a vertical stack of labels in a horizontal flex row. Unless href is empty, it wraps that
 * row in a hyperlink that opens in a new page. Page_QuickStart is a horizontal flex container that
 * subclasses fill through CreateColumns, and it adds QuickStart.css to the page head.
 */
using Ozeki;

namespace Ozeki
{

    public class OzGPC_DashboardIcon : OzGPC_List
    {
        /// <summary>
        /// Holds the inner row of icon and labels, so Dispose can release it.
        /// </summary>
        public OzGPC_List List;

        /// <summary>
        /// These image file names are for callers to pass as the icon argument.
        /// </summary>
        public const string home_icon = "img_home.svg";
        public const string keyword_moderation_icon = "img_keyword_moderation.svg";
        public const string keyword_moderation_mini_icon = "img_keyword_moderation_mini.svg";
        public const string SMSwall_display_icon = "img_SMSwall_display.svg";
        public const string SMSwall_background_icon = "img_SMSwall_background.svg";
        public const string plug_sms_icon = "img_plug_sms.svg";

        public OzGPC_DashboardIcon(string href, string icon, string title, string text, bool active = false)
        {
            var titleLabel = new OzGPC_Label(title);
            var textLabel = new OzGPC_Label(text);
            init(href, icon, titleLabel, textLabel, null, active);
        }

        public OzGPC_DashboardIcon(string href, string icon, OzGPC_Label titleLabel, string text, bool active = false)
        {
            var textLabel = new OzGPC_Label(text);
            init(href, icon, titleLabel, textLabel, null, active);
        }

        public OzGPC_DashboardIcon(string href, string icon, OzGPC_Label titleLabel, OzGPC_Label textLabel, bool active = false)
        {
            init(href, icon, titleLabel, textLabel, null, active);
        }

        public OzGPC_DashboardIcon(string href, string icon, OzGPC_Label titleLabel, OzGPC_Label textLabel, OzGPC extraInfo, bool active = false)
        {
            init(href, icon, titleLabel, textLabel, extraInfo, active);
        }

        private void init(string href, string icon, OzGPC_Label titleLabel, OzGPC_Label textLabel, OzGPC extraInfo, bool active)
        {
            // An active tile gets an extra CSS class so it can be styled differently.
            if(active)
                AddClass("OzDashboardIconActive");

            this.List = new OzGPC_List() { Orientation = OzListItemType.Horizontal_Flex };
            // The height change only takes effect after CSSUpdate is called.
            List.CSS.Box.Height = "auto";
            List.CSSUpdate();
            var image = new OzGPC_Image(icon) { Class = "OzDashboardIcon" };
            List.Add(image);

            // Overwrites the font, colour, weight and margin of the label the caller passed in, so
            // a label given to the constructor is changed in place.
            titleLabel.FontSize = 16;
            titleLabel.ColorStr = "#006fb6";
            titleLabel.Bold = true;
            titleLabel.CSS.Box.MarginTop = "12px";
            titleLabel.CSSUpdate();

            textLabel.FontSize = 12;
            textLabel.ColorStr = "black";
            var labelList = new OzGPC_List() { ItemDistance = "3px" };
            labelList.Add(titleLabel);
            labelList.Add(textLabel);
            // Optional extra content, placed under the text label.
            if (extraInfo != null)
                labelList.Add(extraInfo);

            List.Add(labelList);

            // Only an empty href adds the row without a link. Any other value wraps the row in a
            // hyperlink that opens in a new page.
            if (href == string.Empty)
            {
                Add(List);
                return;
            }

            OzGPC_Hyperlink hyperlink = new OzGPC_Hyperlink(href, List, OzTargetPage._blank);
            hyperlink.Class = "ozdashboard-icon-and-content";
            Add(hyperlink);
        }

        public override void Dispose()
        {
            // The first check skips the lock when the tile is already disposed. The second check,
            // inside the lock, stops a concurrent Dispose that got past the first check from
            // running twice.
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                if (List != null) { 
                    // The row is disposed and cleared before the base dispose.
                    List.Dispose();
                    List = null;
                }

                base.Dispose();
            }
        }
    }

	public class Page_QuickStart : OzGPC_List {
        public Page_QuickStart() : base() {
			Orientation = OzListItemType.Horizontal_Flex;
            ItemDistance = "0";
            // init runs from this constructor, so a subclass's CreateColumns override runs before
            // that subclass's own constructor body.
            init();
        }

        protected void init() {
            CSS.Box.Flex = "1";
            CSSUpdate();
            CreateColumns();
            AddClass("Dashboard");
        }

        /// <summary>
        /// Empty here; subclasses override this to add their columns.
        /// </summary>
        protected virtual void CreateColumns() {
        }

        protected override System.Collections.Generic.List<OzHtmlHead> HeadElements() {
            // Keeps the base head elements and adds the quick start stylesheet to them.
            var headElements = base.HeadElements();
            headElements.Add(new OzHtmlHead_CSS("QuickStart.css"));
            return headElements;
        }
    }
}
