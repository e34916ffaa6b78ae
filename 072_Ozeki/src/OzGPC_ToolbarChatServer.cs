/*
 * Builds the chat server's toolbar: navigation icons that open pages under the app's URL, plus a
 * Start and a Stop button whose click handlers call FenreRaChatServer.Instance to start or stop
 * the server. After every click and every OnConnected or OnDisconnected event from
 * OzSrv_ChatWebserver.Instance, updateIconStates reads IsStarted and swaps the two buttons' images
 * and handlers, so only the action that applies stays wired. Dispose unsubscribes from the
 * webserver singleton before the buttons are released, and the state setters return early once
 * either button is null.
 */
using Ozeki.Libs.GPC;
using Ozeki.Libs.Ozeki;
using Ozeki.Libs.Rest;

namespace Ozeki
{
    public class OzGPC_ToolbarChatServer : OzGPC_Toolbar
    {
        /// <summary>
        /// Kept as fields so the state setters can rewire handlers and swap images after
        /// construction; disposeStartButton and disposeStopButton set them back to null.
        /// </summary>
        OzGPC_ToolbarButton _startButton;
        OzGPC_ToolbarButton _stopButton;
        /// <summary>
        /// Set true by SetRunningState and false by SetStoppedState.
        /// </summary>
        bool _clusterState;

        #region Constructor & Destructor

        public OzGPC_ToolbarChatServer(OzApp app, OzGPC rightContent = null)
            : base(rightContent, "FenreRaCluster_image.svg", true)
        {
            // Puts a slash before the app name, e.g. an AppName of Chat gives /Chat, and every
            // navigation icon below links to that URL in the same tab.
            var url = "/" + app.AppName;
            // icons
            AddIcon("Home", new OzGPC_ToolbarButton("/Home.svg", "Home"), useLoading: false, loadingClone: false, url, OzTargetPage._self);
            AddSeparator();

            _startButton = new OzGPC_ToolbarButton("/start-enabled.png", "Start");
            // The OnClick script is initialised before the handler is attached; both buttons get a
            // handler here, and updateIconStates then detaches the one that does not match the
            // server state.
            _startButton.JS.Script.InitScript(OzScriptType.OnClick, null);
            _startButton.JS.OnClick += Start_OnClick;
            AddIcon(_startButton, useLoading: false, loadingClone: false);

            _stopButton = new OzGPC_ToolbarButton("/stop-disabled.png", "Stop");
            _stopButton.JS.Script.InitScript(OzScriptType.OnClick, null);
            _stopButton.JS.OnClick += Stop_OnClick;
            AddIcon(_stopButton, useLoading: false, loadingClone: false);
            AddSeparator();

            AddIcon("Chat control", new OzGPC_ToolbarButton("users3plus.svg", "Users"), useLoading: false, loadingClone: false, url, OzTargetPage._self);
            AddIcon("Chat client", new OzGPC_ToolbarButton("MessageSettings_top_menu.svg", "Chat"), useLoading: false, loadingClone: false, url, OzTargetPage._self);
            AddIcon("Events", new OzGPC_ToolbarButton("Page_Events_icon.svg", "Events"), useLoading: false, loadingClone: false, url, OzTargetPage._self);
            AddSeparator();
            AddIcon("Preferences", new OzGPC_ToolbarButton("OzGPC_SmartWelcome_Cog.svg", "Advanced", "Settings"), useLoading: false, loadingClone: false, url, OzTargetPage._self);
            // Passes useLoading and loadingClone by position; unlike the other icons, About sets
            // loadingClone to true.
            AddIcon("About", new OzGPC_ToolbarButton("Info.svg", "About", "About"), false, true, url, OzTargetPage._self);

            // Called without the refresh flag, so images and handlers are set but the buttons are
            // not refreshed here; the subscription that follows lets later connection events
            // refresh them.
            updateIconStates();
            subscribeChatServerState();
        }

