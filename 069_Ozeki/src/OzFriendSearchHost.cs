/*
 * Runs one friend search across three providers (simple, local and domain) and merges their
 * answers. Search registers the query and hands it to every provider on a background job, ignoring
 * the query while the same one is still open. Each provider reports through one shared handler,
 * which stores the result. Once as many results as providers have arrived, the handler closes the
 * query, drops duplicates and the searcher's own entry, and raises OnSearchResultReceived. A
 * one-second timer forces out queries still open after 15 seconds with whatever they have. The
 * _searchProviders list doubles as the lock guarding both registries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{

    public class OzFriendSearchHost : IDisposable
    {
        OzChatAccount _chatAccount;

        List<OzSearchProvider> _searchProviders;

        public OzSearchProvider_Simple SimpleSearch;
        public OzSearchProvider_Local LocalSearch;
        public OzSearchProvider_Domain DomainSearch;

        /// <summary>
        /// Results gathered so far for each open query. A query is open while it has an entry here
        /// and in searchRequestIssued, and both entries are removed together.
        /// </summary>
        Dictionary<string, List<OzSearchResult>> searchRequests;
        Dictionary<string, DateTime> searchRequestIssued;
        System.Timers.Timer timer;
        /// <summary>
        /// Guards Dispose only. The registries are guarded by locking _searchProviders.
        /// </summary>
        readonly object _sync;

        public OzFriendSearchHost(OzChatAccount chatAccount)
        {
            _sync = new object();
            _chatAccount = chatAccount;
            createDefaultSearchProviders();
            createSearchResponseRegistry();
        }

        void createDefaultSearchProviders()
        {
            _searchProviders = new List<OzSearchProvider>();

            SimpleSearch = new OzSearchProvider_Simple();
            SimpleSearch.SetChatAccount(_chatAccount);
            // All three providers share this handler, so completion counts responses and not which
            // provider sent them.
            SimpleSearch.OnSearchResultReceived += DomainSearch_OnSearchResultReceived;
            _searchProviders.Add(SimpleSearch);

            LocalSearch = new OzSearchProvider_Local();
            LocalSearch.SetChatAccount(_chatAccount);
            LocalSearch.OnSearchResultReceived += DomainSearch_OnSearchResultReceived;
            _searchProviders.Add(LocalSearch);

            DomainSearch = new OzSearchProvider_Domain();
            DomainSearch.SetChatAccount(_chatAccount);
            DomainSearch.OnSearchResultReceived += DomainSearch_OnSearchResultReceived;
            _searchProviders.Add(DomainSearch);
        }

        void createSearchResponseRegistry()
        {
            searchRequests = new Dictionary<string, List<OzSearchResult>>();
            searchRequestIssued = new Dictionary<string, DateTime>();
        }

        public void Search(string request)
        {
            List<OzSearchProvider> providersCopy;
            lock (_searchProviders)
            {
                if (!registerSearchRequest(request))
                    return;

                // The providers are copied inside the lock, so the background job iterates a
                // snapshot. If one provider throws, the exception is logged and the rest still
                // run. That provider sends no result, however, so the query waits for the timeout.
                providersCopy = _searchProviders.ToList();
            }

            startTimer();
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync
                .RunJobAsync("OzFriendSearchHost/handleSearchRequest",
                    delegate { foreach (var x in providersCopy)
                        {
                            try
                            {
                                x.SearchRequest(request);
                            }
                            catch (Exception ex)
                            {
                                OzLogger.Log(_chatAccount.LogSource, LogLevel.Error, "Search provider returned with an exception. Query: " + request + ". Provider: " + x.ToString() + " " + ex.Message);
                            }
                        }
                    });
        }

        /// <summary>
        /// Called under the _searchProviders lock. It returns false for a query that is already
        /// open, so identical queries inside that window start only one search.
        /// </summary>
        bool registerSearchRequest(string request)
        {
            if (searchRequestIssued.ContainsKey(request))
                return false;

            searchRequestIssued.Add(request, DateTime.Now);
            searchRequests.Add(request, new List<OzSearchResult>());
            return true;
        }

        /// <summary>
        /// Runs on the thread of whichever provider answered, typically the background job.
        /// </summary>
        void DomainSearch_OnSearchResultReceived(object sender, OzEventArgs<OzSearchResult> e)
        {
            addResponse(e.Item);
            returnResults(e.Item.searchRequest);
        }

        void addResponse(OzSearchResult resp)
        {
            lock (_searchProviders)
            {
                if (!searchRequests.ContainsKey(resp.searchRequest))
                    // Search results may arrive too late
                    return;

                searchRequests[resp.searchRequest].Add(resp);
            }
        }

        /// <summary>
        /// With force false, the query completes only when the number of responses reaches the
        /// provider count. With force true, used on timeout, it completes with what has arrived.
        /// Example: with 3 providers, Local and Domain have answered, so nothing happens yet. A
        /// later timer tick passes force true, and the two lists are merged.
        /// </summary>
        void returnResults(string request, bool force = false)
        {
            List<OzFriend> ret;
            lock (_searchProviders)
            {
                if (!searchRequests.ContainsKey(request))
                    return;

                var list = searchRequests[request];

                if (!allResponsesReceived(list, force, out ret))
                    return;

                searchRequests.Remove(request);
                searchRequestIssued.Remove(request);
            }

            // stopTimer leaves the timer running while any other query is still open.
            stopTimer();
            removeDuplicates(ret);
            // A merged list that is empty raises no event, so listeners hear nothing from a search
            // without matches.
            if (ret == null || ret.Count == 0)
                return;

            CallOnSearchResponseReceived(request, ret);
        }

        bool allResponsesReceived(List<OzSearchResult> responseList, bool force, out List<OzFriend> resp)
        {
            // Always a fresh list, even when false is returned.
            resp = new List<OzFriend>();

            if (!force && responseList.Count < _searchProviders.Count)
                return false;

            foreach (var x in responseList)
                resp.AddRange(x.result);

            return true;
        }

        /// <summary>
        /// Keeps the first of any friends that match each other and drops any entry that matches
        /// the searching account itself. The caller's list is changed in place. Example: [A, B, A2,
        /// Me], where A2 matches A, becomes [A, B].
        /// </summary>
        void removeDuplicates(List<OzFriend> friends)
        {
            List<OzFriend> clean = new List<OzFriend>();

            var myself = OzFriend.CreateFromAccount(_chatAccount);
            
            foreach (var friend in friends)
                if (!isInResult(friend, clean))
                    if (!myself.Matches(friend))
                        clean.Add(friend);

            friends.Clear();
            friends.AddRange(clean);
        }

        bool isInResult(OzFriend needle, List<OzFriend> hayStack)
        {
            foreach (var x in hayStack)
                if (needle.Matches(x))
                    return true;
            return false;
        }

        public event EventHandler<OzEventArgs<string, List<OzFriend>>> OnSearchResultReceived;
        void CallOnSearchResponseReceived(string searchRequest, List<OzFriend> searchResult)
        {
            OnSearchResultReceived.Raise(this, new OzEventArgs<string, List<OzFriend>>(searchRequest, searchResult));
        }

        /// <summary>
        /// Created once and started again for each new query, so a single timer serves every open
        /// query.
        /// </summary>
        void startTimer()
        {
            if (timer == null)
            {
                timer = new System.Timers.Timer(1000);
                timer.Elapsed += Timer_Elapsed;
            }

            timer.Start();
        }

        void stopTimer()
        {
            if (searchRequestIssued == null)
                timer.Stop();

            if (searchRequestIssued.Count > 0)
                return;

            timer.Stop();
        }

        /// <summary>
        /// Fires every second while enabled and stops itself once no query is open.
        /// </summary>
        void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (searchRequestIssued == null)
            {
                timer.Stop();
                return;
            }

            if (searchRequestIssued.Count == 0)
            {
                timer.Stop();
                return;
            }

            closeTimedOutSearches();
        }

        /// <summary>
        /// Keys are collected under the lock and completed afterwards. returnResults removes
        /// entries from the dictionary being enumerated here. Example: a query issued at second 0
        /// is forced on the first tick at or after second 15.
        /// </summary>
        void closeTimedOutSearches()
        {
            List<string> closeThese = new List<string>();

            lock (_searchProviders)
            {
                foreach (var x in searchRequestIssued)
                {
                    var searchRequest = x.Key;
                    var issued = x.Value;
                    var isTooOld = issued.AddSeconds(15) <= OzDateTime.Now;
                    if (isTooOld)
                        closeThese.Add(searchRequest);
                }
            }

            foreach (var x in closeThese)
                returnResults(x, true);

            if (searchRequests.Count == 0)
                stopTimer();
        }

        void disposeTimer()
        {
            if (timer == null)
                return;

            timer.Elapsed -= Timer_Elapsed;
            timer.Stop();
            timer = null;
        }

        /// <summary>
        /// Name, ConnectionID and Address are lower-cased and searched for the query as a
        /// substring, while StationID must equal the query exactly. Example: "ali" matches Name
        /// "Alice". The query itself is used as given.
        /// </summary>
        public static bool SearchMatchFriend(string searchQuery, OzFriend f)
        {
            // An empty search query matches all Friends! This can happen if
            // someone traverses all available servers.
            if (string.IsNullOrEmpty(searchQuery))
                return true;

            if (!string.IsNullOrEmpty(f.Name))
                if (f.Name.ToLowerInvariant().IndexOf(searchQuery) > -1)
                    return true;

            if (!string.IsNullOrEmpty(f.ConnectionID))
                if (f.ConnectionID.ToLowerInvariant().IndexOf(searchQuery) > -1)
                    return true;

            if (!string.IsNullOrEmpty(f.Address))
                if (f.Address.ToLowerInvariant().IndexOf(searchQuery) > -1)
                    return true;

            if (!string.IsNullOrEmpty(f.StationID))
                if (f.StationID == searchQuery)
                    return true;

            return false;
        }

        /// <summary>
        /// For a domain other than "localhost", an equal ConnectionID is enough. For "localhost",
        /// StationID and Address must also match, so local entries that share a connection ID
        /// across stations are listed separately.
        /// </summary>
        public static bool FriendIsInResultSet(OzFriend friend, string friendDomain, List<OzFriend> alreadyListedFriends)
        {
            foreach (var x in alreadyListedFriends)
            {
                if (x.ConnectionID == friend.ConnectionID)
                {
                    if (friendDomain != "localhost")
                        return true;

                    if (x.StationID == friend.StationID)
                        if (x.Address == friend.Address)
                            return true;
                }
            }

            return false;
        }

        bool IsDisposed;
        /// <summary>
        /// The check is repeated under _sync, so concurrent calls dispose only once. Providers are
        /// unhooked before being disposed, so no further results reach this host.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
                return;

            lock (_sync)
            {
                if (IsDisposed)
                    return;

                IsDisposed = true;
                disposeSearchProviders();
                disposeSearchRequests();
                disposeTimer();
            }
        }

        void disposeSearchProviders()
        {
            if (_searchProviders == null)
                return;

            lock (_searchProviders)
            {
                foreach (var x in _searchProviders)
                {
                    x.OnSearchResultReceived -= DomainSearch_OnSearchResultReceived;
                    x.Dispose();
                }

                _searchProviders.Clear();
                _searchProviders = null;
            }
        }

        void disposeSearchRequests()
        {
            if (searchRequests == null)
                return;

            searchRequests.Clear();
            searchRequestIssued.Clear();
            searchRequests = null;
            searchRequestIssued = null;
        }
    }

}
