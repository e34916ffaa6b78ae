/*
 * Builds the robot controller's toolbar: link icons to the Home, Connections and Ports pages and
 * three script buttons, Compile, Run and Stop. Each script button's click is raised on the server
 * through an Ajax event. The handler finds the editor page stored in the session under
 * Page_Home_RobotController.Compiler joined to the request's File parameter. It passes the action
 * to that page. Dispose unhooks those handlers before releasing the buttons.
 */
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// This GPC represents a toolbar in the HTML source of an HTML page.
    /// </summary>
    public class OzGPC_Toolbar_RobotController : OzGPC_Toolbar
    {
        private OzGPC _compileButton;
        private OzGPC _runButton;
        private OzGPC _stopButton;

        public OzGPC_Toolbar_RobotController(string appName)
            : base(null, "OZEKI_App_image.svg", true)
        {
            // The link icons resolve their targets under the app's own path, e.g. an app named
            // RobotController gives the prefix /RobotController.
            string urlEncodedName = "/" + appName;
            // Home
            AddIcon("Home", new OzGPC_ToolbarButton("Home.svg", "Home", "Robot Controller Home"), false, false, urlEncodedName, OzTargetPage._self);
            AddSeparator(false);
            _compileButton = new OzGPC_ToolbarButton("TickCheckbox_top_menu.svg", "Compile", "Compile");
            // The script is initialised before OnClick is hooked, so the button has a script to
            // carry its click back to the server.
            _compileButton.JS.Script.InitScript();
            _compileButton.JS.OnClick += JS_Compile;
            AddIcon(_compileButton, false, false);
            _runButton = new OzGPC_ToolbarButton("smiley.svg", "Run", "Run your application to control a robot");
            _runButton.JS.Script.InitScript();
            _runButton.JS.OnClick += JS_Run;
            AddIcon(_runButton, false, false);
            _stopButton = new OzGPC_ToolbarButton("Stop.svg", "Stop", "Stop the current application");
            _stopButton.JS.Script.InitScript();
            _stopButton.JS.OnClick += JS_Stop;
            AddIcon(_stopButton, false, false);
            AddSeparator(false);
            // Connect
            AddIcon("Connections", new OzGPC_ToolbarButton("services_icon.svg", "Connect", "List installed connections"), false, false, urlEncodedName, OzTargetPage._self);
            // Ports
            AddIcon("Ports", new OzGPC_ToolbarButton("serial_ports_top_menu.svg", "Ports", "List the available ports in your system"), false, false, urlEncodedName, OzTargetPage._self);
        }

        private void JS_Compile(object sender, OzAjaxUpdateArgs e)
        {
            string filePath;
            // The raw, still encoded File value is used as the key, the same value
            // configureSession uses when it stores the page. With no File parameter filePath stays
            // null and the key is just "EditorPage".
            e.RequestParameters.TryGetValue("File", out filePath);
            var editor = e.Session.GetSessionData(Page_Home_RobotController.Compiler + filePath) as Page_Home_RobotController;
            // A session with no editor page for this file, for example before the page has
            // rendered, ignores the click.
            if (editor == null) return;
            editor.Compile();
        }

        private void JS_Run(object sender, OzAjaxUpdateArgs e)
        {
            string filePath;
            e.RequestParameters.TryGetValue("File", out filePath);
            var editor = e.Session.GetSessionData(Page_Home_RobotController.Compiler + filePath) as Page_Home_RobotController;
            if (editor == null) return;
            editor.Run();
        }

        private void JS_Stop(object sender, OzAjaxUpdateArgs e)
        {
            string filePath;
            e.RequestParameters.TryGetValue("File", out filePath);
            var editor = e.Session.GetSessionData(Page_Home_RobotController.Compiler + filePath) as Page_Home_RobotController;
            if (editor == null) return;
            editor.Stop();
        }

        public override void Dispose()
        {
            // The check is repeated inside the lock so two threads disposing at once release the
            // buttons only once.
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;
                if (_compileButton != null)
                {
                    if (_compileButton.JS != null)
                    {
                        // The handler is removed before the button is disposed, so a late click
                        // event cannot reach this toolbar.
                        _compileButton.JS.OnClick -= JS_Compile;
                    }
                    _compileButton.Dispose();
                    _compileButton = null;
                }
                if (_runButton != null)
                {
                    if (_runButton.JS != null)
                    {
                        _runButton.JS.OnClick -= JS_Run;
                    }
                    _runButton.Dispose();
                    _runButton = null;
                }
                if (_stopButton != null)
                {
                    if (_stopButton.JS != null)
                    {
                        _stopButton.JS.OnClick -= JS_Stop;
                    }
                    _stopButton.Dispose();
                    _stopButton = null;
                }
                // The base class is disposed last, after the buttons this class owns have been
                // released.
                base.Dispose();
            }
        }
    }
}
