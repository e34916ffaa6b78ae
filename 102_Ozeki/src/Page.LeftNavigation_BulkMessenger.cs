/*
 * Left-hand navigation column of six hyperlinks, each pointing to "?a=" plus the URL-encoded page
 * name, with its own stylesheet added to the page head. The link whose page name equals the name
 * given to the constructor gets the LeftNavActive class, and links flagged with a separator get
 * extra bottom margin.
 */
using Ozeki;
using Ozeki.Libs.HTML;
using Ozeki.Web;
using Ozeki.Web.BuildInPages;
using System;

namespace Ozeki
{
    public class Page_BulkMessenger_LeftNavigation : OzGPC_List
    {
        /// <summary>
        /// Compared exactly with each link's page name; null or empty marks no link as active.
        /// </summary>
        private string _activePage;

        protected override System.Collections.Generic.List<OzHtmlHead> HeadElements()
        {
            var headElements = base.HeadElements();
            headElements.Add(new OzHtmlHead_CSS("BulkMessengerNavigation.css"));

            return headElements;
        }

        public Page_BulkMessenger_LeftNavigation(string activePage)
        {
            ItemDistance = "5px";
            _activePage = activePage;
            CSS.Box.MinWidth = "170px";
            CSS.Box.PaddingTop = "15px";
            CSS.Box.PaddingLeft = "30px";
            CSSUpdate();

            // Must run after _activePage is set, because each link reads it.
            CreateLinks();
        }

        private void CreateLinks()
        {
            // Quick Start uses the QuickStart page type's nice type name instead of a literal page
            // name.
            Add(CreateNavigationLink("Quick Start", OzA_NiceTypeName.Get(OzPageType.QuickStart), true));
            Add(CreateNavigationLink("Address book", "Addressbook"));
            Add(CreateNavigationLink("Messages", "Message templates"));
            Add(CreateNavigationLink("Connections", "Connections"));
            Add(CreateNavigationLink("Send", "Send", true));
            Add(CreateNavigationLink("Settings", "System settings"));
        }

        private OzGPC CreateNavigationLink(string label, string pageName, bool addSeparator = false)
        {
            var link = new OzGPC_Hyperlink("?a=" + OzHttpUtility.UrlEncode(pageName), label);

            link.CSS.Color.Color = OzColorTranslator.FromHtml("#202020");
            if (addSeparator)
                link.CSS.Box.MarginBottom = "23px";
            link.CSSUpdate();

            // The match is case-sensitive, so "addressbook" would not mark the Address book link.
            if (!String.IsNullOrEmpty(_activePage))
                if (pageName.Equals(_activePage))
                    link.AddClass("LeftNavActive");

            return link;
        }
    }
}
