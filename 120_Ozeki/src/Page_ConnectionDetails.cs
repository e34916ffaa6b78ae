/*
 * A page that shows the details of one connection, picked by the ConnectionID request parameter
 * or, if that is missing, by the session's user ID. A full render replaces the shown content with
 * the connection's main details view and then runs the requested Action. AJAX update requests run
 * only the Action. Until a connection is found, a "Could not find connection." label is shown.
 */
namespace Ozeki
{
    public class Page_ConnectionDetails : OzGPC_List
    {
        OzGPC_Container Container;
        string currentConnectionID;
        OzGPC defaultContent;

        public Page_ConnectionDetails()
        {
            Orientation = OzListItemType.Vertical;
            CSS.Box.Height = "100%";
            CSS.Box.Width = "100%";
            CSSUpdate();

            Container = new OzGPC_Container();

            Container.CSS.Box.Display = BoxDisplay.Block;
            Container.CSS.Box.Flex = "1";
            defaultContent = new OzGPC_Label("Could not find connection.");
            Container.Content = defaultContent;

            currentConnectionID = "";
            Add(Container, "100%", "100%");
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            string cID = determineConnectionID(r);

            // Rebuilding is skipped only when the ID equals currentConnectionID and real content
            // is already shown.
            if (currentConnectionID == cID && Container.Content != defaultContent)
            {
                return;
            }

            OzC conn = OzConnectionManager.Instance[cID];
            // An unknown ID leaves the current display in place and runs no action.
            if (conn == null)
            {
                return;
            }

            updateContainerContent(r, conn);
            handleActionRequest(r, conn);
        }

        private void updateContainerContent(OzHttpRequestParams r, OzC conn)
        {
            // The old content is disposed before the new content is set; on the first load this is
            // the default label.
            if (Container.Content != null)
            {
                Container.Content.Dispose();
                Container.Content = null;
            }

            Container.Content = conn.GPC_Details_Main(r);

            // Without ForceRefresh, the new content reaches the client only as part of the
            // surrounding render.
            if (r.ForceRefresh)
            {
                Container.Refresh();
            }
        }

        private void handleActionRequest(OzHttpRequestParams r, OzC conn)
        {
            // A missing Action counts as "Open", which does nothing; values other than the three
            // listed are also ignored.
            string action = "Open";
            if (r.RequestParamList.ContainsKey("Action"))
            {
                action = r.RequestParamList["Action"];
            }

            switch (action)
            {
                case "Open":
                    break;

                case "Connect":
                    conn.Connect();
                    break;

                case "Disconnect":
                    // Disconnect is called with an empty string argument.
                    conn.Disconnect("");
                    break;
            }
        }

        private string determineConnectionID(OzHttpRequestParams r)
        {
            if (r.RequestParamList.ContainsKey("ConnectionID"))
            {
                return r.RequestParamList["ConnectionID"];
            }

            // When no ConnectionID is given, the session's UserID is used as the key into the
            // connection manager.
            return r.Session.UserID;
        }

        public override bool IndexAjax_UpdateRequestedByID(OzHttpRequestParams r)
        {
            string cID = determineConnectionID(r);
            OzC conn = OzConnectionManager.Instance[cID];
            if (conn == null)
            {
                return base.IndexAjax_UpdateRequestedByID(r);
            }

            // Runs the action without rebuilding the content, then always hands the request to the
            // base handler.
            handleActionRequest(r, conn);
            return base.IndexAjax_UpdateRequestedByID(r);
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                disposeContainer();
                disposeDefaultContent();

                base.Dispose();
            }
        }

        private void disposeContainer()
        {
            if (Container != null)
            {
                Container.Dispose();
                Container = null;
            }
        }

        private void disposeDefaultContent()
        {
            if (defaultContent != null)
            {
                defaultContent.Dispose();
                defaultContent = null;
            }
        }
    }
}
