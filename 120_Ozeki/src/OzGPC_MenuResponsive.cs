/*
 * Builds the top-level responsive navigation menu from the site map. The constructor fills it once
 * without a request, so every node that is not hidden is added; IndexB clears the items and
 * rebuilds them for that request, checking each node against the session's user. Nodes are added
 * depth first, parent before children, so a child's entry can nest under its parent's.
 */
using System;
using System.Linq;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_MenuResponsive_Model), "MenuResponsive")]
    public class OzGPC_MenuResponsive : OzGPC_SubMenuItem
    {
        public OzGPC_MenuResponsive_Model Model
        {
            get { return base.Model as OzGPC_MenuResponsive_Model; }
        }

        public OzGPC_MenuResponsive() : this(OzMenuPosition.Down)
        {

        }

        public OzGPC_MenuResponsive(OzMenuPosition position = OzMenuPosition.Down) : base(position, string.Empty)
        {
            base.Class = "ozcollapse oznavbar-collapse";
            CreateMenu();
        }

        protected virtual void CreateMenu(OzHttpRequestParams requestParams = null)
        {
            foreach (OzGSN item in OzSiteMap.Instance.Children)
            {
                Add(item, requestParams);
            }
        }

        protected void Add(OzGSN item, OzHttpRequestParams requestParams = null, string rootPrefix = "Home/")
        {
            if (item.Visibility == OzVisibility.Hidden)
            {
                return;
            }

            // Without a session, as during construction, the node is added with no permission
            // check.
            if (requestParams != null && requestParams.Session != null)
            {
                if (item.CanView(requestParams.Session.UserID))
                {
                    AddChild(item.Parent, item, preparedHref(item.Href), item.Icon, item.Label, item.OnClickJS, rootPrefix);
                }
            }
            else
            {
                AddChild(item.Parent, item, preparedHref(item.Href), item.Icon, item.Label, item.OnClickJS, rootPrefix);
            }

            // Children are walked over a copy of the list, whether or not the parent passed the
            // check.
            foreach (OzGSN childItem in item.Children.ToArray())
            {
                Add(childItem, requestParams, rootPrefix);
            }
        }

        private string preparedHref(string href)
        {
            if(string.IsNullOrEmpty(href))
            {
                return href;
            }
            // Hrefs containing ?a= go through CyneTraStrings.NoCacheRandomStringUpdate on each
            // build; all others are returned unchanged.
            if (href.Contains("?a="))
            {
                href = CyneTraStrings.NoCacheRandomStringUpdate(href);
                return href;
            }
            return href;
        }

        public virtual void AddMenuItem(string menuItem, string url = "")
        {
            ModifyMenuItem(menuItem, url,
                false,
                string.Empty,
                MenuItemType.Item,
                null,
                OzTargetPage._self,
                null);
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            // Clearing first keeps the rebuild from adding a second copy of the menu to the items
            // from construction or the previous render.
            Model.ClearItems();

            CreateMenu(r);

            base.IndexB(r);
        }
    }
}