        void subscribeChatServerState()
        {
            // The webserver is a singleton that holds these delegates, so the toolbar stays
            // referenced by it until Dispose removes them.
            OzSrv_ChatWebserver.Instance.OnConnected += Instance_OnConnected;
            OzSrv_ChatWebserver.Instance.OnDisconnected += Instance_OnDisconnected;
        }

        void unsubscribeChatServerState()
        {
            OzSrv_ChatWebserver.Instance.OnConnected -= Instance_OnConnected;
            OzSrv_ChatWebserver.Instance.OnDisconnected -= Instance_OnDisconnected;
        }

        private void Instance_OnDisconnected(object sender, OzConnEventArgs e)
        {
            // Connect and disconnect both re-read IsStarted instead of assuming a state, and
            // refresh the buttons in the page.
            updateIconStates(true);
        }

        private void Instance_OnConnected(object sender, OzConnEventArgs e)
        {
            updateIconStates(true);
        }

        #endregion

        #region Events

        private void Stop_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // The server is called first and its state re-read afterwards, so the buttons show
            // what IsStarted reports after the call rather than what was requested.
            FenreRaChatServer.Instance.StopChatServer();
            updateIconStates(true);
        }

        private void Start_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            FenreRaChatServer.Instance.StartChatServer();
            updateIconStates(true);
        }

        #endregion

        #region State

        void updateIconStates(bool refresh = false)
        {
            // IsStarted alone picks the state; with refresh false only images and handlers change,
            // with true both buttons are also refreshed.
            if (FenreRaChatServer.Instance.IsStarted)
            {
                SetRunningState(refresh);
                return;
            }
            SetStoppedState(refresh);
        }

        /// <summary>
        /// Detaches Start and attaches Stop. Stop is detached before it is attached, so repeated
        /// calls leave it wired once.
        /// </summary>
        private void SetRunningState(bool isRefresh = false) 
        {
            // Returns without changes after disposal, when the buttons are null, so a connection
            // event arriving late does nothing.
            if (_startButton == null || _stopButton == null) return;
            _startButton.JS.OnClick -= Start_OnClick;
            _stopButton.JS.OnClick -= Stop_OnClick;
            _stopButton.JS.OnClick += Stop_OnClick;
            _startButton.Image.Src = "start-disabled.png";
            _stopButton.Image.Src = "stop-enabled.png";

            if (isRefresh)
            {
                _startButton.Refresh();
                _stopButton.Refresh();
            }
            _clusterState = true;
        }

        private void SetStoppedState(bool isRefresh = false)
        {
            if (_startButton == null || _stopButton == null)
                return;

            // Mirror of SetRunningState: Start is detached before it is attached, so it is wired once.
            _startButton.JS.OnClick -= Start_OnClick;
            _startButton.JS.OnClick += Start_OnClick;
            // Stop is only detached here, so in the stopped state clicking Stop makes no server
            // call.
            _stopButton.JS.OnClick -= Stop_OnClick;
            _startButton.Image.Src = "start-enabled.png";
            _stopButton.Image.Src = "stop-disabled.png";

            if (isRefresh)
            {
                _startButton.Refresh();
                _stopButton.Refresh();
            }
            _clusterState = false;
        }

        #endregion

        public override void Dispose()
        {
            // Checked once without the lock for the fast path and again under SYNC, so two
            // concurrent Dispose calls run the teardown only once.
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
                // Unsubscribing first keeps the webserver from calling updateIconStates while the
                // buttons are being torn down.
                unsubscribeChatServerState();
                disposeStartButton();
                disposeStopButton();
                base.Dispose();
            }
        }

        void disposeStartButton()
        {
            if (_startButton != null)
            {
                if (_startButton.JS != null)
                {
                    // The click handler is removed before the button is disposed, guarded against
                    // a null JS.
                    _startButton.JS.OnClick -= Start_OnClick;
                }
                _startButton.Dispose();
                _startButton = null;
            }
        }
        void disposeStopButton()
        {
            if (_stopButton != null)
            {
                if (_stopButton.JS != null)
                {
                    _stopButton.JS.OnClick -= Stop_OnClick;
                }
                _stopButton.Dispose();
                _stopButton = null;
            }
        }
        
    }
}
