/*
 * Details page for a conversation that picks the relay or local conversation manager from the
 * request and rebuilds its content only when the requested ID changes and exists in that manager.
 */
namespace Ozeki
{
    public class Page_ConversationDetails : Page_Details<OzConversation>
    {
        public override void IndexB(OzHttpRequestParams r)
        {
            // Note: we have to check the R parameters and MessageManager and Conversation Manager
            //         (It is attached on demand, so can be set to null in certain cases)
            string idName = DetermineIDNameToUse(r);

            if (r == null)
            {
                base.IndexB(r);
                return;
            }

            var id = OzHttpUtility.UrlDecode(r.RequestParamList[idName]);
            // Same ID as the last one shown: the current content is kept and only rendered again.
            if (id == _previousID)
            {
                base.IndexB(r);
                return;
            }

            // Routing ID
            if (r.RequestParamList.ContainsKey("relay_conversations_id"))
            {
                // A relay_conversations_id parameter selects the relay manager; any other request
                // uses the local manager.
                itemManager = OzConversationManagerOfRelay.Instance;
            }
            else
            {
                itemManager = OzConversationManagerLocal.Instance;
            }

            var im = itemManager;
            if (itemManager == null)
            {
                base.IndexB(r);
                return;
            }

            // Selecting from itemmanager
            if (!itemManager.ContainsKey(id))
            {
                base.IndexB(r);
                return;
            }

            // The ID is stored only after the item is confirmed to exist, so an unknown ID is
            // checked again on every request.
            _previousID = id;

            // Old content is cleared before the new details are added.
            Clear();

            var item = im[id];
            if (item != null )
            {
                Add(GetDetailsMain(r, item));
            }
            else
            {
                OzLogger.Log(LogSourceGPC, LogLevel.Error, "In order to create a detailed view, this item should be a Manged Item With Name. " + item?.GetType());
            }

            base.IndexB(r);
        }

    }
}
