/*
 * Shows the log lines of one log source in a browser panel: the logging system pushes messages in,
 * and the page pulls them out. The component registers itself as a log consumer. Each incoming
 * message, whether from DoLog or AppendToLog, becomes a level-styled label that is queued under
 * _sync. On a full page load, Onload sends the cached lines of the source's primary log file
 * consumer to the client as a JSON array. Later AJAX requests that carry the logviewfast parameter
 * drain the queue into another JSON array, but only while auto refresh is on.
 */
using System;
using Elements = Ozeki;
using System.Collections.Generic;
using System.Linq;


namespace Ozeki
{
    /// <summary>
    /// Rendering is done by OzGPC_LogviewerFast_Model. The Model property below casts base.Model to
    /// that type, and the SectionSubTitle header is stored on it.
    /// </summary>
    [OzA_Model(typeof(OzGPC_LogviewerFast_Model), "LogviewerFast")]
    /// <summary>
    /// OzGPC_LogviewerFast is the GUI component for Logviewing in Ozeki.Base.
    /// </summary>
    public class OzGPC_LogviewerFast : OzGPC, IOzLogConsumer
    {
        OzGPC_Label _labelUpdate;
        OzGPC_Button _buttonClear;
        OzGPC_Image _buttonRefresh;
        OzGPC_SwitchButton _buttonRefreshSiwtch;
        /// <summary>
        /// Labels built from received log messages that have not yet gone to the browser; items are
        /// added and drained only inside lock (_sync).
        /// </summary>
        List<OzGPC_LogLabel> _newLogsToGUI;

        /// <summary>
        /// Kept so that ChangeLogSource can retarget the download file name when the source
        /// changes.
        /// </summary>
        OzGPC_LogviewerHyperLink _downloadLink;
        public int MaxLogEntriesOnGUI;

        /// <summary>
        /// Starts false so that setting IsAutoRefresh to true in createRefreshSwitch passes the
        /// setter's equality check and checks the switch.
        /// </summary>
        bool _isAutoRefresh = false;

        public OzLogSource ItemLogSource { get; set; }

        /// <summary>
        /// Unregisters before swapping the source, so this consumer is never registered for two
        /// sources at once. During construction _downloadLink is still null, because
        /// createTitlePanel runs later and builds the link from the new ItemLogSource.
        /// </summary>
        public void ChangeLogSource(OzLogSource logSource)
        {
            DisconnectFromLogSystem();
            ItemLogSource = logSource;

            if (_downloadLink != null)
            {
                _downloadLink.ChangeLogSource(logSource);
            }
            ConnectToLogSystem();
        }

        /// <summary>
        /// Guards ConnectToLogSystem and DisconnectFromLogSystem so that repeated calls register or
        /// unregister only once.
        /// </summary>
        bool _connectedToLogSystem;

        readonly object _sync = new object();

        /// <summary>
        /// Stylesheets and scripts the page needs. The clusterize files back the clusterize-scroll
        /// and clusterize-content divs written by the model, and the script emitted by Onload calls
        /// into these scripts.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            return new List<OzHtmlHead>()
            {
                new OzHtmlHead_CSS("Grid.css"),
                new OzHtmlHead_CSS("Logviewer.css"),
                new OzHtmlHead_CSS("clusterize.css"),
                new OzHtmlHead_Script("externs.js"),
                new OzHtmlHead_Script("clusterize.min.js"),
                new OzHtmlHead_Script("LogViewerFast.js"),
            };
        }

        /// <summary>
        /// Returns null if the base model is of another type; SectionSubTitle and everything built
        /// on it would then throw.
        /// </summary>
        protected OzGPC_LogviewerFast_Model Model
        {
            get
            {
                return base.Model as OzGPC_LogviewerFast_Model;
            }
        }


        /// <summary>
        /// Stored on the model rather than in a field, so the model can render it and list it as
        /// the only child in IndexChildren.
        /// </summary>
        public OzGPC_SectionSubTitle SectionSubTitle
        {
            get { return Model.SectionSubTitle; }
            private set { Model.SectionSubTitle = value; }
        }

