/*
 * Builds the HTML for a grid component as one string. GetHTML opens a wrapping div that carries
 * the component's ID, class, style, enabled, visibility and script settings, then writes the
 * header, table container, footer items, message box, help box and the separate Footer, and closes
 * the div. Nullable flags (HeaderNotVisible, IsFooterHidden, NoneSelectAble) change the output
 * only when they are true, so null behaves like false. IndexChildren walks the child components in
 * a fixed order and stops at the first one for which base.IndexChildren returns true.
 */
using System;
using System.Text;
using System.Linq.Expressions;

namespace Ozeki
{
    public class OzGPC_Grid_Model : OzGPC_Model
    {
        public OzGPC_Container TableContainer { get; set; }
        public OzGPC_GridTable Table { get; set; }

        /// <summary>
        /// When true, the footer leaves out the Delete button and uses the narrower 80px select
        /// block; null and false both keep the Delete button if it is visible.
        /// </summary>
        public bool? NoneSelectAble { get; set; }

        public OzGPC_MessageBox MessageBox { get; set; }
        public OzGPC ExportImport { get; set; }
        /// <summary>
        /// The order of the calls is the order of the markup. Table is not written here; only
        /// TableContainer is, while IndexChildren visits Table.
        /// </summary>
        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder builder = new StringBuilder();
            AppendMainDivStart(builder);
            AppendHeader(builder, req);
            Append(builder, TableContainer, req);
            AppendFooter(builder, req);
            Append(builder, MessageBox, req);
            appendHelpBox(builder, req);
            Append(builder, Footer, req);
            AppendMainDevEnd(builder);
            return builder.ToString();
        }
        /// <summary>
        /// Every attribute is appended before the closing '&gt;', so all of them land inside the
        /// opening tag.
        /// </summary>
        private void AppendMainDivStart(StringBuilder builder)
        {
            builder.Append("<div id=\"" + this.ID + "\"");
            Append(builder, this.Class);
            Append(builder, this.CSS);
            Append(builder, this.Enabled);
            Append(builder, this.Visibility);
            Append(builder, this.JS);
            builder.Append(">");
        }

        /// <summary>
        /// Closes the div opened by AppendMainDivStart, so the two calls must stay paired in
        /// GetHTML.
        /// </summary>
        private void AppendMainDevEnd(StringBuilder builder)
        {
            builder.Append("</div>");
        }

        public OzGPC Footer { get; set; }
        public OzGPC_Label SelectedCount { get; set; }
        public OzGPC_Button Delete { get; set; }
        public OzGPC_GridPaging Paging { get; set; }
        /// <summary>
        /// True hides only the GridFooterItems block; the separate Footer property is still
        /// rendered by GetHTML.
        /// </summary>
        public bool? IsFooterHidden { get; set; }

        private void AppendFooter(StringBuilder builder, OzHttpRequestParams req)
        {
            if(IsFooterHidden == true)
            {
                return;
            }

            string footerStr = null;
            
            // GetFooter always writes a GridItemSelect div, so the wrapper below is written
            // whenever the footer is not hidden.
            footerStr = GetFooter(req);
            if(!string.IsNullOrEmpty(footerStr))
            {
                builder.Append("<div class=\"GridFooterItems\">");
                builder.Append(footerStr);
                builder.Append("</div>");
            }
        }

        private string GetFooter(OzHttpRequestParams req)
        {
            StringBuilder builder = new StringBuilder();
            // The Delete button is shown only when NoneSelectAble is not true and Delete is
            // Visible. For example, with NoneSelectAble null and Delete visible, the output is a
            // 200px block with Delete and then SelectedCount; with NoneSelectAble true, it is an
            // 80px block with SelectedCount alone.
            if(!(NoneSelectAble == true) && Delete.Visibility == OzVisibility.Visible)
            {
                builder.Append("<div class=\"GridItemSelect\" style=\"min-width:200px;\">");
                Append(builder, this.Delete, req);
                Append(builder, this.SelectedCount, req);
                builder.Append("</div>");
            }
            else
            {
                builder.Append("<div class=\"GridItemSelect\" style=\"min-width:80px;\">");
                Append(builder, this.SelectedCount, req);
                builder.Append("</div>");
            }
            // Paging and ExportImport follow the select block as siblings, outside its div.
            Append(builder, this.Paging, req);
            Append(builder, this.ExportImport, req);
            return builder.ToString();

        }

