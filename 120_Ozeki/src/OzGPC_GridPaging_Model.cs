/*
 * Renders the paging control as a div carrying the control's ID and attributes. The element list
 * sits between four arrow spans, each with an onclick that passes the ID to a client function for
 * its direction. IndexChildren exposes the element list as the control's only children.
 */
using System;
using System.Linq;
using System.Text;

namespace Ozeki
{
    public class OzGPC_GridPaging_Model : OzGPC_Model
    {
        /// <summary>
        /// Holds the paging layout built by OzGPC_GridPaging. It is set to null once the control is
        /// disposed.
        /// </summary>
        public OzGPC_List Elements { get; set; }

        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            return base.IndexChildren(Elements, function);
        }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<div class=\"GridPaging\" id=\"").Append(ID).Append("\"");

            Append(sb, Class);
            Append(sb, Enabled);
            Append(sb, Visibility);
            Append(sb, CSS);
            Append(sb, JS);

            sb.Append(">");

            // When the layout is empty, for example after UpdatePaging returned early, only the
            // bare div is emitted and no arrows appear.
            if (Elements.Count != 0)
            {
                sb.Append("<span class=\"Paging PagingFirst\" onclick=\"OnFirstClick('")
                    .Append(ID)
                    .Append("')\"></span>");

                sb.Append("<span class=\"Paging PagingPrevious\" onclick=\"OnPreviousClick('")
                    .Append(ID)
                    .Append("')\"></span>");

                sb.Append("<div class=\"NavigationInfo\">");

                Append(sb, Elements, req);

                sb.Append("</div>");

                sb.Append("<span class=\"Paging PagingNext\" onclick=\"OnNextClick('")
                    .Append(ID)
                    .Append("')\"></span>");

                sb.Append("<span class=\"Paging PagingLast\" onclick=\"OnLastClick('")
                    .Append(ID)
                    .Append("')\"></span>");
            }

            sb.Append("</div>");
            return sb.ToString();
        }
    }
}