        /// <summary>
        /// Order matters here. The queue must exist before ChangeLogSource registers this consumer,
        /// because DoLog writes to it. createTitlePanel needs ItemLogSource for the download link.
        /// SetBorderlessStyle touches SectionSubTitle.Title, so it must run after the title exists.
        /// </summary>
        public OzGPC_LogviewerFast(OzLogSource logSource = null)
        {
            CSS.Box.Display = Elements.BoxDisplay.Block;
            CSSUpdate();

            createLogPanel();
            ChangeLogSource(logSource);
            createTitlePanel();
            SetBorderlessStyle();
        }
        private void createLogPanel()
        {
            _newLogsToGUI = new List<OzGPC_LogLabel>();
        }
        private void createTitlePanel()
        {
            SectionSubTitle = new OzGPC_SectionSubTitle();
            SectionSubTitle.TitleContainer.CSS.Box.Padding = "0";
            SectionSubTitle.TitleContainer.CSSUpdate();


            // The header bar replaces the default title; the LogSectionTitle class is what the log
            // viewer stylesheet can target.
            SectionSubTitle.Title = createHeaderBar();
            SectionSubTitle.Title.AddClass("LogSectionTitle");

            SectionSubTitle.InformationContainer.CSS.Box.Display = Elements.BoxDisplay.Flex;
            SectionSubTitle.InformationContainer.CSSUpdate();
        }

        /// <summary>
        /// Puts the download link list and the update/clear/refresh list into one responsive list
        /// with no spacing between them.
        /// </summary>
        private OzGPC createHeaderBar()
        {
            var buttonList = createLeftList();
            var searchBox = createRightList();
            OzGPC_List logHeaderList = new OzGPC_List()
            {
                Orientation = Elements.OzListItemType.Vertical,
                ItemDistance = "0",
                IsResponsive = true
            };
            logHeaderList.AddItems(buttonList, searchBox);
            logHeaderList.AddClass("LogHeader");
            return logHeaderList;
        }

        /// <summary>
        /// Adds an outer border with rounded corners and rounds the title's top corners to match.
        /// SetBorderlessStyle removes exactly these properties, so the two styles can be switched
        /// back and forth.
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
        public void SetBorderlessStyle()
        {
            CSS.Border.RemoveCSS(Elements.BorderPropertiesEnum.Border);
            CSS.Border.RemoveCSS(Elements.BorderPropertiesEnum.Radius);
            CSSUpdate();
            SectionSubTitle.Title.CSS.Background.RemoveCSS(BackgroundPropertiesEnum.Background);
            SectionSubTitle.Title.CSS.Border.RemoveCSS(Elements.BorderPropertiesEnum.TopLeftRadius);
            SectionSubTitle.Title.CSS.Border.RemoveCSS(Elements.BorderPropertiesEnum.TopRightRadius);
            SectionSubTitle.Title.CSSUpdate();
        }

        public OzGPC_List TitleList;
        /// <summary>
        /// Builds the download link for the current ItemLogSource and keeps it in _downloadLink so
        /// that later ChangeLogSource calls can retarget it.
        /// </summary>
        private OzGPC createLeftList()
        {
            _downloadLink = new OzGPC_LogviewerHyperLink(ItemLogSource, "Events");

            TitleList = new OzGPC_List();
            TitleList.Orientation = Elements.OzListItemType.Vertical;
            TitleList.ItemDistance = "5px";
            TitleList.CSS.Box.AlignItems = Elements.BoxAlignItems.Center;
            TitleList.CSSUpdate();
            TitleList.AddItems(_downloadLink);

            return TitleList;
        }

        /// <summary>
        /// The four create calls fill the fields passed to AddItems below, so they must run first.
        /// </summary>
        private OzGPC createRightList()
        {
            createRefreshLabel();
            createRefreshSwitch();
            createClearButton();
            createRefreshButton();

            OzGPC_List switchList = new OzGPC_List() { ItemDistance="5px"};
            switchList.Orientation = Elements.OzListItemType.Vertical;
            switchList.AddClass("LogSwitchButton");
            switchList.AddItems(_labelUpdate, _buttonRefreshSiwtch, _buttonClear, _buttonRefresh);
            return switchList;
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
            // The setter dereferences _buttonRefreshSiwtch, so this must follow its creation; auto
            // refresh therefore starts switched on.
            IsAutoRefresh = true;
        }

        private void SwitchButton_OnSwitchOff(object sender, OzAjaxUpdateArgs e)
        {
            IsAutoRefresh = false;
        }

        private void SwitchButton_OnSwitchOn(object sender, OzAjaxUpdateArgs e)
        {
            IsAutoRefresh = true;
        }

        private void createClearButton()
        {
            _buttonClear = new OzGPC_Button("Clear");
            _buttonClear.CSS.Color.ColorStr = "#494949";
            _buttonClear.CSS.Text.FontSize = "12px";
            _buttonClear.CSSUpdate();
            _buttonClear.JS.OnClick += ClearButton_OnClick;
        }

        private void createRefreshButton()
        {
            _buttonRefresh = new OzGPC_Image("/Refresh.svg");
            _buttonRefresh.Class = "GridFilterGreyButton";
            _buttonRefresh.JS.Script.InitScript(Elements.OzScriptType.OnClick);
            _buttonRefresh.JS.OnClick += Refresh_OnClick;
        }



