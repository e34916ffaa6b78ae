/*
 * Full-size vertical page with a coloured header, holding an icon and a bold white title, followed
 * by List, the padded inner list that subclasses fill. Subclasses can style text with createTitle
 * and createText. They can also add a refresh icon whose clicks reach the overridable
 * Refresh_OnClick. Dispose detaches that handler before the base disposal.
 */
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// The superclass of a page with a title bar on the top.
    /// The page consists of a header with a title and an optional refresh icon, and a content with a list.
    /// </summary>
    public class PageWithTitleBar : OzGPC_List
    {
        /// <summary>
        /// Content area for subclasses; it fills the page below the header with 10 px padding.
        /// </summary>
        protected OzGPC_List List;
        string _color;
        OzGPC_Image _refresh;

        /// <summary>
        /// Create a PageWithTitle with text on the titlebar. The content will be an OzGPC_List.
        /// </summary>
        public PageWithTitleBar(string title, string color)
        {
            // Stored before the header is built, because createPanelHeader reads it as the header
            // background.
            _color = color;

            setup();

            Add(createPanelHeader(title));
            List = new OzGPC_List();
            List.CSS.Box.Padding = "10px";
            List.CSS.Box.Width = "100%";
            List.CSS.Box.Height = "100%";
            List.CSSUpdate();
            Add(List);
        }

        private void setup()
        {
            Orientation = OzListItemType.Vertical;
            CSS.Box.Width = "100%";
            CSS.Box.Height = "100%";

            CSSUpdate();
        }

        public override void Dispose()
        {
            disposeRefreshIcon();
            base.Dispose();
        }
     
        private OzGPC createPanelHeader(string title)
        {
            OzGPC_List panelHeader = new OzGPC_List();
            panelHeader.Orientation = OzListItemType.Horizontal;
            panelHeader.ItemDistance = "5px";

            panelHeader.CSS.Box.Padding = "5px";
            panelHeader.CSS.Box.MarginTop = "0px";
            panelHeader.CSS.Box.MarginBottom = "10px";
            panelHeader.CSS.Box.Width = "100%";
            panelHeader.CSS.Box.Height = "30px";
            panelHeader.CSS.Background.ColorStr = _color;
            panelHeader.CSSUpdate();

            var img = new OzGPC_Image("Ozeki3D.svg");
            img.CSS.Box.Height = "20px";
            img.CSS.Box.Width = "20px";
            img.CSSUpdate();

            panelHeader.Add(img);

            OzGPC_Label titleLabel = new OzGPC_Label(title);
            titleLabel.CSS.Text.FontWeight = OzFontWeight.Bold;
            titleLabel.CSS.Color.ColorStr = "white";
            titleLabel.CSSUpdate();

            panelHeader.Add(titleLabel);

            return panelHeader;
        }
             

        protected OzGPC createTitle(string titleLabel)
        {
            var label = new OzGPC_Label(titleLabel);            
            
            label.CSS.Color.ColorStr = "#606060";
            label.CSS.Text.FontSize = "48px";
            label.CSS.Text.FontWeight = OzFontWeight.Bold;

            label.CSSUpdate();

            return label;
        }

        protected OzGPC createText(string text)
        {
            var label = new OzGPC_Label(text);
            label.CSS.Text.FontSize = "24px";
            label.CSSUpdate();

            return label;
        }

        /// <summary>
        /// The icon is added to the page itself, not to the header, and its auto left margin pushes
        /// it to the far side. _refresh holds the icon from the latest call, and that is the one
        /// Dispose detaches.
        /// </summary>
        protected void AddRefreshIcon()
        {
            _refresh = new OzGPC_Image("refresh.svg");
            _refresh.CSS.Box.Height = "20px";
            _refresh.CSS.Box.Width = "20px";
            _refresh.CSS.Box.MarginLeft = "auto";
            _refresh.CSS.Box.MarginRight = "2px";
            _refresh.CSSUpdate();
            _refresh.JS.InitScript(OzScriptType.OnClick);
            _refresh.JS.OnClick += Refresh_OnClick;

            Add(_refresh);
        }

        /// <summary>
        /// Does nothing when no icon was added or the icon has no script object.
        /// </summary>
        private void disposeRefreshIcon()
        {
            if (_refresh == null)
                return;
            if (_refresh.JS == null)
                return;
            _refresh.JS.OnClick -= Refresh_OnClick;
        }

        /// <summary>
        /// Empty by default; subclasses override it to react to refresh clicks.
        /// </summary>
        protected virtual void Refresh_OnClick(object sender, OzAjaxUpdateArgs e)
        {
        }
    }
}
