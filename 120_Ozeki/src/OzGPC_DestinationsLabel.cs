/*
 * Renders the entries of C.Msg.Registrations as HTML, one entry per line with "@localhost"
 * removed, or "Nobody is waiting" when there are none. IndexB and the Ajax update pass both
 * rebuild the markup before calling the base list. The label is refreshed only when the markup
 * differs from what it already holds.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;

namespace Ozeki
{
    public class OzGPC_DestinationsLabel : OzGPC_List
    {
        private OzC C;
        OzGPC_Label valueLabel;

        public OzGPC_DestinationsLabel(OzC c)
        {            
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "3px";

            CSS.Box.Margin = "0px";
            CSS.Box.Display = BoxDisplay.Inline_Block;
            CSSUpdate();

            C = c;

            valueLabel = new OzGPC_Label(0);
            valueLabel.AddClass("BlueConnectionStatusPreviewValueLabel");
            Add(valueLabel);
        }

        private void refreshLabel(OzHttpRequestParams request)
        {
            string value;
            // The collection is copied while holding a lock on the collection itself, so other
            // code that locks the same object cannot change it during the copy.
            lock (C.Msg.Registrations)
            {
                string[] registrations = C.Msg.Registrations.ToArray();

                StringBuilder sb = new StringBuilder();
                foreach (string str in registrations)
                {
                    string valueLine = str.Replace("@localhost", "");
                    // Each entry is HTML-encoded before <BR> is appended because the result goes
                    // into DangerousHtml as raw markup; for example a<b@localhost becomes
                    // a&lt;b<BR>.
                    var valueLineEnc = System.Net.WebUtility.HtmlEncode(valueLine);
                    sb.AppendLine(valueLineEnc + "<BR>");
                }
                value = sb.ToString();

				if (registrations.Count() == 0)
					value = "Nobody is waiting";
			}
            if (valueLabel.DangerousHtml == value)
                return;
            valueLabel.DangerousHtml = value;
            valueLabel.Refresh();
        }


      

        public override void IndexB(OzHttpRequestParams request)
        {
            refreshLabel(request);
            base.IndexB(request);
        }

   
        protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams request)
        {
            refreshLabel(request);
            base.IndexAjax_UpdateIfNeeded(request);
        }
    }
}
