/*
 * A taskbar button for one running application instance. It is a hyperlink whose content is an
 * icon-and-name list, wrapped in a context menu with Minimize, Maximize, Pin to Desktop and Close
 * entries. The constructor binds the task and its app, sets the link target and builds the
 * content; when the task has no executing app it returns before any of that. On each IndexB call
 * the button checks the request to see whether its task is the one being viewed. It then either
 * highlights itself and links to the desktop, or unhighlights and links back to the task, and
 * switches which of Minimize and Maximize is disabled. The click handlers act on the requesting
 * session, and Dispose unhooks them under the shared lock.
 */
using System;
using System.Linq;

namespace Ozeki
{
    public class OzGPC_TaskButton : OzGPC_Hyperlink
    {
        #region Static members

        /// <summary>
        /// This class also serves as state: Highlight and Unhighlight test for it so that repeated
        /// calls change nothing.
        /// </summary>
        public const string TaskButtonHighlight = "OzTaskButtonHighlight";
        /// <summary>
        /// Besides styling, this class is the flag that the Minimize and Maximize handlers check on
        /// the server before acting.
        /// </summary>
        public const string ContextMenuDisabled = "OzTaskButtonContextDisabled";
        /// <summary>
        /// Callers append CyneTraStrings.NoCacheRandomString() to this value so each navigation
        /// gets a fresh URL.
        /// </summary>
        private const string DesktopURL = "/?a=Desktop";

        #endregion Static members




        //PROPERTIES

        public OzApplicationInstance Task { get; private set; }
        public OzApp App { get; private set; }




        //variables

        OzGPC_Image _icon;
        OzGPC_ContextMenuItem _itemPin;
        OzGPC_ContextMenuItem _itemMinimize;
        OzGPC_ContextMenuItem _itemMaximize;
        OzGPC_ContextMenuItem _itemClose;
        OzGPC_List _buttonList;




        /// <summary>
        /// When the task has no executing app, the constructor returns early: there is no Href, no
        /// content and no menu items.
        /// </summary>
        public OzGPC_TaskButton(OzApplicationInstance task)
        {
            Task = task;
            App = task.ExecutingApp;

            if (App == null)
            {
                return;
            }

            SetTaskHref();

            this.Init();
        }


        /// <summary>
        /// The button list must exist before the context menu list wraps it. Any previous Content
        /// is disposed before the new list replaces it.
        /// </summary>
        private void Init()
        {
            this.AddClass("OzTaskButtonContainer");

            this.InitTaskButtonList();

            OzGPC_ContextMenu menu = this.CreateContextMenu();
            OzGPC_ContextMenuList list = new OzGPC_ContextMenuList(_buttonList, menu);

            list.AddClass("OzTaskButtonContext");

            this.ContentDisposed();

            this.Content = list;
        }




        private void InitTaskButtonList()
        {
            // The task's icon is used when set; when it is null or empty, the app's icon is used
            // instead.
            string iconPath = Task.Icon;
            if (string.IsNullOrEmpty(iconPath))
            {
                iconPath = App.Icon;
            }

            _icon = new OzGPC_Image(iconPath);
            _icon.AddClass("OzTaskButtonIcon");

            _buttonList = new OzGPC_List();
            _buttonList.Orientation = OzListItemType.Horizontal;
            _buttonList.ItemDistance = "5px";
            _buttonList.AddClass("OzTaskButton");

            _buttonList.CSS.Box.Width = "100%";
            _buttonList.CSS.Box.Padding = "3px";
            _buttonList.CSSUpdate();

            _buttonList.Add(_icon);
            OzGPCEx_ToolTip.AddToolTip(_buttonList, Task.Name);
            // Passes the list's ID to the client-side tooltip function. The leading space
            // separates this call from any OnLoad script already present.
            this.OnLoad += " TaskButtonToolTipOnload('" + _buttonList.ID + "');";

            OzGPC_Label label = _buttonList.Add_Label(Task.Name, "auto", "auto", OzGPC_Label.ContentMode.PlainText);
            // On small screens only the icon remains visible.
            label.HideIfScreenSmall = true;
        }


        private OzGPC_ContextMenu CreateContextMenu()
        {
            // The items are kept in fields so that IndexB can toggle their disabled class and
            // Dispose can detach their handlers.
            OzGPC_ContextMenu menu = new OzGPC_ContextMenu("TaskButton");

            _itemMinimize = this.AddContextMenuItem("OzTaskButtonMinimize.svg", "Minimize", menu);
            _itemMinimize.JS.OnClick += Minimize_OnClick;

            _itemMaximize = this.AddContextMenuItem("OzTaskButtonMaximize.svg", "Maximize", menu);
            _itemMaximize.JS.OnClick += Maximize_OnClick;

            _itemPin = this.AddContextMenuItem("OzTaskButtonPin.svg", "Pin to Desktop", menu);
            _itemPin.JS.OnClick += Pin_OnClick;

            _itemClose = this.AddContextMenuItem("OzTaskButtonClose.svg", "Close", menu);
            _itemClose.JS.OnClick += Close_OnClick;

            return menu;
        }


