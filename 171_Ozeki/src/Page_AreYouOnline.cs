/*
 * Socket-enabled widget that shows whether the configured agent is online. When online, it shows a
 * card with a "Chat now" button linking to the talk page for this visitor; when offline, a card
 * with a mail link. ConnectionState holds the latest state from the availability manager, and
 * currentContent records what is displayed. The page subscribes to availability updates from its
 * constructor until Dispose, and pushes a socket refresh only when the displayed state changes.
 */
using System;


namespace Ozeki
{
    public class Page_AreYouOnline : OzGPC_Container , IOzSessionGPC
    {
        /// <summary>
        /// Passed as the "you" parameter of the chat link, so Page_Talk builds the visitor alias
        /// from this IP.
        /// </summary>
        String VisitorIP;
        String Prefix;
        OzChatGuest C;
        OzFriend Friend;
        OzConnectionState ConnectionState;
        OzConnectionState currentContent;

        public void BrowserTab_Connected(OzHttpSession session, string url, string browserTabID)
        {
        }

        public void BrowserTab_Disconnected(OzHttpSession session, string url, string browserTabID)
        {
        }

        public void Session_Constructed(OzHttpRequestParamsBasic request)
        {
        }

        public void Session_Destroyed(string sessionID)
        {
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            // With no context, VisitorIP keeps its earlier value, or null on the first request.
            if (r.Context != null)
            {
                VisitorIP = r.Context.Request.RemoteEndPoint.Address.ToString();
            }
            determinePrefix(r);
            ConnectionState = OzAvailabilityManagerOfClient.Instance.GetConnectionState(Friend.ID);
            // A page request forces a rebuild but sends nothing over the socket, because the
            // response itself carries the new content.
            updateContentBasedOnConnectionState(true, false);
            base.IndexB(r);
        }

        void determinePrefix(OzHttpRequestParams r)
        {
            if (r.RequestParamList == null)
            {
                return;
            }
            if (!r.RequestParamList.ContainsKey(OzChatGuest.HttpRequestParam_Prefix))
            {
                return;
            }
            String prefix = r.RequestParamList[OzChatGuest.HttpRequestParam_Prefix];
            Uri prefixUri;
            if (!Uri.TryCreate(prefix, UriKind.Absolute, out prefixUri))
            {
                return;
            }
            if (prefixUri.Scheme != Uri.UriSchemeHttp && prefixUri.Scheme != Uri.UriSchemeHttps)
            {
                return;
            }
            Prefix = prefix;
        }

        OzGPC createContentForOnline()
        {
            // The chat link is fixed when the card is built, using the VisitorIP and Prefix
            // current at that moment.
            OzGPC_UserAvailability userAvailability = new OzGPC_UserAvailability(
                   "OZEKI SUPPORT", 
                   "Support engineers are Online!", 
                   C.GetChatLink(VisitorIP, Prefix), 
                   "Chat now", 
                    "/Help/Ozeki3D.svg"
                );
            userAvailability.Username.CSS.Color.Color = OzColor.Red;
            userAvailability.Username.CSSUpdate();

            return userAvailability;
        }
        OzGPC createContentForOffline()
        {
            OzGPC_List list = new OzGPC_List();
            list.Orientation = OzListItemType.Horizontal;
            list.ItemDistance = "8px";

            OzGPC_Image iIcon = new OzGPC_Image("/Help/Ozeki3D.svg");
            iIcon.CSS.Box.Width = "80px";
            iIcon.CSSUpdate();
            list.Add(iIcon);


            OzGPC_List list2 = new OzGPC_List();
            list2.Orientation = OzListItemType.Vertical;
            list2.ItemDistance = "3px";
   
            OzGPC_Label lUsername = new OzGPC_Label("OZEKI SUPPORT");
            lUsername.CSS.Color.Color = OzColor.Gray;
            lUsername.CSS.Text.FontWeight = OzFontWeight.Bolder;
            lUsername.CSS.Box.MarginTop = "6px";
            lUsername.CSSUpdate();
            list2.Add(lUsername);

            OzGPC_Label iNote = new OzGPC_Label( "Send a message to support:");
            list2.Add(iNote);

            OzGPC ButtonWithMailLink = new OzGPC_Hyperlink("mailto:info@evdano.example", new OzGPC_Label("info@evdano.example"));
            ButtonWithMailLink.CSS.Box.MarginTop = "6px";
            ButtonWithMailLink.CSSUpdate();
            list2.Add(ButtonWithMailLink);

            list.Add(list2);

            return list;
        }

        public Page_AreYouOnline(OzChatGuest c)
        {
            C = c;
            SocketLinkEnabled = true;

            // Friend is built once from the configured ID. After a config change, OzChatGuest
            // registers a new node rather than updating this page.
            Friend = new OzFriend(C.ConfigOfImpl.AutoFriendship.Friend);

            // Unknown guarantees the first comparison differs from any state that is shown.
            currentContent = OzConnectionState.Unknown;

            subscribeForAvailabilityUpdate();
        }

        public override void Dispose()
        {
            unsubscribeFromAvailabilityUpdate();
            base.Dispose();
        }


        /// <summary>
        /// Any state other than Connected is shown as offline and recorded as Disconnected. For
        /// example, an Unknown state renders the offline card, and a later Unknown update compares
        /// Unknown with Disconnected and rebuilds the card again.
        /// </summary>
        private void updateContentBasedOnConnectionState(bool forceRefresh = false, bool sendThroughSocket=true)
        {
            if ( !forceRefresh && currentContent == ConnectionState)
            {
                return;
            }

            if (ConnectionState == OzConnectionState.Connected)
            {
                currentContent = OzConnectionState.Connected;
                Content = createContentForOnline();
            }
            else
            {
                currentContent = OzConnectionState.Disconnected;
                Content = createContentForOffline();
            }
            if (sendThroughSocket)
            {
                this.Socket.Refresh();
            }
        }

        void subscribeForAvailabilityUpdate()
        {
            OzAvailabilityManagerOfClient.Instance.OnAvailabilityUpdated += Instance_OnAvailabilityUpdated;
        }
        void unsubscribeFromAvailabilityUpdate()
        {
            OzAvailabilityManagerOfClient.Instance.OnAvailabilityUpdated -= Instance_OnAvailabilityUpdated;
        }

        /// <summary>
        /// Ignores events for other friends. It then re-reads the state from the manager rather
        /// than using the event item.
        /// </summary>
        void Instance_OnAvailabilityUpdated(object sender, OzEventArgs<OzAvailability> e)
        {
            bool isForAgent = e.Item.Matches(Friend);
            if (!isForAgent)
            {
                return;
            }

            ConnectionState = OzAvailabilityManagerOfClient.Instance.GetConnectionState(Friend.ID);
            updateContentBasedOnConnectionState(false, true);
        }
    }
}
