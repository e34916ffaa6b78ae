/*
 * Shows the history of one call in a dialog, with the entries arranged as a parent and child tree
 * and drawn in the browser by script. The dialog picks the history entries that share a master
 * session id, orders them by time, nests each one under its parent session and hands the roots to
 * the content control. That control serializes them to JSON and calls a browser function. Given a
 * live CallSession, the dialog also subscribes to its state changes and redraws the content on
 * each one; given only an id, it draws once with updating turned off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.VoIP;
using Ozeki.PBX.Json;


namespace Ozeki.PBX
{
    public class OzGPC_CallHistoryContent : OzGPC_Container
	{
		public OzGPC_CallHistoryContent()
		{
			CSS.Box.Width = "1050px;";
			CSS.Box.Height = "500px;";
			CSSUpdate();
		}

		public void CreateContent(OzJson_CallHistoryDataList data, bool updatable)
        {
            string json = OzSerialize.SerializeJsonToString(data, null);
			// The JSON goes in as a script literal and the bool is lowercased, so true arrives as
			// the script keyword true rather than True.
			ExecuteInAllBrowsers("createCallHistoryContent('" + ID + "', " + json + ", " + updatable.ToString().ToLower() + ");");
		}

		public void UpdateContent(OzJson_CallHistoryDataList data)
        {
            string json = OzSerialize.SerializeJsonToString(data, null);
			ExecuteInAllBrowsers("updateCallHistoryContent('" + ID + "', " + json + ");");
		}

		protected override List<OzHtmlHead> HeadElements()
		{
		    List<OzHtmlHead> result = base.HeadElements();

            result.Add(new OzHtmlHead_Script("jquery.cookie.js"));
            result.Add(new OzHtmlHead_Script("jquery-ui.custom.min.js"));
            result.Add(new OzHtmlHead_Script("jquery.dynatree.js"));
            result.Add(new OzHtmlHead_CSS("ui.dynatree.css"));
            result.Add(new OzHtmlHead_Script("timeline-min.js"));
            result.Add(new OzHtmlHead_CSS("timeline.css"));
            result.Add(new OzHtmlHead_CSS("timeline-theme.css"));
            result.Add(new OzHtmlHead_Script("OzGPC_CallHistoryDialog.js"));
            result.Add(new OzHtmlHead_CSS("OzGPC_CallHistoryDialog.css"));

			return result;
		}
	}

	public class OzGPC_CallHistoryDialog : OzGPC_Dialog
	{
		private OzGPC_Label _title;
		private OzGPC_CallHistoryContent _content;
        private CallSession _callSession;

		public OzGPC_CallHistoryDialog()
        {
			_title = new OzGPC_Label("Call history", "13px");
			_title.CSS.Box.MarginLeft = "3px";
			_title.CSSUpdate();
			Title = _title;

			_content = new OzGPC_CallHistoryContent();
			Content = _content;
		}

        public void SetSession(CallSession callSession)
        {
            if (callSession == null)
            {
                return;
            }
            _callSession = callSession;
            var id = _callSession.SessionID;

            // A live session is drawn as updatable because the state-change handler below will
            // keep redrawing the content.
            setSession(id, true);

            _callSession.SessionStateChanged += CallSession_SessionStateChanged;
        }

        public void SetSession(string callSessionId)
        {
            setSession(callSessionId, false);
        }

        private void setSession(string callSessionId, bool updatable)
        {
            if (string.IsNullOrEmpty(callSessionId))
            {
                return;
            }
            var data = createCallHistoryDataList(callSessionId);

            // With no matching history entries, the title and content are left as they were.
            if (data.Count < 1)
            {
                return;
            }

            var dataItem = data.FirstItem();

            _title.Text = $"Call history (Caller: {dataItem.CallerId}, Callee: {dataItem.Destination})";
            _title.Refresh();

            _content.CreateContent(data, updatable);
        }

        /// <summary>
        /// Example: entries A (no parent) then B (parent A), in time order, give one root A with B
        /// among its children. Ordering by time lets a parent be in the dictionary before its
        /// children. An entry whose parent is not already there is not attached, and since it has a
        /// parent id it is not a root either. A repeated SessionId makes Dictionary.Add throw.
        /// </summary>
        private OzJson_CallHistoryDataList createCallHistoryDataList(string masterSessionId)
        {
            var items = OzCallHistoryManager.Instance.GetItems().Where(item => (item as OzCallHistoryEntry).MasterSessionId == masterSessionId)
                .OrderBy(item => (item as OzCallHistoryEntry).DateTime);

            var dictionary = new Dictionary<string, OzJson_CallHistoryData>();
            foreach (OzCallHistoryEntry item in items)
            {
                var logItems = item.LogEntries;
                dictionary.Add(item.SessionId, new OzJson_CallHistoryData(item, logItems));
                if (!string.IsNullOrWhiteSpace(item.ParentSessionId) && dictionary.TryGetValue(item.ParentSessionId, out var parent))
                    parent.Children.Add(dictionary[item.SessionId]);
            }

            // Only root entries with no parent session are sent; children travel inside them.
            var result = dictionary.Values.Where(item => string.IsNullOrWhiteSpace(item.ParentSessionId)).ToList();
            return new OzJson_CallHistoryDataList(result);
        }

        private void CallSession_SessionStateChanged(object sender, SessionStateChangeEventArgs e)
        {
            var masterSessionId = _callSession.SessionID;
            var data = createCallHistoryDataList(masterSessionId);
            _content.CreateContent(data, true);
        }

		public override void Dispose()
		{
			if (IsDisposed)
			{
				return;
			}

			// Checked again under the lock so two concurrent calls cannot both dispose. The
			// handler is removed before the session is dropped, so later state changes no longer
			// reach this dialog.
			lock (SYNC)
			{
				if (IsDisposed)
				{
					return;
				}

				if (_callSession != null)
				{
					_callSession.SessionStateChanged -= CallSession_SessionStateChanged;
					_callSession = null;
				}

				if (_title != null)
				{
					_title.Dispose();
					_title = null;
				}

				if (_content != null)
				{
					_content.Dispose();
					_content = null;
				}
				

				base.Dispose();
			}
		}
	}
}
