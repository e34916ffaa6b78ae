/*
 * Lets anonymous website visitors chat with one configured agent friend through this chat-service
 * connection. Each config update does four things in order. It replaces this connection's
 * guest-accessible "areyouonline_" sitemap node, marks this connection as connected, sends a
 * friendship request to the agent if no friendship record exists, and refreshes the HTML tab. That
 * tab lists three URLs built from the webserver address: the talk page, the plain-text
 * availability page and the availability widget page. gsnAmIOnline and linkContainer are the state
 * shared between update handling and the tab. linkContainer exists only after GetTabs has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
    [Serializable]
    [Ozeki.OzA_NiceTypeName("Web visitor", ShortName = "Website")]
    [Ozeki.OzA_Description("Chat with your website visitors. Create a guest user and host converstaion on your website. Generate the HTML code for your website.", DescriptionTitle = "Network users", Order = 55)]
    [Ozeki.OzA_TypeDescription(BaseType = true)]
    [Ozeki.OzA_Icon("OzIcon_social_media/005-contact.svg")]
    [DataContract(Name = "OzChatGuest", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionTitle = "Chat guest", DescriptionLabel = "Setup the guest user to chat with website visitors.")]
    public class OzChatGuest : OzChatBot, IOzUpdateNotification, IOzTabpageProvider
    {
        /// <summary>
        /// Query-string keys read by Page_Talk and Page_AreYouOnline. GetChatLink and
        /// GetAmIAvailableLink write "me", "you" and "prefix" as literals, so changing a value here
        /// means changing those builders as well.
        /// </summary>
        public const string HttpRequestParam_ChatUserID = "me";
        public const string HttpRequestParam_ChatVisitorAlias = "you";
        public const string HttpRequestParam_SecurityLevel = "security";
        public const string HttpRequestParam_Prefix = "prefix";

        /// <summary>
        /// The node added by the last update. destroyGSN removes it before a new one is added, so
        /// repeated updates don't leave several nodes behind.
        /// </summary>
        OzGSN gsnAmIOnline;


        /// <summary>
        /// If no agent is configured, it logs an error and returns before either step, so nothing
        /// is announced or requested.
        /// </summary>
        void createFriendship()
        {
            OzFriend friendMySelf = OzFriend.CreateFromC(this);
            OzFriend AutoFriend   = identify_AutoFriend();

            if (AutoFriend==null)
            {
                OzLogger.Log(this.LogSource, LogLevel.Error, "Could not identify friend! Please configure a friend user in the format friendname@frienddomain.com");
                return;
            }

            updateVisitorMyAvailability(friendMySelf, OzConnectionState.Connected);
            setupFriendship(friendMySelf, AutoFriend);
        }

        /// <summary>
        /// Builds an availability record for the given friend, stamps it with this station's ID and
        /// RSA public key, and stores it in the client availability manager. The created and
        /// changed flags are discarded.
        /// </summary>
        OzAvailability updateVisitorMyAvailability(OzFriend friendVisitor, OzConnectionState connectionState)
        {
            OzAvailability A = new OzAvailability(friendVisitor);
            if (connectionState == OzConnectionState.Connected)
            {
                A.SetConnected();
            }
            else
            {
                A.SetDisconnected();
            }
            A.StationID = OzFeatureMyComputer.StationID;
            A.RSAPublicKey = OzFeatureEncryption.RSAKey.PublicKey;

            bool newItemCreated, statusChanged;
            OzAvailabilityManagerOfClient.Instance.UpdateAvailability(A, out newItemCreated, out statusChanged);
            
            return A;
        }
        void setupFriendship(OzFriend friendMySelf, OzFriend AutoFriend)
        {

            // FindOrCreateFriendship both checks and creates. A request is sent only when the
            // local record had to be created, so a second call sends nothing.
            if (friendshipExists(friendMySelf, AutoFriend ))
            {
                return;
            }

            PowerHost.GetPower<OzPowerAccount>().Account.SendFriendshipRequest(AutoFriend);
        }
        /// <summary>
        /// Returns true when the record already existed. The call creates the record when it is
        /// missing, so every later call for the same pair returns true.
        /// </summary>
        bool friendshipExists(OzFriend friendMySelf, OzFriend AutoFriend)
        {
            bool dummyWasCreated;
            OzFriendshipManagerOfClient.Instance.FindOrCreateFriendship(friendMySelf, AutoFriend, out dummyWasCreated);
            return (dummyWasCreated == false);
        }

        /// <summary>
        /// Returns null only when the configured ID is empty. Otherwise it returns the known friend
        /// with that ID, or a new OzFriend that carries only the ConnectionID.
        /// </summary>
        OzFriend identify_AutoFriend()
        {
            String uid = ConfigOfImpl.AutoFriendship.Friend;
            if (String.IsNullOrEmpty(uid))
            {
                return null;
            }

            OzFriend dummyFriend;
            List<OzFriend> friendList = OzFriendManagerOfClient.Instance.Select().Where(x => x.ID == uid).Query();
            if (friendList.Count > 0)
            {
                dummyFriend = friendList[0];
            }
            else
            {
                dummyFriend = new OzFriend();
                dummyFriend.ConnectionID = uid;
            }
            return dummyFriend;
        }

        /// <summary>
        /// Refuses the desktop-access power for this connection type and defers every other type to
        /// the base. Each check also asks the base to create the remote-friends power first.
        /// </summary>
        public override bool CanCreatePower(Type t)
        {
            base.CreatePower(typeof(OzPowerRemoteFriends));

            if (t == typeof(OzPowerDesktopAccess))
            {
                return false;
            }
            return base.CanCreatePower(t);
        }

        public override bool IsToAddressRequired()
        {
            return true;
        }

        public override OzConnectionMode ConnectionMode
        {
            get
            {
                return OzConnectionMode.Anonymous;
            }
        }

        /// <summary>
        /// The cast assumes Config is an OzConf_C_ChatGuest, as CreateDefaultConfig makes it. Any
        /// other config type throws InvalidCastException here.
        /// </summary>
        public OzConf_C_ChatGuest ConfigOfImpl
        {
            get
            {
                return (OzConf_C_ChatGuest)Config;
            }
        }

        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_C_ChatGuest();
        }


        OzGPC_Container linkContainer;

        /// <summary>
        /// The old node is removed before the new one is added because the node path depends on the
        /// friend setting, which the update may have changed. refreshLinks runs after the
        /// friendship step so the tab shows the new friend and URLs.
        /// </summary>
        protected override bool HandleOnUpdated(OzUpdateEventType type)
        {
            destroyGSN();
            createGSN();

            createFriendship();
 
            refreshLinks();

            return base.HandleOnUpdated(type);
        }

        void createGSN()
        {
            gsnAmIOnline = addAreYouOnlinePage();
        }
        void destroyGSN()
        {
            if (gsnAmIOnline == null)
            {
                return;
            }

            OzSiteMap.Instance.RemoveChild(gsnAmIOnline);
        }
        /// <summary>
        /// Registers a Page_AreYouOnline built with this connection as its constructor argument, at
        /// guest visibility. AJAX and websocket are switched off on its layout, and the guest and
        /// system-user groups get access.
        /// </summary>
        OzGSN addAreYouOnlinePage()
        {
            OzGSN sn = OzSiteMap.Instance.AddChildTypeWithInitParam(getFriendOnlineStatusLink(), typeof(Page_AreYouOnline), new object[]{this}, OzVisibility.Guest);

            OzGPL_Main pageLayout = new OzGPL_Main();
            pageLayout.AjaxDisabled = true;
            pageLayout.WebsocketDisabled = true;
            sn.PageLayout = pageLayout;
            AllowGuestAccess(sn);
            return sn;
        }
        /// <summary>
        /// The path is "areyouonline_" followed by the MD5 of the configured friend ID. It changes
        /// whenever the friend changes, and different agents get different paths.
        /// </summary>
        String getFriendOnlineStatusLink()
        {
            return "areyouonline_" + CyneTraStrings.md5(ConfigOfImpl.AutoFriendship.Friend);
        }

        /// <summary>
        /// Each group is checked by ID before it is added, so repeated calls add no duplicates.
        /// </summary>
        public void AllowGuestAccess(OzGSN gsn)
        {
            if (!gsn.AllowedUserGroups.ContainsKey(OzUserGroupManager.Instance.GroupGuests.ID))
            {
                gsn.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupGuests);
            }

            if (!gsn.AllowedUserGroups.ContainsKey(OzUserGroupManager.Instance.GroupSystemUsers.ID))
            {
                gsn.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupSystemUsers);
            }
        }





        /// <summary>
        /// The container is kept in linkContainer so refreshLinks can replace its content later.
        /// Each GetTabs call builds a new one and overwrites the field.
        /// </summary>
        OzGPC createWebLink()
        {
            linkContainer = new OzGPC_Container();
            linkContainer.CSS.Box.Width = "100%";
            linkContainer.CSSUpdate();

            linkContainer.Content = createLinks();

            return linkContainer;
        }
        /// <summary>
        /// Does nothing until the tab has been built at least once.
        /// </summary>
        void refreshLinks()
        {
            if (linkContainer == null)
            {
                return;
            }
            linkContainer.Content = createLinks();
            linkContainer.Refresh();
        }

        OzGPC createLinks()
        {
            OzGPC_List list = new OzGPC_List();
            list.Orientation = OzListItemType.Vertical;
            list.CSS.Box.Padding = "10px";
            list.CSS.Box.Width = "100%";
            list.CSSUpdate();

            list.Add_Title("HTML URL", "auto", "auto");

            StringBuilder C = new StringBuilder();

            // The friend ID and the URLs are placed into the markup as they are, without HTML
            // encoding.
            C.AppendLine("<BR><BR><p>Copy the following URL to your website, to let your visitors chat with <B>" + ConfigOfImpl.AutoFriendship.Friend
                + "</B>.<BR>");
            String link = GetChatLink();
            C.AppendLine("<a href='" + link + "'>" + link + "</a></p><BR><BR>");

            C.AppendLine("<p>Use the following URL to find out if the agent is online <B>" + ConfigOfImpl.AutoFriendship.Friend + "</B>.<BR>");
            // For example, with GUI URL G and friend agent1 this gives
            // G?a=available&chatuser=agent1, which Page_Availabilty answers with bare text.
            String availableURL = OzFeatureWebserver.GetGuiURL() + "?a=" + CyneTraStrings.UrlEncode(OzFeatureChatGuest.Pagename_Available) + "&chatuser=" + CyneTraStrings.UrlEncode(ConfigOfImpl.AutoFriendship.Friend);
            C.AppendLine("<a href='" + availableURL + "'>" + availableURL + "</a></p><BR><BR>");

            C.AppendLine("<p>Use the following URL to display and update the agent online availability <B>" + ConfigOfImpl.AutoFriendship.Friend + "</B>.<BR>");
            String AmIAvailableURL = GetAmIAvailableLink();
            C.AppendLine("<a href='" + AmIAvailableURL + "'>" + AmIAvailableURL + "</a></p><BR><BR>");

            list.Add(new OzGPC_HtmlRaw(C));

            return list;
        }

        /// <summary>
        /// The prefix parameter carries the GUI URL itself. Page_AreYouOnline accepts it only if it
        /// parses as an absolute http or https URI, and then uses it as the base of the chat link.
        /// </summary>
        public String GetAmIAvailableLink()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(OzFeatureWebserver.GetGuiURL());
            sb.Append("?a=" + CyneTraStrings.UrlEncode(getFriendOnlineStatusLink()));
            sb.Append("&prefix=" + CyneTraStrings.UrlEncode(OzFeatureWebserver.GetGuiURL()));

            return sb.ToString();
        }

        public String GetChatLink(String you = "", String servicePrefix = null)
        {
            StringBuilder sb = new StringBuilder();
            if (servicePrefix == null)
            {
                sb.Append(OzWebserverGui.Instance.GetPreferredServiceURL("https://"));
            }
            else
            {
                sb.Append(servicePrefix);
            }
            sb.Append("?a=" + CyneTraStrings.UrlEncode(OzFeatureChatGuest.Pagename_Talk));
            sb.Append("&me=" + CyneTraStrings.UrlEncode(this.ID));
            sb.Append("&you=" + you);

            return sb.ToString();
        }

        /// <summary>
        /// Adds the HTML tab after the base tabs.
        /// </summary>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            List<Ozeki.OzProvidedTabPage> pageList = base.GetTabs(r);
            addTabpage_WebLink(pageList);

            return pageList;
        }

        void addTabpage_WebLink(List<Ozeki.OzProvidedTabPage> tabPages)
        {
            OzGPC gpc  = createWebLink();
            
            OzProvidedTabPage tabWebLink = new OzProvidedTabPage("HTML", gpc, "events.svg", OzVisibility.Guest, "OzBlueControlButton OzControlButton");
            tabPages.Add(tabWebLink);
        }

    }
}
