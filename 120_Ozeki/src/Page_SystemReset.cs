/*
 * Builds a settings page with two actions: resetting the desktop of the logged-in user, and a
 * factory reset that wipes the data directory and restarts the program. The constructor lays out
 * both sections and attaches a server-side click handler to each button. The factory reset button
 * also runs the client function SystemResetSend with the IDs of itself, the user text box and the
 * first element of the password box. Reset_Click reads the User and Password request parameters
 * and checks them against the local admin account. It then deletes data while keeping the
 * authentication directory, drops all sessions, and restarts either the service or the
 * application, depending on the run mode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ozeki.Libs.Rex;
using Ozeki.WebInterface.GPC.Accessory;
using Ozeki.WebInterface.GPC.Tools;

namespace Ozeki
{
    /// <summary>
    /// GPC for performing a system reset. This deletes all user data
    /// and settings, then restarts the program.
    /// </summary>
    [OzA_Icon("Page_SystemReset_icon.svg")]
    [OzA_NiceTypeName("System reset")]
    [OzA_Description("Reset system into the default state")]
    public class Page_SystemReset: OzGPC_List
    {
        /// <summary>
        /// The name of the icon file used to display this Page_SystemReset
        /// in the user interface selector.
        /// </summary>
        public const string TypeSelector_icon = "Page_SystemReset_icon.svg";
        private OzGPC_TextBox _usertext;
        private OzGPC_PasswordBoxSimple _passwordbox;
        private OzGPC_Button _resetbutton;
        private OzGPC_Button _desktopResetButton;

        /// <summary>
        /// Provides the list of HTML head elements to be included in the page header,
        /// such as references to JavaScript and CSS resources.
        /// </summary>
        /// <returns>
        /// A list of <see cref="OzHtmlHead"/> elements representing the head section content.
        /// </returns>
        protected override List<OzHtmlHead> HeadElements()
        {
            // Starts from the base head list so inherited scripts and styles stay, then adds
            // MD5.js next to the page's own script and stylesheet.
            List<OzHtmlHead> list = base.HeadElements();
            list.Add(new OzHtmlHead_Script("PageSystemReset.js"));
            list.Add(new OzHtmlHead_CSS("PageSystemReset.css"));
            list.Add(new OzHtmlHead_Script("MD5.js"));
            return list;
        }

        /// <summary>
        /// Initializes a new instance and configures its UI controls for performing
        /// a system reset or a desktop reset.
        /// </summary>
        public Page_SystemReset()
        {
            Page_SystemReset instance = this;
            // Each CSS change is followed by CSSUpdate, and the same pairing recurs for every
            // control below.
            instance.CSS.Box.Padding = "10px";
            instance.CSSUpdate();

            var about_system_reset_label = new OzGPC_Label(
                "You may delete all data and bring your system into the default state,\r\n                by performing a system reset. Please note, that if you use this option, all your data will be lost.");

            var about_desktop_reset_label = new OzGPC_Label(
                "You may reset the desktop to default state of the currently logged in user."
                );

            var table = new OzGPC_Table();

            _usertext = new OzGPC_TextBox(string.Empty, "admin");
            _usertext.CSS.Box.Width = "178px";
            _usertext.CSSUpdate();
            _passwordbox = new OzGPC_PasswordBoxSimple();
            _passwordbox.CSS.Box.Width = "178px";
            _passwordbox.CSSUpdate();

            // "Reset system" button
            _resetbutton = new OzGPC_Button("Reset system");
            _resetbutton.Class = "OzBlueControlButton OzControlButton";
            // The OnClick script slot is initialised before its Function is assigned on the next
            // line. The client call passes element IDs so SystemResetSend can find the inputs in
            // the browser.
            _resetbutton.JS.Script.InitScript(OzScriptType.OnClick, null);
            _resetbutton.JS.Script.OnClick.Function = new OzJSFunction("SystemResetSend('" + _resetbutton.ID + "', '" +
                                                                       _usertext.ID + "', '" + _passwordbox[0].ID + "');");
            // Besides the client function, a server-side handler is attached, and Reset_Click
            // reads its User and Password values from the request parameters.
            _resetbutton.JS.OnClick += Reset_Click;

            // "Reset desktop" button - separate instance to avoid conflicts with the system reset button.
            _desktopResetButton = new OzGPC_Button("Reset desktop");
            _desktopResetButton.Class = "OzBlueControlButton OzControlButton";
            // The desktop reset button has only a server-side handler and sends no credentials.
            _desktopResetButton.JS.OnClick += DesktopReset_OnClick;
            var tr_user = new OzGPC_TableRow();
            tr_user.AddTableData(new OzGPC_Label("User:"), 1);
            tr_user.AddTableData(_usertext, 1);
            var tr_password = new OzGPC_TableRow();
            tr_password.AddTableData(new OzGPC_Label("Password:"), 1);
            tr_password.AddTableData(_passwordbox, 1);
            table.AddRow(tr_user);
            table.AddRow(tr_password);

            // Sections are added in this order, so the desktop reset appears above the factory
            // reset. Each title is stretched to full width.
            var desktopResetTitle = this.Add_Title("Reset desktop", "auto", "auto");

            desktopResetTitle.CSS.Box.Width = "100%";
            desktopResetTitle.CSSUpdate();
            AddItems(about_desktop_reset_label, _desktopResetButton);

            var item = this.Add_Title("Reset to factory defaults", "auto", "auto");
            item.CSS.Box.Width = "100%";
            item.CSSUpdate();

            AddItems(
                about_system_reset_label,
                table,
                _resetbutton
                );
        }

        /// <summary>
        /// Does nothing when InitDesktop cannot resolve a desktop for the request. Otherwise it
        /// resets the desktop first and then the stored desktop configuration.
        /// </summary>
        private void DesktopReset_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (!OzFeatureDesktop.Instance.InitDesktop(e.Request, out Page_Desktop desktop))
                return;

            desktop.ResetDesktop();
            OzFeatureDesktop.Instance.ResetConfig();
        }

        /// <summary>
        /// Each check below returns silently, with no reply to the user: a missing or empty User or
        /// Password parameter, a user name other than admin, or a password the admin account's
        /// password power does not match. The destructive steps run only after all checks pass.
        /// </summary>
        private void Reset_Click(object sender, OzAjaxUpdateArgs e)
        {
            string username;
            if (!e.RequestParameters.TryGetValue("User", out username))
            {
                return;
            }

            string superadmin_password_md5;
            if (!e.RequestParameters.TryGetValue("Password", out superadmin_password_md5))
            {
                return;
            }

            if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(superadmin_password_md5))
            {
                return;
            }

            if (username != "admin")
            {
                return;
            }

            if (!(OzConnectionManager.Instance["admin@localhost"] as OzUserAdmin).PowerHost.GetPower<OzPowerPassword>().IsPasswordMatch(superadmin_password_md5))
            {
                return;
            }

            // Delete all user data and settings, but keep authentication data.
            ZenbeNex.DeleteAll(ZenbeNex.DataDir, new List<string>() { OzFeatureAuthentication.DataAuthDir });

            // Clean up all session container to force login.
            OzGPC_SessionContainer_Manager.Instance.Cleanup();

            // Data is deleted and sessions are cleared before the restart, because both restart
            // paths end or replace the running process.
            if (ProgramInit.Instance.Mode == OzRunMode.Service)
            {
                RestartService();
            }
            else
            {
                RestartApplication();
            }
        }

        /// <summary>
        /// Runs net stop and net start in a hidden cmd process that is separate from the service,
        /// so the start command can still run after the service has stopped. Because of &amp;&amp;,
        /// start runs only if stop succeeded.
        /// </summary>
        private void RestartService()
        {
            ProcessStartInfo p = new ProcessStartInfo()
            {
                Arguments = "/C net stop " + Labeling.ServiceName + " && net start " + Labeling.ServiceName,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                FileName = "cmd.exe"
            };
            Process.Start(p);
        }

        private void RestartApplication()
        {
            // The ping to the loopback address serves as a short delay before the executable
            // starts again, giving this instance time to stop. The path is quoted so spaces in it
            // do not split the command.
            ProcessStartInfo p = new ProcessStartInfo()
            {
                Arguments = "/C ping 127.0.0.1 && \"" + ZenbeNex.Exefile + "\"",
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                FileName = "cmd.exe"
            };
            Process.Start(p);
            // Stop is called right after the helper is launched, so the running instance shuts
            // down while cmd is still waiting on ping.
            BootLoader.Stop("Restart requested in Page_SystemReset");
        }

        /// <summary>
        /// Builds a horizontal strip with an hourglass and a red 40px progress label. The negative
        /// margins pull the strip toward the surrounding content.
        /// </summary>
        private OzGPC SystemResetGPC()
        {
            var ret = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
            };
            var hourglass = new OzGPC_HourGlass();
            var label = new OzGPC_Label("Performing system reset...", "40px", true, OzColor.Red);
            label.CSS.Box.Margin = "auto";
            label.CSSUpdate();
            ret.CSS.Box.Margin = "-40px 25px -10px 0px";
            ret.CSSUpdate();
            ret.AddItems(hourglass, label);
            return ret;
        }

        /// <summary>
        /// Disposes the GPC and clean up managed resources.
        /// </summary>
        public override void Dispose()
        {
            // IsDisposed is checked once without the lock as a cheap early exit and again inside
            // it, so two concurrent callers cannot both run the cleanup.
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
                if (_resetbutton != null)
                {
                    // Handlers are detached before disposal and fields are set to null so a later
                    // pass skips them. base.Dispose runs last, after the children this page holds.
                    _resetbutton.JS.OnClick -= Reset_Click;
                    _resetbutton.Dispose();
                    _resetbutton = null;
                }
                if (_desktopResetButton != null)
                {
                    _desktopResetButton.JS.OnClick -= DesktopReset_OnClick;
                    _desktopResetButton.Dispose();
                    _desktopResetButton = null;
                }
                if (_usertext != null)
                {
                    _usertext.Dispose();
                    _usertext = null;
                }
                if (_passwordbox != null)
                {
                    _passwordbox.Dispose();
                    _passwordbox = null;
                }
                base.Dispose();
            }
        }
    }



}
