/*
 * Runs friend searches for remote accounts through one lazily created OzFriendSearchHost. Its
 * results are raised again as OnSearchResponseReceived, and exceptions passed to the error
 * callback are logged.
 */
using System;
using System.Collections.Generic;
using Ozeki;

namespace Ozeki
{
    partial class OzChatAccount
    {
        private OzFriendSearchHost _searchHost;

        /// <summary>
        /// Local accounts do not search. The first call creates the host and subscribes to it once;
        /// later calls reuse the same host.
        /// </summary>
        public void SendFriendSearchRequest(string searchQuery)
        {
            if (IsLocalAccount())
            {
                return;
            }

            if (_searchHost != null)
            {
                _searchHost.Search(searchQuery);
                return;
            }

            if (_searchHost == null)
            {
                _searchHost = new OzFriendSearchHost(this);
            }

            _searchHost.OnSearchResultReceived += _searchHost_OnSearchResultReceived;
            _searchHost.Search(searchQuery);
        }
       
        private void _searchHost_OnSearchResultReceived(object sender, OzEventArgs<string, List<OzFriend>> e)
        {
            CallOnSearchResponseReceived(e.Item1, e.Item2);
        }

        public event EventHandler<OzEventArgs<string, List<OzFriend>>> OnSearchResponseReceived;

        private void CallOnSearchResponseReceived(string query, List<OzFriend> result)
        {
            OnSearchResponseReceived.Raise(this, new OzEventArgs<string, List<OzFriend>>(query, result), (exception) =>
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not process 'Friend Search Response Received' event. " + exception.Message);
            });
        }
      
        /// <summary>
        /// Called from SafeDispose. The handler is removed before the host is disposed and the
        /// field is cleared.
        /// </summary>
        private void disposeSearchHost()
        {
            if (_searchHost == null)
                return;
            _searchHost.OnSearchResultReceived -= _searchHost_OnSearchResultReceived;
            _searchHost.Dispose();
            _searchHost = null;
        }
    }
}