        /// <summary>
        /// The link goes to Task.URL when it is set and otherwise to the app's home URL. If the
        /// task or the app is missing, Href is left unchanged.
        /// </summary>
        private void SetTaskHref()
        {
            if (Task == null || App == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(Task.URL))
            {
                Href = App.HomeURL;
                return;
            }

            Href = Task.URL;
        }


        private void Close_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // This check must come before CloseAppWindow. Closing deletes the task from the
            // manager, and IsTaskOpen looks the task up there. A true result means the user is
            // viewing this task, so they are sent to the desktop.
            bool isTaskNavigatedAway = this.IsTaskOpen(e.Request);

            this.CloseAppWindow(e.Request);

            if (isTaskNavigatedAway)
            {
                e.Response.NavigateTo(DesktopURL + CyneTraStrings.NoCacheRandomString());
            }
        }


        /// <summary>
        /// A single-instance app is closed outright. For a multi-instance app, only this task is
        /// deleted, and the app closes only when it has no task left in the session. For example,
        /// with two windows open, closing one keeps the app running and closing the second closes
        /// it.
        /// </summary>
        protected void CloseAppWindow(OzHttpRequestParamsBasic r)
        {
            string sessionID = r.Session.ID;

            if (!App.IsMultiInstance())
            {
                App.Close(r.Session);
                return;
            }

            OzApplicationInstance_Manager.Instance.DeleteTask(Task);

            //Was this the last window?
            if (OzApplicationInstance_Manager.Instance.
                IsTaskRunningInSession(App, sessionID) == false)
            {
                App.Close(r.Session);
            }
        }


        private void Maximize_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // The disabled state is only a CSS class, so clicks still reach the server and must be
            // ignored here.
            if (_itemMaximize.HasClass(ContextMenuDisabled))
            {
                return;
            }

