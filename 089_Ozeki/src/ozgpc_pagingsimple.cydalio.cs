/*
 * Renders a list of pages as an outer div that holds two blocks: the pages themselves and a row of
 * numbered links. GetHTML writes the outer div from the model's attributes, fills the pages block
 * from GetItemsCopy and fills the navigation block from GetPagesCopy. Both helpers read the shared
 * _items list under the sync lock and return a new list. Pages are reordered so that the first one
 * comes last, while the links keep the original order and point at each page by its ID.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_PagingSimple_Model), "PagingSimple")]
    public class OzGPC_PagingSimple : OzGPC_List
    {
        public OzGPC_PagingSimple() : base()
        {
            Orientation = OzListItemType.Vertical;
            this.Class = "PagingSimple OzDefaultVerticalList";
        }

        /// <summary>
        /// Adds pagingsimple.css to the page head for this control.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            return new System.Collections.Generic.List<OzHtmlHead>
            {
                new OzHtmlHead_CSS("pagingsimple.css")
            };
        }
    }
    public class OzGPC_PagingSimple_Model : OzGPC_List_Model
    {
        public override string GetHTML(OzHttpRequestParams req = null)
        {
            var sb = new StringBuilder();
            sb.Append("<div id=\"" + ID + "\"");
            Append(sb, Class);
            Append(sb, CSS);
            Append(sb, Enabled);
            Append(sb, Visibility);
            Append(sb, JS);
            Append(sb, CustomData);
            // The title is written only when it is non-empty, and it is wrapped in single quotes.
            if (!string.IsNullOrEmpty(TitleAttribute))
            {
                Append(sb, "title='" + TitleAttribute + "'");
            }
            sb.Append(">");

            var itemsCopy = GetItemsCopy();
            sb.Append("<div class=\"PagingSimplePages\">");
            Append(sb, itemsCopy, req);
            sb.Append("</div>");

            var pagesCopy = GetPagesCopy();
            sb.Append("<div class=\"PagingSimpleNavigation\">");
            Append(sb, pagesCopy, req);
            sb.Append("</div>");

            sb.Append("</div>");
            return sb.ToString();
        }

        public override List<OzGPC> GetItemsCopy()
        {
            // The unlocked check is an early exit, and it is repeated inside the lock because
            // _items could become null between the two checks.
            if (_items == null)
            {
                return new List<OzGPC>();
            }
            lock (sync)
            {
                if (_items == null)
                {
                    return new List<OzGPC>();
                }
                // The list is new but holds the same page objects, so the class added below is
                // added to the pages themselves on every call.
                var retval = new List<OzGPC>(_items.Count);
                var count = _items.Count;

                // First, show all the other pages.
                for (int i = 1; i < count; i++)
                {
                    var page = _items[i];
                    page.AddClass("PagingSimplePage");
                    retval.Add(page);
                }
                
                // The first page is shown last (if one).
                if (count > 0)
                {
                    // Example: items A, B, C come back as B, C, A. Only this first page has
                    // CSSUpdate called on it here.
                    var firstPage = _items.First();
                    firstPage.AddClass("PagingSimplePage");
                    firstPage.CSSUpdate();
                    retval.Add(firstPage);
                }

                return retval;
            }
        }

        public List<OzGPC> GetPagesCopy()
        {
            if (_items == null)
            {
                return new List<OzGPC>();
            }
            lock (sync)
            {
                if (_items == null)
                {
                    return new List<OzGPC>();
                }

                var retval = new List<OzGPC>(_items.Count);
                var count = _items.Count;
                for (int i = 0; i < count; i++)
                {
                    var page = _items[i];
                    // Numbers start at 1 and follow _items order, so for A, B, C the links read 1,
                    // 2, 3, and link 1 targets A's ID even though A is rendered last in the pages
                    // block.
                    int pageInd = i + 1;
                    string pageNum = pageInd.ToString();
                    var pageLink = new OzGPC_Hyperlink("#" + page.ID, pageNum);
                    pageLink.AddClass("PagingSimpleNavigationNumber");
                    retval.Add(pageLink);
                }

                return retval;
            }
        }
    }
}
