/*
 * Renders the Title, Menu, Toolbar, Main and Statusbar components of a page, in that order, inside
 * nested Frame and Content divs. It runs Ajax updates over the same five components, and skips any
 * that the page does not have.
 */
#nullable disable
using System.Collections.Generic;
using System.Text;

namespace Ozeki
{
    /// <summary>GPL: Default layout</summary>
    public class OzGPL_Default : OzGPL_MasterLayout
    {
        protected override string BuildHTMLBody(OzGSN gsn, OzHttpRequestParams req)
        {
            // Registers DefaultLayout.css with the response before the body markup is built.
            req.Response.AddHead(HeadElements());

            StringBuilder builder = new StringBuilder();
            builder.Append("<div class=\"Frame\"><div class=\"Content\">");
            appendGSNComponent(gsn, builder, "Title", req);
            appendGSNComponent(gsn, builder, "Menu", req);
            appendGSNComponent(gsn, builder, "Toolbar", req);
            // The Main wrapper div is always written, even when the page has no Main component, so
            // the frame keeps its main area.
            builder.Append("<div id=\"Main\" class=\"Main\">");
            appendGSNComponent(gsn, builder, "Main", req);
            builder.Append("</div>");
            appendGSNComponent(gsn, builder, "Statusbar", req);
            builder.Append("</div></div>");

            return builder.ToString();
        }

        private void appendGSNComponent(OzGSN gsn, StringBuilder builder, string key, OzHttpRequestParams req)
        {
            OzGPC component = gsn.GetComponent(key);
            // A missing component adds no markup at all.
            if (component == null) { return; }
            OzGPC_Model.Append(builder, component, req);
        }

        private List<OzHtmlHead> HeadElements()
        {
            return new List<OzHtmlHead>(){ new OzHtmlHead_CSS("DefaultLayout.css")};
        }

        private List<OzGPC> getComponentList(OzGSN gsn)
        {
            // The list may hold nulls for components the page lacks, so both Ajax methods check
            // each entry.
            return new List<OzGPC>()
            {
                gsn.GetComponent("Title"),
                gsn.GetComponent("Menu"),
                gsn.GetComponent("Toolbar"),
                gsn.GetComponent("Main"),
                gsn.GetComponent("Statusbar")
            };
        }

        public override bool IndexAjax_UpdateRequestedByID(OzGSN gsn, OzHttpRequestParams r)
        {
            bool result = false;
            foreach (OzGPC component in getComponentList(gsn))
            {
                if (component == null) { continue; }
                // The non-short-circuit OR still calls every component after one has returned
                // true, so every matching component updates. The result is true if any component
                // handled the request.
                result |= component.IndexAjax_UpdateRequestedByID(r);
            }
            return result;
        }

        public override void IndexAjax_UpdateIfNecessary(OzGSN gsn, OzHttpRequestParams r)
        {
            foreach (OzGPC component in getComponentList(gsn))
            {
                if (component == null) { continue; }
                component.IndexAjax_UpdateIfNecessary(r);
            }
        }
    }
}
