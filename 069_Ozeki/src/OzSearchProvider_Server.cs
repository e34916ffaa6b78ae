/*
 * Defines the provider side of friend search. Subclasses answer a query by reporting a list of
 * friends, wrapped in an OzSearchResult tagged with the query and the provider. The local provider
 * searches connections on this host, and the simple provider asks the chat network.
 * OzFriendSearchHost waits for one such report from each provider before merging.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki {

    public class OzSearchProvider : IDisposable
    {
        protected OzChatAccount ChatAccount;

        public void SetChatAccount(OzChatAccount chatAccount)
        {
            ChatAccount = chatAccount;
        }

        /// <summary>
        /// Does nothing in the base class. A provider that keeps this version never reports, so its
        /// queries complete only on timeout.
        /// </summary>
        public virtual void SearchRequest(string searchRequest)
        {
        }

        public event EventHandler<OzEventArgs<OzSearchResult>> OnSearchResultReceived;
        protected void CallOnSearchResponseReceived(string searchRequest, List<OzFriend> searchResult)
        {
            OzSearchResult result = new OzSearchResult();
            result.searchRequest = searchRequest;
            result.result = searchResult;
            result.provider = this;
            OnSearchResultReceived.Raise(this, new OzEventArgs<OzSearchResult>(result));
        }

        public void Dispose()
        {
        }
    }

    public class OzSearchProvider_Local : OzSearchProvider{

        public override void SearchRequest(string query)
        {
            
            List<OzFriend> ret = new List<OzFriend>();
            FindFriends_LocalFriends(query, ret);
            // The result is reported even when it is empty, so this provider always counts toward
            // the host's completion check.
            CallOnSearchResponseReceived(query, ret);
        }

        public static void FindFriends_LocalFriends(string SearchQuery, List<OzFriend> result)
        {
            
            // Candidates are visible, friendship-ready connections in the "localhost" domain,
            // excluding the "admin@localhost" ID. IDs starting with "guest@" are skipped below.
            var cs = OzConnectionManager.Instance.Select().Where(x => x.Domain == "localhost" && x.ID != "admin@localhost" && x.GetVisiblity() == OzVisibility.Visible && x.IsReadyForFriendship()).Query();
            if (cs.Count == 0)
                return;

            foreach (OzC c in cs) {

                if (c.ID.StartsWith("guest@")) continue;

                OzFriend friend = OzFriend.CreateFromC(c);

                    if (OzFriendSearchHost.SearchMatchFriend(SearchQuery, friend))
                        if (!OzFriendSearchHost.FriendIsInResultSet(friend, "localhost", result))
                        {
                            // A match is dropped when the connection's own account has it on its
                            // blacklist.
                            if (c.PowerHost.HasPower<OzPowerAccount>())
                                if (c.PowerHost.GetPower<OzPowerAccount>().Account.IsOnBlackList(friend))
                                    continue;
                            result.Add(friend);
                        }
            }

        }
    }

    public class OzSearchProvider_Simple : OzSearchProvider
    {
        public override void SearchRequest(string query)
        {
            List<OzFriend> friends;
            string result;
            // On failure nothing is reported, so the host completes this query only after its
            // timeout.
            if (!OzFeatureP2P.ChatNetwork.FriendSearch(ChatAccount, query, out friends, out result))
                return;
            
            CallOnSearchResponseReceived(query, friends);
        }
    }

    /// <summary>
    /// Carries one provider's answer. searchRequest is the key the host uses to find the open
    /// query.
    /// </summary>
    public class OzSearchResult
    {
        public string searchRequest;
        public OzSearchProvider provider;
        public List<OzFriend> result;
    }

}
