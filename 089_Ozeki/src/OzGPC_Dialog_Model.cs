using System;

namespace Ozeki
{
    /// <summary>
    /// This model holds the dialog's parts for the Dialog.html template.
    /// </summary>
    public class OzGPC_Dialog_Model : OzGPC_List_Model
    {
        public OzGPC Title { get; set; }
        public OzGPC_Label Close { get; set; }
        public OzGPC Content { get; set; }
        public string AutoShow { get; set; } //true , false
        public string InnerClass { get; set; }
        public OzGPC_MessageBox AreYouSure { get; set; }

        /// <summary>
        /// Children are searched in the order Title, Content, Close, AreYouSure, then the base
        /// list. The search stops at the first match.
        /// </summary>
        /// <summary>
        /// The dialog: hidden until shown (unless AutoShow), a header with the title and the close
        /// label, the content, then the parts the subclass adds (AppendParts) and the list items.
        /// </summary>
        public override string GetHTML(OzHttpRequestParams req = null)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("<div");
            if (!string.IsNullOrEmpty(ID)) Append(sb, "id=\"" + ID + "\"");
            Append(sb, Class);
            Append(sb, CSS);
            Append(sb, JS);
            Append(sb, CustomData);
            if (AutoShow != "true") Append(sb, "hidden");
            sb.Append(">");
            sb.Append("<div class=\"DialogHeader\">");
            AppendHeader(sb, req);
            sb.Append("</div>");
            Append(sb, Content, req);
            AppendParts(sb, req);
            Append(sb, GetItemsCopy(), req);
            sb.Append("</div>");
            return sb.ToString();
        }

        protected virtual void AppendHeader(System.Text.StringBuilder sb, OzHttpRequestParams req)
        {
            Append(sb, Title, req);
            Append(sb, Close, req);
        }

        protected virtual void AppendParts(System.Text.StringBuilder sb, OzHttpRequestParams req)
        {
        }

        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            if (IndexChildren(Title, function))
            {
                return true;
            }

            if (IndexChildren(Content, function))
            {
                return true;
            }

            if (IndexChildren(Close, function))
            {
                return true;
            }

            if (IndexChildren(AreYouSure, function))
            {
                return true;
            }

            return base.IndexChildren(function);
        }
    }
}
