/*
 * Toolbar icon restyled as a blue toolbar button through extra CSS classes and a stylesheet, with
 * methods that mark it by background colour.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Ozeki
{
    public class OzGPC_ToolbarButton : OzGPC_ToolbarIcon
    {
        public const string Class_BlueToolbarButton = "BlueToolbarButton";

        protected override List<OzHtmlHead> HeadElements()
        {
            var list = base.HeadElements();

            list.Add(new OzHtmlHead_CSS("BlueToolbar.css"));

            return list;
        }
        public OzGPC_ToolbarButton(string imgPath, string caption)
            : this(imgPath,caption, null)
        { }

        public OzGPC_ToolbarButton(string imgPath, string caption, string hint)
            : base(imgPath, caption, hint)
        {
            Class += " " + Class_BlueToolbarButton;
            Image.Class = "BlueToolbarImage";
            Label.Class = "BlueToolbarLabel";
        }

        /// <summary>
        /// Sets the background to the given colour, red by default, and the border to a fixed blue;
        /// the Refresh call runs only when refresh is true.
        /// </summary>
        public void HighLight(string color = "#ff3030", bool refresh = false)
        {
            this.CSS.Background.ColorStr = color;
            this.CSS.Border.ColorStr = "#4E6BA0";
            this.CSSUpdate();

            if (refresh)
                this.Refresh();
        }

        /// <summary>
        /// Sets the background back to white and the border to the same blue that HighLight uses.
        /// </summary>
        public void UnHighLight(bool refresh = false)
        {
            this.CSS.Background.ColorStr = "white";
            this.CSS.Border.ColorStr = "#4E6BA0 ";
            this.CSSUpdate();

            if (refresh)
                this.Refresh();
        }


    }
}