        public OzGPC Title { get; set; }
        public OzGPC_List Actions { get; set; }
        public OzGPC_FilterForm FilterForm { get; set; }
        public OzGPC Search { get; set; }
        public OzGPC Refresh { get; set; }
        public string HeaderStyle { get; set; }
        /// <summary>
        /// When true, the whole header is skipped, including Title, Actions and the filter area.
        /// </summary>
        public bool? HeaderNotVisible { get; set; }


        private void AppendHeader(StringBuilder builder, OzHttpRequestParams req)
        {
            if(HeaderNotVisible == true)
            {
                return;
            }

            // A null or empty HeaderStyle gives no style attribute at all.
            string ownStyle = !string.IsNullOrEmpty(HeaderStyle) ? ("style=\"" + HeaderStyle + "\"") : "";

            builder.Append("<div class=\"GridFilterItems\" " + ownStyle + ">");
            Append(builder, this.Title, req);
            if(Actions != null)
            {
                builder.Append("<div class=\"GridActions\">");
                Append(builder, this.Actions, req);
                builder.Append("</div>");
            }

            string filterItemStr = GetFilterItems(req);
            if(!string.IsNullOrEmpty(filterItemStr))
            {
                // The flex:1 spacer pushes GridFilter to the far end of the header. It is written
                // only when there are filter items to push.
                builder.Append("<div style=\"flex:1\"></div>");

                builder.Append("<div class=\"GridFilter\">");
                builder.Append(filterItemStr);
                builder.Append("</div>");
            }

            builder.Append("</div>");

        }

        private string GetFilterItems(OzHttpRequestParams req)
        {
            StringBuilder builder = new StringBuilder();

            // An empty FilterForm (Count 0) produces no FilterForm wrapper.
            if(FilterForm != null && FilterForm.Count > 0)
            {
                builder.Append("<div class=\"FilterForm\">");
                Append(builder, this.FilterForm, req);
                builder.Append("</div>");
            }

            // Search and Refresh are written only as a pair. If either is null, neither appears,
            // and neither does HelpIconInHeader, because it is nested in this block.
            if(Search != null && Refresh != null)
            {
                builder.Append("<div class=\"GridSearch\">");
                Append(builder, this.Search, req);
                Append(builder, this.Refresh, req);

                if(HelpIconInHeader != null)
                {
                    builder.Append("<div class=\"GridHelp\">");
                    Append(builder,this.HelpIconInHeader,req);
                    builder.Append("</div>");
                }

                builder.Append("</div>");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Rendered only inside the GridSearch block, so it needs both Search and Refresh to be
        /// set.
        /// </summary>
        public OzGPC HelpIconInHeader { get; set; }
        public OzGPC_Grid_HelpBox HelpBox { get; set; }

        private void appendHelpBox(StringBuilder builder, OzHttpRequestParams req)
        {
            if(HelpBox != null)
            {
                Append(builder, this.HelpBox, req);
            }
        }
       
        /// <summary>
        /// Children are visited in a fixed order: Table, the footer items, Title, Search, Refresh,
        /// HelpIconInHeader, FilterForm, Actions, Footer, ExportImport, HelpBox and then
        /// MessageBox. The first true result stops the walk and is returned.
        /// </summary>
        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            if (base.IndexChildren(Table, function))
            {
                return true;
            }
            if (IndexFooterItems(function))
            {
                return true;
            }
            if (base.IndexChildren(Title, function))
            {
                return true;
            }
            if (base.IndexChildren(Search, function))
            {
                return true;
            }
            if (base.IndexChildren(Refresh, function))
            {
                return true;
            }
            if (base.IndexChildren(HelpIconInHeader, function))
            {
                return true;
            }
            if (base.IndexChildren(FilterForm, function))
            {
                return true;
            }
            if (base.IndexChildren(Actions, function))
            {
                return true;
            }
            if (base.IndexChildren(Footer, function))
            {
                return true;
            }
            if (base.IndexChildren(ExportImport, function))
            {
                return true;
            }
            if (base.IndexChildren(HelpBox, function))
            {
                return true;
            }
            if (base.IndexChildren(MessageBox, function))
            {
                return true;
            }

           

            return false;
        }

        /// <summary>
        /// Groups the three footer controls so that they are visited together, right after Table.
        /// It returns true as soon as one of them does.
        /// </summary>
        private bool IndexFooterItems(Func<OzGPC, bool> function)
        {
            if (base.IndexChildren(SelectedCount, function))
            {
                return true;
            }
            if (base.IndexChildren(Delete, function))
            {
                return true;
            }
            if(base.IndexChildren(Paging, function))
            {
                return true;
            }

            return false;
        }
    }
}
