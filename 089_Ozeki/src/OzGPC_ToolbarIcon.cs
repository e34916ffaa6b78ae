/*
 * List holding an image, which carries the hint, followed by a caption label, each with its own
 * CSS class for toolbar styling; Dispose releases both children.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Ozeki
{
    public class OzGPC_ToolbarIcon : OzGPC_List
    {
        public OzGPC_Image Image { get; private set; }
        public OzGPC_Label Label { get; private set; }
        protected override List<OzHtmlHead> HeadElements()
        {
            var list = base.HeadElements();

            list.Add(new OzHtmlHead_CSS("ToolbarIcon.css"));

            return list;
        }
        public OzGPC_ToolbarIcon(string imgPath, string caption, string hint)
        {
            this.ItemDistance = "0";

            Image = new OzGPC_Image(imgPath, hint);
            Label = new OzGPC_Label(caption);

            this.Class += " " + "ToolbarIcon";
            Image.Class = "ToolbarIconImage";
            Label.Class = "ToolbarIconLabel";

            this.AddItems(Image,Label);
        }

        /// <summary>
        /// The second IsDisposed check inside the lock stops a second concurrent disposal; both
        /// children are disposed and nulled before the base list.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

                if (Image != null)
                {
                    Image.Dispose();
                    Image = null;
                }

                if (Label != null)
                {
                    Label.Dispose();
                    Label = null;
                }

                base.Dispose();
            }
        }
    }
}