            // Maximize is enabled only while the task is not open. In that state Href holds the
            // task or home URL set by SetTaskHref, not the desktop URL.
            e.Response.NavigateTo(Href);
        }


        private void Minimize_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (_itemMinimize.HasClass(ContextMenuDisabled))
            {
                return;
            }

            e.Response.NavigateTo(DesktopURL + CyneTraStrings.NoCacheRandomString());
        }


        /// <summary>
        /// If the desktop cannot be initialized for the request, nothing is pinned and no alert is
        /// shown. On failure, an alert appears only when an error message came back.
        /// </summary>
        private void Pin_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (App == null)
            {
                return;
            }
            string userId = e.Request.Session.UserID;
            OzDesktopShortcut sc = App.CreateShortCut();

            Page_Desktop desktop;
            if (!OzFeatureDesktop.Instance.InitDesktop(e.Request, out desktop))
            {
                return;
            }

            string errorMsg;
            if (OzFeatureDesktop.Instance.CreateDesktopIcon(userId, sc, out errorMsg))
            {
                AlertAllBrowsers("Task pinned!");
                return;
            }
            if (!string.IsNullOrEmpty(errorMsg))
            {
                AlertAllBrowsers(errorMsg);
            }
        }


        private OzGPC_ContextMenuItem AddContextMenuItem(string iconPath, string label, OzGPC_ContextMenu menu)
        {
            OzGPC_List item = new OzGPC_List();
            item.Orientation = OzListItemType.Horizontal;
            item.ItemDistance = "5px";
            item.CSS.Box.AlignItems = BoxAlignItems.Center;
            item.CSSUpdate();

            OzGPC_Image icon = new OzGPC_Image(iconPath);
            icon.AddClass("OzTaskButtonContextIcon");
            item.Add(icon);

            item.Add_Label(label, "auto", "auto", OzGPC_Label.ContentMode.PlainText);

            OzGPC_ContextMenuItem menuItem = menu.AddMenuItem(item);
            // The client-side handler forwards the click through CallOnClick and cancels the
            // browser's default action for the event.
            menuItem.JS.Script.OnClick.Function.Custom = "CallOnClick(this); event.preventDefault(); return false;";
            return menuItem;
        }




        /// <summary>
        /// While highlighted, the button links to the desktop, so clicking the button of the task
        /// being viewed leaves it for the desktop. The icon's SVG colors are inverted to white.
        /// </summary>
        private void Highlight()
        {
            if (_buttonList.HasClass(TaskButtonHighlight))
            {
                return;
            }
            _buttonList.AddClass(TaskButtonHighlight);

            Href = DesktopURL + CyneTraStrings.NoCacheRandomString();

            if (_icon == null)
            {
                return;
            }
            _icon.InvertSVGColor(OzSVGInvertStyle.BlackToWhite);
        }


        /// <summary>
        /// Reverses Highlight: it restores the task link through SetTaskHref and inverts the icon
        /// back to black. It does nothing when the button is not highlighted.
        /// </summary>
        private void Unhighlight()
        {
            if (!_buttonList.HasClass(TaskButtonHighlight))
            {
                return;
            }
            _buttonList.RemoveClass(TaskButtonHighlight);

            SetTaskHref();

            if (_icon == null)
            {
                return;
            }
            _icon.InvertSVGColor(OzSVGInvertStyle.WhiteToBlack);
        }




        /// <summary>
        /// Returns false when the request has no "HTTP URL" parameter. For a task without its own
        /// URL, any request path under the app's folder counts as open. Otherwise the app maps the
        /// request to a URL, and this task is open only if it is the first task in the manager with
        /// that URL, app and session.
        /// </summary>
        protected virtual bool IsTaskOpen(OzHttpRequestParams r)
        {
            //HTTP URL should overrule Task.URL
            string sessionID = r.Session.ID;
            string httpUrl;
            if (r.RequestParamList.TryGetValue("HTTP URL", out httpUrl))
            {
                if (string.IsNullOrEmpty(Task.URL))
                {
                    httpUrl = OzHttpUtility.UrlDecode(httpUrl);
                    // For example, for an app named "Chat", a decoded "/Chat/index" matches but
                    // "/Chatroom/" does not.
                    if (httpUrl.StartsWith("/" + App.AppName + "/"))
                    {
                        return true;
                    }
                }
                else
                {
                    string taskUrl = App.GetMatchedURL(r);
                    OzApplicationInstance matchingTask = OzApplicationInstance_Manager.Instance.FirstOrDefault(x =>
                        x.URL == taskUrl &&
                        x.ExecutingApp == App &&
                        x.SessionID == sessionID
                    );

                    if (matchingTask == null)
                    {
                        return false;
                    }

                    return (matchingTask.ID == Task.ID);
                }
            }
            return false;
        }


        /// <summary>
        /// Does nothing when there is no content; otherwise disposes the content and clears the
        /// reference.
        /// </summary>
        private void ContentDisposed()
        {
            if (Content == null)
            {
                return;
            }
            Content.Dispose();
            Content = null;
        }




        /// <summary>
        /// Runs for every request. Minimize is enabled only while the task is open, and Maximize
        /// only while it is not.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            if (IsTaskOpen(r))
            {
                Highlight();
                _itemMinimize.RemoveClass(ContextMenuDisabled);
                _itemMaximize.AddClass(ContextMenuDisabled);
            }
            else
            {
                Unhighlight();
                _itemMinimize.AddClass(ContextMenuDisabled);
                _itemMaximize.RemoveClass(ContextMenuDisabled);
            }
            // Called after the class and Href changes, so the base processing sees the updated
            // state.
            base.IndexB(r);
        }


        /// <summary>
        /// Disposal is double-checked under SYNC so it runs only once. Each handler is detached
        /// before its menu item is disposed, and base.Dispose runs last.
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
                if (_icon != null)
                {
                    _icon.Dispose();
                    _icon = null;
                }
                if (_itemPin != null)
                {
                    if (_itemPin.JS != null)
                    {
                        _itemPin.JS.OnClick -= Pin_OnClick;
                    }
                    _itemPin.Dispose();
                    _itemPin = null;
                }
                if (_itemMinimize != null)
                {
                    if (_itemMinimize.JS != null)
                    {
                        _itemMinimize.JS.OnClick -= Minimize_OnClick;
                    }
                    _itemMinimize.Dispose();
                    _itemMinimize = null;
                }
                if (_itemMaximize != null)
                {
                    if (_itemMaximize.JS != null)
                    {
                        _itemMaximize.JS.OnClick -= Maximize_OnClick;
                    }
                    _itemMaximize.Dispose();
                    _itemMaximize = null;
                }
                if (_itemClose != null)
                {
                    if (_itemClose.JS != null)
                    {
                        _itemClose.JS.OnClick -= Close_OnClick;
                    }
                    _itemClose.Dispose();
                    _itemClose = null;
                }
                base.Dispose();
            }
        }
    }
}
