/*
 * Defines two chat powers for a connection. One adds a Friends tab built from the owner
 * connection; the other only declares that it needs the account power.
 */
using Ozeki;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Friends")]
    [OzA_Icon("OzIcon_social_media/022-network.svg")]
    [OzA_Description("View and manage the friendships associated with a connection. The chat system is based on friendships. This power adds a tab to the details page, that allows you to view and control friendships.")]
    [DataContract(Name = "OzPowerFriendManagement", Namespace = "Ozeki")]
    public class OzPowerFriendManagement : OzPowerOfC
    {
        protected override void OwnerSet()
        {
        }

        /// <summary>
        /// Adds the Friends tab on every request, with no role check.
        /// </summary>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            var tabs = new List<OzProvidedTabPage>();
            createTab(r, tabs);
            return tabs;
        }

        public void createTab(OzHttpRequestParams r, List<OzProvidedTabPage> tabs)
        {
            // The page is filtered to friendships of the owner C, which is converted to a friend
            // each time the tab is built.
            var page = new Page_PowerFriends(OzFriend.CreateFromC(C));
            var tab = new OzProvidedTabPage("Friends", page);
            tabs.Add(tab);
        }

        /// <summary>
        /// Declares the account and messaging powers this power relies on.
        /// </summary>
        public override Type[] GetDependencies()
        {
            return new Type[] { typeof(OzPowerAccount), typeof(OzPowerMessaging), typeof(OzPowerAccount) };
        }
    }
    [OzA_NiceTypeName("Remote friends")]
    [OzA_Icon("OzIcon_social_media/012-networking.svg")]
    [OzA_Description("Allow users and connections on remote computers to establish friendship and to communicate with this connection.")]
    [DataContract(Name = "OzPowerRemoteFriends", Namespace = "Ozeki")]
    public class OzPowerRemoteFriends : OzPower
    {
        /// <summary>
        /// Holds no behaviour of its own here beyond requiring the account power.
        /// </summary>
        public override Type[] GetDependencies()
        {
            return new Type[] { typeof(OzPowerAccount) };
        }
    }

}
