/*
 * Shows the details of one service, chosen by its ID in the request parameters. A container's
 * content switches between a placeholder label and that service's details view. IndexB rebuilds
 * the details only when the requested ID changes or the placeholder is still showing. The Ajax
 * handler runs the Connect or Disconnect action named in the request on that service before the
 * base handling.
 */
using System;

namespace Ozeki
{
    public class Page_SrvDetails : OzGPC_List
    {
        OzGPC_Container Container = null;

        /// <summary>
        /// ID of the service whose details are shown; it stays empty until the first successful
        /// lookup.
        /// </summary>
        String currentSrvID;
        OzGPC defaultContent;

        public Page_SrvDetails()
        {
            Orientation = OzListItemType.Vertical;
            CSS.Box.Width = "100%";
            CSSUpdate();

            Container = new OzGPC_Container();
            Container.CSS.Box.Display = BoxDisplay.Flex;
            Container.CSS.Box.Flex = "1";
            defaultContent = new OzGPC_Label("Could not find service.");

            Container.Content = defaultContent;
            currentSrvID = "";

            Add(Container, "100%", "auto");

        }

        private string getIDName()
        {
            // Name of the request parameter that carries the service ID, taken from the entity
            // description of OzSrv.
            return OzEntityDescription.Get<OzSrv>().IDName;
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            string idName = getIDName();
            if (!r.RequestParamList.ContainsKey(idName))
            {
                base.IndexB(r);
                return;
            }

            string uid = r.RequestParamList[idName];

            // If the ID matches the last one and the details are already built, the existing
            // content is kept and the rebuild is skipped.
            if (!(currentSrvID != uid) && Container.Content != defaultContent)
            {
                base.IndexB(r);
                return;
            }

            OzSrv item = OzSrvManager.Instance[uid];
            // An unknown ID leaves the current content, including the placeholder, in place.
            if (item == null)
            {
                base.IndexB(r);
                return;
            }

            currentSrvID = uid;

            // The previous content is disposed before the new view replaces it.
            if (Container.Content != null)
            {
                Container.Content.Dispose();
                Container.Content = null;
            }

            Container.Content = getDetailsMain(r, item);

            // Only a forced refresh re-renders the container right away.
            if (r.ForceRefresh)
                Container.Refresh();

            base.IndexB(r);
        }

        public override bool IndexAjax_UpdateRequestedByID(OzHttpRequestParams r)
        {

            string idName = getIDName();
            if (r.RequestParamList.ContainsKey(idName))
            {
                string uid = r.RequestParamList[idName];

                // Without an Action parameter the request only opens the page; unknown actions and
                // unknown IDs also do nothing, and base handling always follows.
                string action = "Open";
                if(r.RequestParamList.ContainsKey("Action"))
                {
                    action=r.RequestParamList["Action"];
                }

                if (OzSrvManager.Instance.ContainsKey(uid))
                {
                    var srv=OzSrvManager.Instance[uid];
                    switch (action)
                    {
                        case "Open":
                            break;
                        case "Connect":
                            srv.Connect();
                            break;
                        case "Disconnect":
                            srv.Disconnect();
                            break;
                        default:
                            break;
                    }
                }

            }

            return base.IndexAjax_UpdateRequestedByID(r);
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;

            // The check is repeated under the lock so that two concurrent Dispose calls free the
            // parts only once.
            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                if (Container != null)
                {
                    Container.Dispose();
                    Container = null;
                }

                if (defaultContent != null)
                {
                    defaultContent.Dispose();
                    defaultContent = null;
                }

                base.Dispose();
            }
        }


        public OzGPC getDetailsMain(OzHttpRequestParams r, OzManagedItemWithName item)
        {
            // Prefers the item's own main details view and falls back to a generic entity details
            // view built for this page.
            OzGPC v = item.GPC_Details_Main(r);
            if (v != null)
                return v;

            return new OzGPC_EntityDetails(r, this);
        }
    }
}
