/*
 * An icon that creates a desktop shortcut for one connection when clicked and reports the result
 * to all browsers. The click calls the static CreateShortcut, which checks the request, session
 * and user. It then builds the shortcut from the connection's name, icon and URL, and on success
 * writes a value back onto the connection and saves it. Dispose unhooks the click handler.
 */
namespace Ozeki
{
    /// <summary>
    /// OzGPC_CreateDesktopIcon is a custom icon type class, that creates an OzC shortcut on the desktop.
    /// </summary>
    public class OzGPC_CreateDesktopIcon : OzGPC_Icon
    {
        private OzC _connection;
        public OzGPC_CreateDesktopIcon(OzC connectionManagement) : this(connectionManagement, true)
        {
        }

        /// <summary>
        /// Stopping propagation keeps the click from also reaching handlers on enclosing elements.
        /// </summary>
        public OzGPC_CreateDesktopIcon(OzC connectionManagement, bool isMini) : base(connectionManagement.GetType(), isMini)
        {
            _connection = connectionManagement;
            Resolution(24);
            JS.Script.InitScript(OzScriptType.OnClick, null);
            JS.Script.OnClick.Function.IsStopPropagation = true;
            JS.OnClick += Icon_OnClick;

            OzGPCEx_ToolTip.AddToolTip(this, "Create shortcut on the desktop.");
        }

        private void Icon_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (CreateShortcut(e, _connection, out string err))
            {
                AlertAllBrowsers("Created shortcut on the desktop!");
            }
            else
            {
                // The early-return failures in CreateShortcut leave err empty, so those failures
                // show no alert.
                if (!string.IsNullOrEmpty(err))
                {
                    AlertAllBrowsers(err);
                }
            }
        }

        /// <summary>
        /// Invoking this method creates a desktop icon for the specified connection manager.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="conn"></param>
        /// <param name="err"></param>
        /// <returns>Returns true if creation was successful, if false check the err output parameter.</returns>
        public static bool CreateShortcut(OzAjaxUpdateArgs e, OzC conn, out string err)
        {
            // Each check below fails without a message: conn, request, session, user ID and
            // desktop setup must all be present.
            err = string.Empty;
            if( conn == null )
            {
                return false;
            }

            if( e == null || e.Request == null || e.Request.Session == null )
            {
                return false;
            }

            string uid = e.Request.Session.UserID;
            if (string.IsNullOrEmpty(uid) )
            {
                return false;
            }

            Page_Desktop desktop;
            if (!OzFeatureDesktop.Instance.InitDesktop(e.Request, out desktop))
            {
                return false;
            }

            // Example: a connection named "My_Phone" gets the title "My Phone" and the file
            // "My_Phone.lnk".
            OzDesktopShortcut shortcut = new OzDesktopShortcut
            {
                Name = conn.Name.Replace("_", " "),
                ShortcutFile = conn.Name + ".lnk",
                ReferredURL = GetAppReferredURL(e, conn),
                SRC = OzEntityDescription.GetIcon(conn.GetType())
            };

            string error;

            if (!OzFeatureDesktop.Instance.CreateDesktopIcon(uid, shortcut, out error))
            {
                err = error;
                return false;
            }

            // On success, the out string from CreateDesktopIcon is written to IconPath and the
            // connection is saved through the connection manager.
            conn.IconPath = error;
            OzConnectionManager.Instance.MasterUpdate(conn, false);
            return true;
        }

        private static string GetAppReferredURL(OzAjaxUpdateArgs e, OzC conn)
        {
            if (conn == null)
            {
                return null;
            }

            string url = conn.GetURL();
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }


            // Example: a URL of "abc" gives "/Connection/?a=abc"; the value is inserted as is,
            // without encoding.
            return $"/Connection/?a={url}";
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            // IsDisposed is checked again inside the lock so two concurrent callers cannot both
            // run the teardown.
            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                if (JS != null)
                {
                    JS.OnClick -= Icon_OnClick;
                }

                base.Dispose();
            }
        }
    }
}
