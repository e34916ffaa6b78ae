/*
 * Builds a list of up to three parts: the full text as an HTML label, a copy cut to a width, and,
 * only when a cut happened, a small image whose click calls the script function peekSimpleLabel
 * with the ids of both labels. A single text, or each list item joined by <BR>, is HTML-encoded
 * first, so the width counts encoded characters rather than visible ones. init must create the
 * full label before the image, because the image's click handler reads Label.ID and
 * LabelShortened.ID.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Ozeki
{
    public class OzGPC_LabelShortened_Expand : OzGPC_List
    {
        public OzGPC_Label Label;
        public OzGPC_Label LabelShortened;
        OzGPC_Image PreviewImage;
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> htmlHeadElements = base.HeadElements();

            htmlHeadElements.Add(new OzHtmlHead_Script("labelShortened_Expand.js"));

            return htmlHeadElements;
        }

        public OzGPC_LabelShortened_Expand(object obj) : this(obj.ToString())
        {

        }

        public OzGPC_LabelShortened_Expand(List<string> items) : this(items, 9)
        {

        }


        public OzGPC_LabelShortened_Expand(string text) : this(text, 9)
        {

        }

        public OzGPC_LabelShortened_Expand(object obj, int width) : this(obj.ToString(), width)
        {

        }

        public OzGPC_LabelShortened_Expand(List<string> items, int width)
        {
            // Each item is encoded on its own before joining, so the <BR> separators stay markup
            // while item text cannot add tags.
            IEnumerable<string> htmlItems = from x in items select WebUtility.HtmlEncode(x);
            string lblHtml = string.Join("<BR>", htmlItems);
            init(lblHtml, width);
        }

        public OzGPC_LabelShortened_Expand(string text, int width)
        {
            string lblHtml = WebUtility.HtmlEncode(text);
            init(lblHtml, width);
        }

        public void init(string lblHtml, int width)
        {
            Orientation = OzListItemType.Undefined;
            ItemDistance = "0";

            Add(createLongLabel(lblHtml));
            bool shortened;
            Add(createLabelShortened(lblHtml, width, out shortened));

            if (shortened)
            {
                Add(createPreviewImage());
            }
        }

        OzGPC createLabelShortened(string lblHtml, int width, out bool shortened)
        {
            string shortLabelText = lblHtml;
            if (lblHtml.Length > width)
            {
                shortened = true;
                // A width of 0 gives an empty label with no ellipsis, yet shortened is still true
                // for non-empty text, so the image is still added.
                shortLabelText = lblHtml.Substring(0, markupSafeCut(lblHtml, width)) + (width > 0 ? "..." : "");
            }
            else
            {
                shortened = false;
            }

            LabelShortened = new OzGPC_Label(shortLabelText, OzGPC_Label.ContentMode.html);
            LabelShortened.CSS.Box.MarginRight = "2px";
            LabelShortened.CSSUpdate();
            return LabelShortened;
        }

        /// <summary>
        /// Moves the cut back so it never splits a tag or an entity: for "a&amp;amp;b" with cut 3,
        /// '&amp;' is found at 1 and ';' at 5, past the cut, so it returns 1 and the label shows
        /// "a...". Tags are checked before entities.
        /// </summary>
        private static int markupSafeCut(string html, int cut)
        {
            if (cut <= 0) return cut;
            int lt = html.LastIndexOf('<', cut - 1);
            if (lt >= 0)
            {
                int gt = html.IndexOf('>', lt);
                if (gt < 0 || gt >= cut) return lt;
            }
            int amp = html.LastIndexOf('&', cut - 1);
            if (amp >= 0)
            {
                int semi = html.IndexOf(';', amp);
                if (semi < 0 || semi >= cut) return amp;
            }
            return cut;
        }

        OzGPC createPreviewImage()
        {
            PreviewImage = new OzGPC_Image("SMSWall_show.svg");
            PreviewImage.CSS.Box.Margin = "auto 3px auto 5px";
            PreviewImage.CSS.Box.Width = "16px";
            PreviewImage.CSS.Box.Height = "16px";
            PreviewImage.CSSUpdate();
            // The OnClick script is set up before its function is assigned, and stopping
            // propagation keeps the click from reaching enclosing elements.
            PreviewImage.JS.Script.InitScript(OzScriptType.OnClick, null);

            OzJSFunction onclick = new OzJSFunction("peekSimpleLabel('" + Label.ID + "', '" + LabelShortened.ID + "');");
            onclick.IsStopPropagation = true;
            PreviewImage.JS.Script.OnClick.Function = onclick;
            return PreviewImage;
        }

        OzGPC createLongLabel(string lblHtml)
        {
            Label = new OzGPC_Label(lblHtml, OzGPC_Label.ContentMode.html);
            Label.CSS.Box.MarginRight = "2px";
            // Pre_Wrap keeps the spaces and line breaks of the full text while still letting long
            // lines wrap.
            Label.CSS.Text.WhiteSpace = TextWhiteSpace.Pre_Wrap;
            Label.CSS.Box.Display = BoxDisplay.Table_Row;
            Label.CSSUpdate();

            return Label;
        }
    }
}
