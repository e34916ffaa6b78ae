/*
 * Routes chat conversation requests to one page per convid, cached in a concurrent dictionary.
 * Each Index call first resolves the session's connection; a different user clears and disposes
 * every cached page, so pages are not carried over between users. Index and both ajax paths
 * forward to the page for convid. They fall back to the base list when there is no user, no
 * convid, or, for ajax, no cached page. A page closed in CEF removes and disposes itself through
 * its event.
 */
using System.Collections.Concurrent;

namespace Ozeki {
	public class Page_ChatClient_ConversationHost : OzGPC_List {
		private OzC _user;
		ConcurrentDictionary<string, Page_ChatClient_Conversation> _conversations;

		public override OzHttpRespPage Index(OzHttpRequestParams r) {
			determineUserFromSession(r);
			Page_ChatClient_Conversation convPage = loadConversation(r);
			if (convPage == null)
				return base.Index(r);
			return convPage.Index(r);
		}

		private void determineUserFromSession(OzHttpRequestParams r) {
			OzC user = OzConnectionManager.Instance[r.Session.UserID];
			// A session with no connection also leads here. It clears the cache and sets _user to
			// null, so loadConversation then returns null.
			if (_user == null || _user != user) {
				clearConversations();
				_user = user;
			}
		}

		private Page_ChatClient_Conversation loadConversation(OzHttpRequestParams r) {
			if (_user == null)
				return null;
			if (!r.RequestParamList.ContainsKey("convid"))
				return null;
			string convid = r.RequestParamList["convid"];
			Page_ChatClient_Conversation convPage;
			// The first request for a convid creates its page and subscribes to its close event.
			// TryGetValue then returns whatever page is stored under that key.
			if (!_conversations.ContainsKey(convid)) {
				Page_ChatClient_Conversation newConvPage = new Page_ChatClient_Conversation();
				newConvPage.OnClosedInCef += Conversation_OnClosedInCef;
				_conversations.TryAdd(convid, newConvPage);
			}
			if (!_conversations.TryGetValue(convid, out convPage))
				return null;
			return convPage;
		}

		/// <summary>
		/// The event carries only the sender, so the entry is found by comparing control IDs; the
		/// loop stops at the first match.
		/// </summary>
		private void Conversation_OnClosedInCef(object sender, System.EventArgs e) {
			foreach (var kvp in _conversations) {
				if (kvp.Value.ID == (sender as OzGPC).ID) {
					Page_ChatClient_Conversation conv;
					_conversations.TryRemove(kvp.Key, out conv);
					conv.OnClosedInCef -= Conversation_OnClosedInCef;
					conv.Dispose();
					break;
				}
			}
		}

		public Page_ChatClient_ConversationHost() {
			_conversations = new ConcurrentDictionary<string, Page_ChatClient_Conversation>();
		}

		public override bool IndexAjax_UpdateRequestedByID(OzHttpRequestParams r) {
			if (_user != null && r.RequestParamList.ContainsKey("convid")) {
				string convid = r.RequestParamList["convid"];
				Page_ChatClient_Conversation conv;
				if (_conversations.TryGetValue(convid, out conv)) {
					return conv.IndexAjax_UpdateRequestedByID(r);
				}
			}
			return base.IndexAjax_UpdateRequestedByID(r);
		}

		protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams request) {
			if (_user != null && request.RequestParamList.ContainsKey("convid")) {
				string convid = request.RequestParamList["convid"];
				Page_ChatClient_Conversation conv;
				if (_conversations.TryGetValue(convid, out conv)) {
					conv.IndexAjax_UpdateIfNecessary(request);
					return;
				}
			}
			base.IndexAjax_UpdateIfNeeded(request);
		}

		public override void Dispose() {
			if (IsDisposed)
				return;
			lock (SYNC) {
				if (IsDisposed)
					return;
				clearConversations();
				base.Dispose();
			}
		}

		/// <summary>
		/// Each page is unsubscribed before disposal so it cannot call back into this host; Clear
		/// then empties the dictionary.
		/// </summary>
		private void clearConversations() {
			foreach (var kvp in _conversations) {
				kvp.Value.OnClosedInCef -= Conversation_OnClosedInCef;
				kvp.Value.Dispose();
			}
			_conversations.Clear();
		}
	}
}
