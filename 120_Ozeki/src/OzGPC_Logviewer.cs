/*
 * Shows a log source in a web page and keeps its browsers up to date by sending them JavaScript
 * calls. OzGPC_Logviewer_Model holds only the subtitle bar and the log panel, and renders them
 * inside a wrapper div. The viewer turns each incoming message into a label coloured by its level,
 * adds it to the panel and queues it in _newLogsToGUI. Each Ajax update flushes that queue while
 * auto refresh is on. The refresh, reset and cache paths rebuild or extend the panel from a copy
 * of the primary cache consumer's log cache. An idle timer, started when the page is indexed,
 * disconnects from the log system once no visit has been recorded for longer than the idle time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Ozeki
{
    // The model of this part should not store any information, only the references of the visible panels
    // the rest should be saved in the part itself

    public class OzGPC_Logviewer_Model : OzGPC_Model
    {
        public OzGPC_LogPanel LogPanel { get; set; }
        public OzGPC_SectionSubTitle SectionSubTitle { get; set; }


        /// <summary>
        /// Visits the subtitle first and then the panel. Returns true as soon as either visit
        /// returns true, so the panel is skipped when the subtitle already stopped the walk.
        /// </summary>
        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            if (IndexChildren(SectionSubTitle, function)) return true;
            if (IndexChildren(LogPanel, function)) return true;
            return false;
        }

        /// <summary>
        /// The wrapper div takes the model ID and its attribute settings, then holds the subtitle
        /// and a second div that wraps the panel.
        /// </summary>
        public override string GetHTML(OzHttpRequestParams req = null)
        {
            var sb = new System.Text.StringBuilder();

            sb.Append("<div id='").Append(ID).Append("'");

            Append(sb, Class);
            Append(sb, Enabled);
            Append(sb, Visibility);
            Append(sb, CSS);
            Append(sb, JS);

            sb.Append(">");
            Append(sb, SectionSubTitle, req);

            // The inner div's id is the model ID with "LOG" appended: an ID of "v7" gives "v7LOG",
            // with class LogPanel for the stylesheet.
            sb.Append("<div id='").Append(ID).Append("LOG' class='LogPanel'>");
            Append(sb, LogPanel, req);
            sb.Append("</div>");

            sb.Append("</div>");

            return sb.ToString();
        }
    }

    /// <summary>
    /// Ties this component to OzGPC_Logviewer_Model under the name "Logviewer".
    /// </summary>
    [OzA_Model(typeof(OzGPC_Logviewer_Model), "Logviewer")]
    public class OzGPC_LogviewerSlow : OzGPC, IOzLogConsumer
    {
        /// <summary>
        /// Caps both the panel's label count and the pending queue. The constructor overwrites this
        /// initial value with its maxLogEntries argument.
        /// </summary>
        public int MaxLogEntriesOnGUI = 500;
        /// <summary>
        /// How many cache entries before a given line SendLogCache fetches in one step.
        /// </summary>
        private const int Logstep = 100;
        /// <summary>
        /// Guards the panel, the pending queue and reads of _logCache across request threads, timer
        /// threads and log callbacks.
        /// </summary>
        readonly object _sync = new object();
        OzGPC_LogviewerHyperLink _downloadLink;

        /// <summary>
        /// Labels added since the last flush to browsers, oldest first.
        /// </summary>
        List<OzGPC_LogLabel> _newLogsToGUI;
        OzGPC_Image _buttonClear;
        OzGPC_Image _buttonRefresh;
        OzGPC_Label _labelUpdate;
        OzGPC_SwitchButton _buttonRefreshSiwtch;

        /// <summary>
        /// A value of zero or less turns off the splitting of long lines in AppendLogEntryToGUI.
        /// </summary>
        public int MaxRowLength;
        private bool _isAutoRefresh;
        bool _connectedToLogSystem;
         /// <summary>
         /// Snapshot of the cache consumer's entries, replaced on refresh and when a looked-up line
         /// is missing.
         /// </summary>
         List<OzLogMessage> _logCache;
       Timer _turnOffTimer;
        /// <summary>
        /// Idle limit in milliseconds. It is used both as the timer interval and as the allowed gap
        /// since the last visit.
        /// </summary>
        private int _idleTime;

       /// <summary>
       /// Visit time taken from the last Ajax request and compared against Environment.TickCount.
       /// </summary>
       int _lastTick;
        /// <summary>
        /// Set once the cache has been loaded into the panel. Disconnecting clears it, so the next
        /// connect loads the cache again.
        /// </summary>
        private bool _logCachloaded;
        public OzGPC_List TitleList;

        /// <summary>
        /// Null when the base model is not an OzGPC_Logviewer_Model.
        /// </summary>
        protected OzGPC_Logviewer_Model Model
        {
            get
            {
                return base.Model as OzGPC_Logviewer_Model;
            }
        }
        protected override List<OzHtmlHead> HeadElements()
        {
            return new List<OzHtmlHead>
            {
                new OzHtmlHead_CSS("Grid.css"),
                new OzHtmlHead_CSS("1/Logviewer.css"),
                new OzHtmlHead_Script("Logviewer.js"),
            };
        }
        
        public OzGPC_SectionSubTitle SectionSubTitle
        {
            get { return Model.SectionSubTitle; }
            private set { Model.SectionSubTitle = value; }
        }
        public OzGPC_LogPanel LogPanel
        {
            get { return Model.LogPanel; }
            // A null value is ignored. A non-null panel gets an OnLoad script that scrolls it to
            // the bottom when it loads in the browser.
            private set
            {
                if (value == null) return;
                Model.LogPanel = value;
                if (Model.LogPanel != null)
                {
                    Model.LogPanel.OnLoad = "ScrollToBottomLogPanel('" + Model.LogPanel.ID + "');";
                }
            }
        }

        /// <summary>
        /// Scrolls the log panel to the bottom in the requesting session each time the viewer is
        /// displayed.
        /// </summary>
        public override void DisplayRequested(OzHttpRequestParams e)
        {
            e.Session.Execute("ScrollToBottomLogPanel('" + LogPanel.ID + "');");
        }

       

        public OzLogSource ItemLogSource { get; set; }

        /// <summary>
        /// Disconnects before switching, so the viewer unregisters from the old source.
        /// Reconnecting then registers with the new source and loads its cache. In the constructor
        /// _downloadLink is still null here; it is created later with ItemLogSource already set.
        /// </summary>
        public void ChangeLogSource(OzLogSource logSource)
        {
            DisconnectFromLogSystem();
            ItemLogSource = logSource;
            if (_downloadLink != null)
                _downloadLink.ChangeLogSource(logSource, false);

            ConnectToLogSystem();
        }
        /// <summary>
        /// A line longer than MaxRowLength goes to CyneTraStrings.Split, and each piece is passed
        /// back through this method, so a piece still over the limit is split again. Any exception
        /// is swallowed, so one bad line never reaches the log producer.
        /// </summary>
        void AppendLogEntryToGUI(string log, LogLevel lvl)
        {
   
                try
                {
                    if (MaxRowLength > 0 && log.Length > MaxRowLength)
                    {
                        var strings = CyneTraStrings.Split(log, MaxRowLength);
                        foreach (var s in strings)
                        {
                            AppendLogEntryToGUI(s, lvl);
                        }
                        return;
                    }

                    
                    var newLog = NewLabelLog(log, lvl);
                    ShowNewLog(newLog);
                    

                }
                catch { }
            
        }


        /// <summary>
        /// Error and Warning get their own CSS classes and every other level gets none. The text
        /// goes through CyneTraStrings.HtmlTagSafe before it becomes a label.
        /// </summary>
        private OzGPC_LogLabel NewLabelLog(string log, LogLevel lvl)
        {
            switch (lvl)
            {
                case LogLevel.Error: return new OzGPC_LogLabel(CyneTraStrings.HtmlTagSafe(log), "LogLabelError");
                case LogLevel.Warning: return new OzGPC_LogLabel(CyneTraStrings.HtmlTagSafe(log), "LogLabelWarning");
            }
            return new OzGPC_LogLabel(CyneTraStrings.HtmlTagSafe(log), null);
        }

        /// <summary>
        /// Under the lock, the label joins both the panel and the pending queue. Each is trimmed
        /// from the front: with a cap of 500, adding the 501st label removes index 0 from both. The
        /// final scroll call is sent to all browsers immediately.
        /// </summary>
        private void ShowNewLog(OzGPC_LogLabel newLog)
        {
            lock(_sync)
            {
            LogPanel.Add(newLog);
            _newLogsToGUI.Add(newLog);
            if (_newLogsToGUI.Count > MaxLogEntriesOnGUI) _newLogsToGUI.RemoveAt(0);

            while (LogPanel.Count > MaxLogEntriesOnGUI) LogPanel.RemoveAt(0);
            ScrollToBottom();
        }}

        private void ScrollToBottom()
        {
            LogPanel.ExecuteInAllBrowsers($"ScrollToBottomLogPanel('{Model.LogPanel.ID}');");
        }

        /// <summary>
        /// The level is read from the third space-separated token. "a b WARN text" gives Warning,
        /// and a message with fewer than three tokens stays Info.
        /// </summary>
        public void AppendToLog(string fullyFormattedLogMessage)
        {
            var logEntry = fullyFormattedLogMessage.Split(' ');
            var logLevel = LogLevel.Info;
            if (logEntry.Length > 2)
            {
                switch (logEntry[2])
                {
                    case "INFO": logLevel = LogLevel.Info; break;
                    case "ERRO": logLevel = LogLevel.Error; break;
                    case "WARN": logLevel = LogLevel.Warning; break;
                    case "DEBU": logLevel = LogLevel.Debug; break;
                    case "NONE": logLevel = LogLevel.None; break;
                    case "TRAC": logLevel = LogLevel.Trace; break;
                    // Tokens outside the four-letter codes are tried as enum names or numbers. If
                    // Enum.TryParse fails, the level falls back to Info.
                    default:
                        if (!Enum.TryParse(logEntry[2], out logLevel))
                            logLevel = LogLevel.Info;
                        break;
                }
            }

            this.AppendLogEntryToGUI(fullyFormattedLogMessage, logLevel);
        }

        /// <summary>
        /// The clear button's client script has already emptied the browser's panel. This handler
        /// only empties the server-side panel and leaves the pending queue untouched.
        /// </summary>
        void ClearButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (LogPanel != null)
            lock (_sync)
            {
                LogPanel.Clear(false);
            }
        }

        void SwitchButton_OnSwitchOff(object sender, OzAjaxUpdateArgs e)
        {
            IsAutoRefresh = false;
        }

        void SwitchButton_OnSwitchOn(object sender, OzAjaxUpdateArgs e)
        {
            IsAutoRefresh = true;
        }

        void RefreshButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            refresh();
        }
        /// <summary>
        /// Rebuilds the panel from a fresh cache copy, keeping the last MaxLogEntriesOnGUI entries.
        /// With 700 cached and a cap of 500, start is 200 and entries 200 to 699 are shown. Returns
        /// silently when the source has no primary cache consumer.
        /// </summary>
        void refresh()
        {
            var logConsumer = OzSystemLogger.GetPrimaryCacheConsumer(ItemLogSource);
            if (logConsumer == null) return;
            _logCache = logConsumer.GetLogCacheCopy();

            var start = _logCache.Count - MaxLogEntriesOnGUI;
            if (start < 0) start = 0;
            var logs = LogList(_logCache, start);

            var JScommand =
                $"RemoveAllLine('{LogPanel.ID}');";
            var newHTMLs = new List<string>();
            var newIDs = new List<string>();
            lock (_sync)
            {
            LogPanel.Clear(false);
            // Walks newest to oldest and inserts each label at index 0, so the panel ends up in
            // cache order. The HTML and ID lists are built newest first, which is the order
            // FirstChildAppend receives them in.
            for (var i = logs.Count - 1; i >= 0; i--)
            {
                newHTMLs.Add(logs[i].GetHTML());
                newIDs.Add(logs[i].ID);

                LogPanel.Insert(0, logs[i], "auto", "auto");
            }
            }
            var JSHTML = OzSerialize.SerializeJsonToString(newHTMLs);
            var JSIDs = OzSerialize.SerializeJsonToString(newIDs);


            // The browser first removes every line, then receives the rebuilt set in one script.
            ExecuteInAllBrowsers(JScommand +
                                 $"FirstChildAppend('{LogPanel.ID}', {JSHTML}, {JSIDs}, 0);");

        }


        /// <summary>
        /// Setting the current value does nothing. Turning it on checks the switch and refreshes
        /// the panel. Turning it off unchecks the switch, and sendNewLogs stops flushing while the
        /// queue keeps collecting labels up to the cap.
        /// </summary>
        public bool IsAutoRefresh
        {
            get { return _isAutoRefresh; }
            set
            {
                if (_isAutoRefresh == value) return;
                _isAutoRefresh = value;
                if (_isAutoRefresh)
                {
                    if (!_buttonRefreshSiwtch.IsChecked)
                        _buttonRefreshSiwtch.IsChecked = true;
                    LogPanel.Refresh();
                }
                else
                {
                    _buttonRefreshSiwtch.IsChecked = false;

                }
            }
        }

        public void Close()
        {

        }

        /// <summary>
        /// Entry point for messages from the log system. The text comes from the message's ToString
        /// and the level from its LogLevel.
        /// </summary>
        public void DoLog(OzLogMessage log)
        {
            var logstr = log.ToString();
            this.AppendLogEntryToGUI(logstr, log.LogLevel);
        }

        /// <summary>
        /// Drops queued labels the panel already holds, then rebuilds the panel and all browsers
        /// from the cache.
        /// </summary>
        public void Reset()
        {
            RemoveExistingLogsFromQueue();
            refresh();
        }

        /// <summary>
        /// The flag makes repeated calls harmless. Registration happens before the cache load, so
        /// messages logged after the copy is taken reach DoLog.
        /// </summary>
        private void ConnectToLogSystem()
        {
            if (_connectedToLogSystem) return;

            OzSystemLogger.RegisterLogConsumer(ItemLogSource, this);
            LoadLogCache();

            _connectedToLogSystem = true;
        }

        /// <summary>
        /// Clearing _logCachloaded lets the next connect load the cache into the panel again.
        /// </summary>
        private void DisconnectFromLogSystem()
        {
            if (!_connectedToLogSystem) return;

            OzSystemLogger.UnRegisterLogConsumer(this);
            _connectedToLogSystem = false;
            _logCachloaded = false;
        }

        /// <summary>
        /// A full page index prunes the queue, then starts or restarts the idle timer. Reconnection
        /// happens only when the timer had been disposed.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            RemoveExistingLogsFromQueue();
            ConnectLogAndStartTimer();
            base.IndexB(r);
        }

        /// <summary>
        /// Removes queued labels that the panel still contains, so sendNewLogs does not send them
        /// again. Labels already trimmed from the panel stay queued. The count is checked again
        /// inside the lock because another thread may have flushed the queue meanwhile.
        /// </summary>
        private void RemoveExistingLogsFromQueue()
        {
            if (_newLogsToGUI == null || _newLogsToGUI.Count == 0) return;
            lock (_sync)
            {
                if (_newLogsToGUI.Count == 0) return;
                _newLogsToGUI.RemoveAll(x => LogPanel.Contains(x));
            }
        }

        public override void OnClientActionReceived(OzHttpRequestParams r)
        {
            base.OnClientActionReceived(r);
        }

        /// <summary>
        /// Acts only when the request's "ca" parameter equals "OnLogCache", and then replaces the
        /// _logCache snapshot.
        /// </summary>
        private void LoadLogCache(OzHttpRequestParams r)
        {
            if (!r.RequestParamList.ContainsKey("ca"))
                return;

            if (r.RequestParamList["ca"] != "OnLogCache")
                return;

            var logConsumer = OzSystemLogger.GetPrimaryCacheConsumer(ItemLogSource);
            if (logConsumer == null) return;
            _logCache = logConsumer.GetLogCacheCopy();
        }

   
        /// <summary>
        /// Hands a client-supplied log line and scroll height to SendLogCache, and returns without
        /// action when the parameters are absent or not numeric.
        /// </summary>
        void PushLogCache(OzHttpRequestParams r)
        {
            if (!r.RequestParamList.TryGetValue("log", out string log))
                return;

            if (!r.RequestParamList.TryGetValue("log", out string scrollHeightStr)) return;
            if (!int.TryParse(scrollHeightStr, out int scrollheight)) return;
            SendLogCache(log, scrollheight);
        }

        /// <summary>
        /// The first call creates the timer and connects. Later calls stop and restart it, pushing
        /// the next Elapsed a full interval away. With _idleTime at 100000 ms, the idle check runs
        /// every 100 seconds.
        /// </summary>
        private void ConnectLogAndStartTimer()
        {
            if (_turnOffTimer == null)
            {
                _turnOffTimer = new Timer(_idleTime);
                _turnOffTimer.Elapsed += TurnOff_Elapsed;
                _turnOffTimer.Start();
                ConnectToLogSystem();
            }
            else
            {
                _turnOffTimer.Stop();
                _turnOffTimer.Start();
            }

        }


        /// <summary>
        /// System.Timers raises Elapsed on a pool thread. With _lastTick at 1,000,000 and a current
        /// tick count of 1,150,000, the 150,000 gap exceeds 100,000, so the viewer disconnects and
        /// drops the timer. Exceptions are swallowed so the timer thread never fails.
        /// </summary>
        private void TurnOff_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                var timeStampRequestEnd = Environment.TickCount;

                if (Math.Abs(_lastTick - timeStampRequestEnd) > _idleTime)
                {
                    DisconnectFromLogSystem();
                    DisposeTimer();
                }
            }
            catch { }

        }


        /// <summary>
        /// Fetches up to Logstep entries older than the given line and adds them to the top of the
        /// panel and the browsers. This path does not trim the panel to MaxLogEntriesOnGUI.
        /// </summary>
        private void SendLogCache(string log, int scrollheight)
        {
            var subLogCache = GetUpToDateLogCache(log);
            if (subLogCache == null) return;

            var logs = LogList(subLogCache, 0);

            if (logs.Count == 0) return;
            var newHTMLs = new List<string>();
            var newIDs = new List<string>();
            lock (_sync)
            {
            for (var i = logs.Count - 1; i >= 0; i--)
            {
                newHTMLs.Add(logs[i].GetHTML());
                newIDs.Add(logs[i].ID);

                LogPanel.Insert(0, logs[i], "auto", "auto");
            }
            }
            var JSHTML = OzSerialize.SerializeJsonToString(newHTMLs);
            var JSIDs = OzSerialize.SerializeJsonToString(newIDs);
            this.ExecuteInAllBrowsers(
                $"FirstChildAppend('{LogPanel.ID}', {JSHTML}, {JSIDs});");
        }

        /// <summary>
        /// Takes a snapshot only if none exists yet. If the line is not found there, or has nothing
        /// before it, it takes one fresh snapshot and looks again. Returns null when there is no
        /// cache consumer or still nothing to show.
        /// </summary>
        private List<OzLogMessage> GetUpToDateLogCache(string log)
        {

            var logConsumer = OzSystemLogger.GetPrimaryCacheConsumer(ItemLogSource);
            if (logConsumer == null) return null;
            if (_logCache == null)
                _logCache = logConsumer.GetLogCacheCopy();
            var logCacheCopy = GetLogCacheCopy(log, Logstep);


            if (logCacheCopy == null || logCacheCopy.Count == 0)
            {
                _logCache = logConsumer.GetLogCacheCopy();
                logCacheCopy = GetLogCacheCopy(log, Logstep);
            }

            return logCacheCopy.Count == 0 ? null : logCacheCopy;
        }

        /// <summary>
        /// Matches the first entry whose ToString equals the text, then returns the entries just
        /// before it. At index 250 with a count of 100 it returns 150 to 249. At index 30 it
        /// returns 0 to 29, and at index 0 or with no match it returns an empty list.
        /// </summary>
        List<OzLogMessage> GetLogCacheCopy(string log, int count)
        {
            lock (_sync)
            {
                var line = _logCache.FirstOrDefault(i => i.ToString() == log);
                if (line != null)
                {
                    var i = _logCache.IndexOf(line);
                    var start = i - count;
                    if (start < 0) start = 0;

                    return GetLogCacheCopy(start, i);
                }
            }

            return new List<OzLogMessage>();
        }

        /// <summary>
        /// End is exclusive and clamped to the cache size. A negative or past-the-end start, or an
        /// empty range, gives an empty list. Monitor locks are re-entrant, so calling this from the
        /// overload above while it holds _sync does not block.
        /// </summary>
        List<OzLogMessage> GetLogCacheCopy(int start, int end)
        {
            if (end > _logCache.Count) end = _logCache.Count;
            var count = end - start;

            if (start < 0 || start > _logCache.Count || count < 1) return new List<OzLogMessage>();

            lock (_sync)
            {
                return new List<OzLogMessage>(_logCache.GetRange(start, count));
            }
        }

        /// <summary>
        /// Records the visit time for the idle check, then flushes pending labels before the base
        /// update runs.
        /// </summary>
        protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams request)
        {
            _lastTick = request.LastVisitTime;
            sendNewLogs();
            base.IndexAjax_UpdateIfNeeded(request);
        }
        /// <summary>
        /// Holds the lock for the whole flush so no label lands in the queue between the snapshot
        /// and Clear. Null HTML is skipped. Line breaks are stripped so each label is one string in
        /// the JSON array. The cap is passed along so the browser can trim its own panel.
        /// </summary>
        void sendNewLogs()
        {
            lock (_sync)
            {
                if (!_isAutoRefresh ) return;
                var newLogs = _newLogsToGUI.ToList();
                if (newLogs.Count <= 0) return;
                var newLogList = new List<string>(newLogs.Count);
                foreach (var newLog in newLogs)
                {
                    var str = newLog.GetHTML();
                    if (str != null)
                    {
                        var kivag = str.Trim().Replace("\r\n", "").Replace("\r", "").Replace("\n", "");
                        newLogList.Add(kivag);
                    }
                }

                var JSMessage = OzSerialize.SerializeJsonToString(newLogList);

                ExecuteInAllBrowsers($"RefreshLogviewer('{ID}', '{LogPanel.ID}', {JSMessage}, {MaxLogEntriesOnGUI});");
                _newLogsToGUI.Clear();
            }
        }

        private void LoadLogCache()
        {
            // The flag is set before the consumer lookup, so a missing consumer is not tried again
            // until the viewer disconnects.
            if (_logCachloaded) return;
           // Sets the flag before the consumer lookup.
           _logCachloaded=true;
            var logConsumer = OzSystemLogger.GetPrimaryCacheConsumer(ItemLogSource);
            if (logConsumer == null) return;
            // This copy stays local and does not replace the _logCache snapshot.
            var logCache = logConsumer.GetLogCacheCopy(); 
            lock (_sync)
            {
                if (LogPanel == null) return;
                LogPanel.Clear(false);
                var start = logCache.Count - MaxLogEntriesOnGUI;
                if (start < 0) start = 0;
                var logs = LogList(logCache, start);

                for (var i = 0; i < logs.Count; i++)
                {
                    var log = logs[i];
                    // Adds the last MaxLogEntriesOnGUI entries straight to the panel's model in
                    // cache order, then refreshes once rather than once per label.
                    LogPanel.Model.Add(log);
                }
                LogPanel.Refresh();
            }
        }
 
        /// <summary>
        /// Builds a label for each entry from start to the end of the list. A start at or past the
        /// count gives an empty list.
        /// </summary>
        private List<OzGPC_LogLabel> LogList(List<OzLogMessage> logCache, int start)
        {
            var array = new List<OzGPC_LogLabel>();
            for (var i = start; i < logCache.Count; i++)
            {
                var logEntry = logCache[i];
                var log = NewLabelLog(logEntry.ToString(), logEntry.LogLevel);
                array.Add(log);
            }

            return array;
        }
 

        /// <summary>
        /// The panel and queue exist before ChangeLogSource registers the viewer, because DoLog can
        /// then be called and ShowNewLog uses both. The title panel is built after the source is
        /// set, so the download link and file label see ItemLogSource. SetBorderlessStyle needs the
        /// title bar that createTitlePanel creates.
        /// </summary>
        public OzGPC_LogviewerSlow(OzLogSource logSource = null, int maxLogEntries = 500)
        {
           
            MaxLogEntriesOnGUI = maxLogEntries;
            // 100000 ms, which is 100 seconds of idle time.
            _idleTime = 100000;
            _newLogsToGUI = new List<OzGPC_LogLabel>();
            

            createLogPanel();

            ChangeLogSource(logSource);

            Class = "Logviewer";

            // Passes both the viewer ID and the panel ID to the browser-side setup.
            OnLoad = $"InitLogviewer('{ID}', '{LogPanel.ID}');";

            createTitlePanel();
            SetBorderlessStyle();

        }

        /// <summary>
        /// Draws a one-pixel grey border with rounded corners around the viewer, and gives the
        /// title bar a gradient with matching rounded top corners.
        /// </summary>
        public void SetBorderFullStyle()
        {
            CSS.Border.Border = "1px solid #707070";
            CSS.Border.Radius = "0.4rem";
            CSSUpdate();
            SectionSubTitle.Title.CSS.Background.Background = "linear-gradient(rgb(240, 240, 240), rgb(200, 200, 200))";
            SectionSubTitle.Title.CSS.Border.TopLeftRadius = "0.4rem";
            SectionSubTitle.Title.CSS.Border.TopRightRadius = "0.4rem";
            SectionSubTitle.Title.CSSUpdate();
        }

        /// <summary>
        /// Removes exactly the properties SetBorderFullStyle sets, so the two methods can be
        /// switched back and forth.
        /// </summary>
        public void SetBorderlessStyle()
        {
            CSS.Border.RemoveCSS(BorderPropertiesEnum.Radius);
            CSS.Border.RemoveCSS(BorderPropertiesEnum.Border);
            CSSUpdate();
            SectionSubTitle.Title.CSS.Background.RemoveCSS(BackgroundPropertiesEnum.Background);

            SectionSubTitle.Title.CSS.Border.RemoveCSS(BorderPropertiesEnum.TopLeftRadius);
            SectionSubTitle.Title.CSS.Border.RemoveCSS(BorderPropertiesEnum.TopRightRadius);
            SectionSubTitle.Title.CSSUpdate();
        }

       

        /// <summary>
        /// Removes padding around the title container and lays out the information container as a
        /// flex box.
        /// </summary>
        private void createTitlePanel()
        {
            SectionSubTitle = new OzGPC_SectionSubTitle();

            SectionSubTitle.TitleContainer.CSS.Box.Padding = "0";
            SectionSubTitle.TitleContainer.CSSUpdate();

            SectionSubTitle.Title = createHeaderBar();
            SectionSubTitle.Title.AddClass("LogSectionTitle");

            SectionSubTitle.InformationContainer.CSS.Box.Display = BoxDisplay.Flex;
            SectionSubTitle.InformationContainer.CSSUpdate();
        }

        /// <summary>
        /// A responsive horizontal list with no gap between the left group (download link and file
        /// path) and the right group (update controls).
        /// </summary>
        private OzGPC createHeaderBar()
        {
            var leftList = createLeftList();
            var rightList = createRightList();
            var List = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,

                ItemDistance = "0",
                IsResponsive = true,
            };
            List.AddItems(leftList, rightList);
            List.AddClass("LogHeader");
            return List;
        }

        /// <summary>
        /// Creates the download link with the current ItemLogSource. The file path label is added
        /// only when a primary file consumer exists.
        /// </summary>
        private OzGPC createLeftList()
        {
            _downloadLink = new OzGPC_LogviewerHyperLink(ItemLogSource, "Events");

            var label = ceateLogFileLabel();
            TitleList = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,

                ItemDistance = "5px"
            };
            TitleList.CSS.Box.AlignItems = BoxAlignItems.Center;
            TitleList.CSSUpdate();
            TitleList.Add(_downloadLink);
            if (label != null)
                TitleList.Add(label);

            return TitleList;
        }

        /// <summary>
        /// Returns null when the source has no primary log file consumer. Otherwise it shows the
        /// log directory and file name joined into one path.
        /// </summary>
        private OzGPC ceateLogFileLabel()
        {
            var fileConsumer = OzSystemLogger.GetPrimaryLogFileConsumer(ItemLogSource);
            if (fileConsumer == null) return null;

            var config = fileConsumer.ConfigOfLogConsumerFile;

            var ll = new OzGPC_LabelShortened_Expand(Path.Combine(config.LogDirectory, config.LogFilename), 0);
            ll.CSS.Box.MarginTop = "auto";
            ll.CSS.Box.MarginBottom = "auto";
            ll.CSSUpdate();

            ll.Label.CSS.Text.FontSize = "12px";
            ll.Label.CSSUpdate();
            return ll;
        }

        /// <summary>
        /// Each control is created before the list is built. createRefreshSwitch also sets
        /// IsAutoRefresh, which needs both the switch and LogPanel to exist already.
        /// </summary>
        private OzGPC createRightList()
        {
            createRefreshLabel();
            createRefreshSwitch();
            createClearButton();
            createRefreshButton();


            var List = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,

                ItemDistance = "5px"
            };
            List.AddClass("LogSwitchButton");
            List.AddItems(_labelUpdate, _buttonRefreshSiwtch, _buttonClear, _buttonRefresh);
            return List;
        }

        private void createRefreshLabel()
        {
            _labelUpdate = new OzGPC_Label("Update");
            _labelUpdate.CSS.Color.ColorStr = "#494949";
            _labelUpdate.CSS.Text.FontSize = "12px";
            _labelUpdate.CSSUpdate();
        }

        private void createRefreshSwitch()
        {
            _buttonRefreshSiwtch = new OzGPC_SwitchButton();
            _buttonRefreshSiwtch.OnSwitchOn += SwitchButton_OnSwitchOn;
            _buttonRefreshSiwtch.OnSwitchOff += SwitchButton_OnSwitchOff;
            // Runs only after the switch exists, because the IsAutoRefresh setter sets the
            // switch's checked state.
            IsAutoRefresh = true;
        }

        /// <summary>
        /// The click runs RemoveAllLine in the browser straight away and also raises
        /// ClearButton_OnClick on the server, so both sides empty the panel.
        /// </summary>
        private void createClearButton()
        {
            _buttonClear = new OzGPC_Image("/Clear.svg");
            _buttonClear.Class = "GridFilterGreyButton";

            _buttonClear.JS.Script.InitScript(OzScriptType.OnClick);

            _buttonClear.JS.Script.OnClick.Function.Custom = "RemoveAllLine('" + LogPanel.ID + "'); ";
            _buttonClear.JS.OnClick += ClearButton_OnClick;

            OzGPCEx_ToolTip.AddToolTip(_buttonClear, "Clear");
        }

        /// <summary>
        /// Unlike the clear button, this button has no client script: the browser is updated only
        /// by the script that refresh sends back.
        /// </summary>
        private void createRefreshButton()
        {
            _buttonRefresh = new OzGPC_Image("/Refresh.svg");
            _buttonRefresh.Class = "GridFilterGreyButton";

            _buttonRefresh.JS.Script.InitScript(OzScriptType.OnClick);
 
            _buttonRefresh.JS.OnClick += RefreshButton_OnClick;

            OzGPCEx_ToolTip.AddToolTip(_buttonRefresh, "Refresh");
        }


        /// <summary>
        /// Assigning through the LogPanel property attaches the scroll-to-bottom OnLoad script.
        /// </summary>
        private void createLogPanel()
        {

            LogPanel = new OzGPC_LogPanel();
            LogPanel.CSS.Box.Overflow = BoxOverflow.Auto;
            LogPanel.CSS.Box.Flex = "1";
            LogPanel.CSSUpdate();

        }
        /// <summary>
        /// Detaches the handler before stopping and disposing, so a late Elapsed does not run
        /// TurnOff_Elapsed. Nulling the field lets ConnectLogAndStartTimer create a new timer and
        /// reconnect.
        /// </summary>
        void DisposeTimer()
        {
            if (_turnOffTimer == null) return;

            _turnOffTimer.Elapsed -= TurnOff_Elapsed;
            _turnOffTimer.Stop();
            _turnOffTimer.Dispose();
            _turnOffTimer = null;
        }
        
        /// <summary>
        /// IsDisposed is checked again inside SYNC so two concurrent calls dispose only once. Event
        /// handlers are detached from each child before it is disposed.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;
            OzSystemLogger.UnRegisterLogConsumer(this);
            DisposeTimer();
            if (_downloadLink != null)
            {
                _downloadLink.Dispose();
                _downloadLink = null;
            }
            if (_buttonClear != null)
            {
                if (_buttonClear.JS != null)
                    _buttonClear.JS.OnClick -= ClearButton_OnClick;
                _buttonClear.Dispose();
                _buttonClear = null;
            }

            if (_buttonRefresh != null)
            {
                if (_buttonRefresh.JS != null)
                    _buttonRefresh.JS.OnClick -= RefreshButton_OnClick;
                _buttonRefresh.Dispose();
                _buttonRefresh = null;
            }

            if (_buttonRefreshSiwtch != null)
            {
                _buttonRefreshSiwtch.OnSwitchOn -= SwitchButton_OnSwitchOn;
                _buttonRefreshSiwtch.OnSwitchOff -= SwitchButton_OnSwitchOff;
                _buttonRefreshSiwtch.Dispose();
                _buttonRefreshSiwtch = null;
            }

            if (_labelUpdate != null)
            {
                _labelUpdate.Dispose();
                _labelUpdate = null;
            }


            if (SectionSubTitle != null)
            {
                SectionSubTitle.Dispose();
                SectionSubTitle = null;
            }
            if (LogPanel != null)
            {
                LogPanel.Dispose();
                LogPanel = null;
            }
            base.Dispose();
            }
        }
    }
    /// <summary>
    /// Adds nothing to the base class and uses the same defaults: an optional log source and 500
    /// entries.
    /// </summary>
    public class OzGPC_Logviewer : OzGPC_LogviewerSlow
    {

        public OzGPC_Logviewer(OzLogSource logSource = null, int maxLogEntries = 500)
  : base(logSource, maxLogEntries)
        {

        }
      
    }

}
