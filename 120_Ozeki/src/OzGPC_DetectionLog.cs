/*
 * Shows a connection's newest detection log entries as a short list with a Clear button. On
 * construction it loads up to ten entries from the connection's cache. It then subscribes to the
 * cache's item-added event, so each new entry goes to the top of the list and is refreshed to the
 * client. Clear empties only the displayed list, not the cache, and Dispose unsubscribes so the
 * cache stops calling this component.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzGPC_DetectionLog : OzGPC_List
    {
        private IOzDetectionLogProvider_C _connection;
        private OzGPC_List _logList;
        private OzGPC _clearLog;

        protected override List<OzHtmlHead> HeadElements()
        {
            var headElements = base.HeadElements();
            headElements.Add(new OzHtmlHead_CSS("DetectionLog.css"));

            return headElements;
        }

        public OzGPC_DetectionLog(IOzDetectionLogProvider_C connection)
        {
            ItemDistance = "0";
            _connection = connection;
            InitGUI();

            // Subscribed after InitGUI so that _logList already exists before any added-item
            // callback can run.
            _connection.DetectionLogCache.OnItemAdded += DetectionLogCache_OnItemAdded; ;
        }

        private void InitGUI()
        {
            CSS.Box.Position = BoxPosition.Relative;
            CSSUpdate();
            InitLog();
            InitLogClear();
            InitLogCache();
        }

        private void InitLog()
        {
            _logList = new OzGPC_List
            {
                ItemDistance = "5px",
            };

            _logList.AddClass("DetectionLog");
            _logList.SocketLinkEnabled = true;
            Add(_logList);
        }

        private void InitLogClear()
        {
            _clearLog = new OzGPC_Label("Clear");
            _clearLog.AddClass("DetectionLogClear");
            _clearLog.JS.Script.InitScript(OzScriptType.OnClick);
            _clearLog.JS.OnClick += Clear_OnClick; ;
            Add(_clearLog);
        }


        private void Clear_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (_logList == null || _logList.Count == 0)
            {
                return;
            }

            // Only the on-screen labels are removed; the cached entries remain, and a new instance
            // loads them again.
            _logList.Clear(false);
            RefreshLog();
        }


        private void InitLogCache()
        {
            var cache = _connection.DetectionLogCache;
            int limit = 10;
            List<OzDetectionLog> logs = cache.Select().Limit(limit).OrderBy(x => x.Timestamp).Query();

            foreach (var log in logs)
            {
                // isRefresh is false because these labels are sent with the first render rather
                // than as a client update.
                AddDetectionLog(log, false);
            }
        }

        /// <summary>
        /// New labels go in at index 0, so the list is newest-first and the last item is the
        /// oldest; at ten items that last one is dropped before the insert.
        /// </summary>
        private void AddDetectionLog(OzDetectionLog log, bool isRefresh = false)
        {
            int maxcount = 10;
            int count = _logList.Count;
            if (count >= maxcount)
            {
                _logList.RemoveAt(count - 1);
            }

            string text = log.DetectionString;
            text = CyneTraStrings.ToSingleLine(text);
            // The text is flattened to one line and shortened by GetFrontWithDots with a limit of
            // 25, so labels read "MM.dd. HH:mm:ss - text".
            text = CyneTraStrings.GetFrontWithDots(text, 25);

            string timestamp = log.Timestamp.ToString("MM.dd. HH:mm:ss");
            OzGPC_Label label = new OzGPC_Label(timestamp + " - " + text);
            if (_logList.Count == 0)
            {
                _logList.Add(label);
            } else
            {
                _logList.Insert(0, label);
            }

         
            if( !isRefresh )
            {
                return;
            }

            RefreshLog();
        }

        private void RefreshLog()
        {
            if(_logList == null)
            {
                return;
            }

            // When socket linking is on and a socket exists, the refresh is pushed over the
            // socket; otherwise the list refreshes itself.
            if(_logList.SocketLinkEnabled == true && _logList.Socket != null)
            {
                _logList.Socket.Refresh();
            } else
            {
                _logList.Refresh();
            }
        }

        private void DetectionLogCache_OnItemAdded(object sender, OzEventArgs<OzDetectionLog> e)
        {
            OzDetectionLog log = e.Item;
            AddDetectionLog(log, true);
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

                if( _connection != null)
                {
                    _connection.DetectionLogCache.OnItemAdded -= DetectionLogCache_OnItemAdded; ;
                }

                if (_clearLog != null)
                {
                    if(_clearLog.JS != null)
                    {
                        _clearLog.JS.OnClick -= Clear_OnClick;
                    }
                    _clearLog.Dispose();
                    _clearLog = null;
                }
                base.Dispose();
            }
        }
    }
}