        /// <summary>
        /// Only a change of value does anything. Turning it on checks the switch if it is not
        /// already checked, and turning it off unchecks it. While it is false, sendNewLogs returns
        /// without draining, so queued labels keep piling up until it is turned on again.
        /// </summary>
        public bool IsAutoRefresh
        {
            get
            {
                return _isAutoRefresh;
            }
            set
            {
                if (_isAutoRefresh == value)
                {
                    return;
                }

                _isAutoRefresh = value;
                if (_isAutoRefresh)
                {
                    if (!_buttonRefreshSiwtch.IsChecked)
                    {
                        _buttonRefreshSiwtch.IsChecked = true;
                        return;
                    }
                }
                else
                    _buttonRefreshSiwtch.IsChecked = false;
            }
        }

        void ClearButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
        }

        private void Refresh_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Returns with no effect when the source has no primary cache consumer.
            OzLogConsumer logConsumer = OzSystemLogger.GetPrimaryCacheConsumer(ItemLogSource);
            if (logConsumer == null)
            {
                return;
            }

            var logmessages = logConsumer.GetLogCacheCopy();
        }






        /// <summary>
        /// Takes the log level from the third space-separated token of an already formatted line.
        /// For example, "12:00:01 main ERRO disk full" splits into tokens where c[2] is "ERRO", so
        /// the line is styled as an error. The four-letter codes map directly, and any other token
        /// goes through Enum.TryParse. With fewer than three tokens the level stays Information.
        /// Consecutive spaces produce empty tokens, which shift the index.
        /// </summary>
        public void AppendToLog(string fullyFormattedLogMessage)
        {
            string[] c = fullyFormattedLogMessage.Split(_separator);
            LogLevel lvl = LogLevel.Information;
            // INFO, ERRO, WARN, DEBU, NONE, TRAC
            if (c.Length > 2)
            {
                var t = c[2];
                switch (t)
                {
                    case "INFO": lvl = LogLevel.Information; break;
                    case "ERRO": lvl = LogLevel.Error; break;
                    case "WARN": lvl = LogLevel.Warning; break;
                    case "DEBU": lvl = LogLevel.Debug; break;
                    case "NONE": lvl = LogLevel.None; break;
                    case "TRAC": lvl = LogLevel.Trace; break;
                    default: Enum.TryParse(t, out lvl); break;
                }
            }

            AppendLogEntryToGUI(fullyFormattedLogMessage, lvl);
        }
        static readonly char[] _separator = { ' ' };

        /// <summary>
        /// The label is built inside the lock as well, so a concurrent sendNewLogs sees either the
        /// finished entry or nothing.
        /// </summary>
        void AppendLogEntryToGUI(string log, LogLevel lvl)
        {
            lock (_sync)
            {
                var gpc = NewLabelLog(log, lvl);
                _newLogsToGUI.Add(gpc);
            }
        }

        /// <summary>
        /// Only Error and Warning get their own CSS class; every other level becomes an unstyled
        /// label. OzGPC_LogLabel concatenates its value into markup as is, so the text goes through
        /// CyneTraStrings.HtmlTagSafe here first.
        /// </summary>
        private OzGPC_LogLabel NewLabelLog(string log, LogLevel lvl)
        {
            switch (lvl)
            {
                case LogLevel.Error:
                    return new OzGPC_LogLabel($"{CyneTraStrings.HtmlTagSafe(log)}", "LogLabelError");
                case LogLevel.Warning:
                    return new OzGPC_LogLabel($"{CyneTraStrings.HtmlTagSafe(log)}", "LogLabelWarning");
                default:
                    return new OzGPC_LogLabel($"{CyneTraStrings.HtmlTagSafe(log)}");
            }
        }

        public void Close()
        {
        }

        /// <summary>
        /// The IOzLogConsumer entry point; it uses the message's own LogLevel instead of parsing
        /// the text as AppendToLog does.
        /// </summary>
        public void DoLog(OzLogMessage log)
        {
            AppendLogEntryToGUI(log.ToString(), log.LogLevel);
        }

        public void Reset()
        {
        }

        /// <summary>
        /// Registers for ItemLogSource as it stands, which is null when the constructor gets no
        /// source.
        /// </summary>
        void ConnectToLogSystem()
        {
            if (_connectedToLogSystem)
            {
                return;
            }
            _connectedToLogSystem = true;

            OzSystemLogger.RegisterLogConsumer(ItemLogSource, this);
        }
        /// <summary>
        /// Unregistering does not take the source, since it removes this consumer as such.
        /// </summary>
        void DisconnectFromLogSystem()
        {
            if (!_connectedToLogSystem)
            {
                return;
            }

            _connectedToLogSystem = false;
            OzSystemLogger.UnRegisterLogConsumer(this);
        }

        /// <summary>
        /// Onload adds the initial data script to the request before the base page rendering runs.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            Onload(r);
            base.IndexB(r);
        }


        /// <summary>
        /// The initial fill comes from the primary log file consumer's cache, not from
        /// _newLogsToGUI. Each cached entry goes through NewLabelLog, so the first lines look the
        /// same as live ones. Without a file consumer no script is added and the panel starts
        /// empty.
        /// </summary>
        void Onload(OzHttpRequestParams r)
        {
            OzLogConsumerFile logConsumer = OzSystemLogger.GetPrimaryLogFileConsumer(ItemLogSource);


            if (logConsumer == null)
            {
                return;
            }

            var list = logConsumer.GetLogCacheCopy();

            List<string> htmlstrings = new List<string>();
            string onload = "";
            foreach (var l in list)
            {

                var logLabel = NewLabelLog(l.ToString(), l.LogLevel);

                string str = logLabel.GetHTML();
                // Labels with empty HTML are skipped so that the client gets no blank rows.
                if (!string.IsNullOrEmpty(str))
                {
                    htmlstrings.Add(str);
                }
            }

            var json = OzSerialize.SerializeJsonToString(htmlstrings);

            // The JSON array is placed directly into the script as the second argument, next to
            // this component's ID.
            onload = $"LogViewerFastOnload('{ID}', {json});";
            r.OnLoads.Add(onload);
        }


        /// <summary>
        /// Ties AJAX updates for this component to the presence of the logviewfast request
        /// parameter.
        /// </summary>
        public override bool IndexAjax_UpdateRequestedByID(OzHttpRequestParams request)
        {
            return request.RequestParamList.ContainsKey("logviewfast");
        }
        protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams request)
        {
            if (request.RequestParamList.ContainsKey("logviewfast"))
            {
                _lastTick = request.LastVisitTime;
                sendNewLogs(request);
            }
            // The base update still runs afterwards, whether or not new logs were sent.
            base.IndexAjax_UpdateIfNeeded(request);
        }

        int _lastTick=0;
        /// <summary>
        /// Drains the queue into a single AJAX update, all under _sync, so no entry added between
        /// copying and clearing is lost. For example, three queued labels become a JSON array of
        /// three strings sent under this component's ID. An empty queue, or auto refresh being off,
        /// sends nothing and leaves the queue as it is.
        /// </summary>
        void sendNewLogs(OzHttpRequestParams request)
        {
            lock (_sync)
            {
                if (!_isAutoRefresh)
                {
                    return;
                }

                List<OzGPC_LogLabel> list = _newLogsToGUI.ToList();

                int newSize = list.Count;

                if (newSize <= 0)
                {
                    return;
                }

                List<string> htmlStrings = new List<string>(newSize);
                foreach (OzGPC l in list)
                {
                    string html = l.GetHTML();
                    // A null from GetHTML would break Trim, so that entry is dropped.
                    if(html == null)
                    {
                        continue;
                    }

                    // Line breaks, including any inside the log text, are removed so that each
                    // entry is one line of markup.
                    var rhtml = html.Trim().Replace("\r\n", "").Replace("\r", "").Replace("\n", "");
                    htmlStrings.Add(rhtml);
                }

                string jsonstr = OzSerialize.SerializeJsonToString(htmlStrings);

                // Cleared only after serialization, while still holding the lock.
                _newLogsToGUI.Clear();
                request.Response.AddAjaxUpdate(ID, jsonstr);
            }
        }

        /// <summary>
        /// IsDisposed is checked before taking the SYNC lock and again inside it, so a second or
        /// concurrent Dispose returns without repeating the work. Handlers are detached before each
        /// child is disposed, and the fields are nulled. Unregistering from the logger comes first,
        /// so that no further DoLog calls arrive while the children are torn down.
        /// </summary>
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
                OzSystemLogger.UnRegisterLogConsumer(this);

                if (_downloadLink != null)
                {
                    _downloadLink.Dispose();
                    _downloadLink = null;
                }
                if (_buttonClear != null)
                {
                    if (_buttonClear.JS != null)
                    {
                        _buttonClear.JS.OnClick -= ClearButton_OnClick;
                    }
                    _buttonClear.Dispose();
                    _buttonClear = null;
                }
                if (_buttonRefresh != null)
                {
                    if (_buttonRefresh.JS != null)
                    {
                        _buttonRefresh.JS.OnClick -= Refresh_OnClick;
                    }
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
                base.Dispose();
            }
        }

    }
}
