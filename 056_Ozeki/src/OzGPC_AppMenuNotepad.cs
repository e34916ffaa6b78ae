/*
 * Builds the Notepad application menu for each request. It first adds the sitemap menu under a
 * "Home/" prefix. It then finds the session's Page_Notepad_Home through the home node and appends
 * New, Open, Save and Save as entries, an exit entry and a Word Wrap toggle, all wired to that
 * page's ID. It also remembers the last word-wrap state the client reported and replays it on the
 * next render.
 */
namespace Ozeki
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents a gpc app menu notepad.
    /// </summary>
    internal class OzGPC_AppMenuNotepad : OzGPC_AppMenu
    {
        #region Fields (5)

        /// <summary>
        /// These labels double as the dialog values sent by clientAction and matched in
        /// Page_Notepad_Home.ShowDialog, so renaming one changes both.
        /// </summary>
        public const string NewDialog = "New";
        public const string OpenDialog = "Open";
        public const string SaveDialog = "Save";
        public const string SaveAsDialog = "Save as";
        private OzGSN _home;
        /// <summary>
        /// Null until the client reports a wrap state; after that it holds "true" or "false",
        /// written as-is into the onload script.
        /// </summary>
        private string _isWrap;

        #endregion Fields

        /// <summary>
        /// Get the HTML head elements. 
        /// It is used at every page GPC. 
        /// Notes: The head elements are download from the servers at the beginning of the establish of the web connection 
        /// before sending any markupstring (<c>Index()</c> function).
        /// </summary>
        /// <returns>The list of the HTML head elements.</returns>
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> list = base.HeadElements();
            list.Add(new OzHtmlHead_Script("AppMenuNotepadScript.js"));
            return list;
        }
        #region Constructors (1)

        /// <summary>
        /// Initialize a new instance of the <see cref="OzGPC_AppMenuNotepad" /> class.
        /// </summary>
        /// <param name="appMenu">The application menu.</param>
        /// <param name="home">The home popup menu.</param>
        public OzGPC_AppMenuNotepad(OzGSN appMenu, OzGSN home)
            : base(appMenu)
        {
            _home = home;
        }

        #endregion Constructors

        #region Methods (4)

        // Protected Methods (1)

        /// <summary>
        /// Creates the menu.
        /// </summary>
        /// <param name="request">The request.</param>
        protected override void CreateMenu(OzHttpRequestParams request)
        {
            if (null == AppMenu)
            {
                return;
            }

            // Submenus must be added first, because the append helpers below look up the File and
            // Format items in Model.
            foreach (OzGSN child in AppMenu.Children)
            {
                Add(child, request, "Home/");
            }

            var homeSC = _home.GetHome() as OzGPC_SessionContainer;
            if (homeSC == null)
            {
                return;
            }

            // If no home page is available for this request, the dialog and wrap entries are left
            // out.
            var home = homeSC.GetGPC(request) as Page_Notepad_Home;
            if (home == null)
            {
                return;
            }
            // it is begun with the name "Home/..." - no menuPrefix is prefixed, by default it was "MenuBar/..."
            string id = home.ID;
            AppendDialogButtonToFileMenu(NewDialog, id);
            AppendDialogButtonToFileMenu(OpenDialog, id);
            AppendDialogButtonToFileMenu(SaveDialog, id);
            AppendDialogButtonToFileMenu(SaveAsDialog, id);

            AppendExitButtonToFileMenu();

            AppendFormatViewMenu(id);
        }
        private void AppendDialogButtonToFileMenu(string dialogType, string gpcID)
        {
            var filemenu = Model.ItemsCopy.FirstOrDefault(x =>
            {
                var gpc = x as OzGPC_SubMenuItem;
                return gpc != null && gpc.MenuName == "File";
            }) as OzGPC_SubMenuItem;

            if (filemenu == null)
            {
                return;
            }

            var menuIcon = dialogType == OpenDialog ? "Log_top_menu.svg" : "Floppy_top_menu.svg";
            // For home ID "h1" and Open, the click script is clientAction('h1', 'dialog=Open');,
            // which Page_Notepad_Home receives as its dialog parameter. Open uses a log icon;
            // every other dialog uses a floppy icon.
            var openMenuItem = new OzGPC_AppMenuItemNotepad(dialogType, menuIcon)
            {
                OnClickJS = "clientAction('" + gpcID + "', 'dialog=" + dialogType + "');"
            };
            filemenu.Model.AddItem(openMenuItem);
        }

        private void AppendFormatViewMenu(string gpcID)
        {
            var format = Model.ItemsCopy.FirstOrDefault(x =>
            {
                var gpc = x as OzGPC_SubMenuItem;
                return gpc != null && gpc.MenuName == "Format";
            }) as OzGPC_SubMenuItem;

            if (format == null)
            {
                return;
            }

            var menuItem = new OzGPC_AppMenuItemNotepad("Word Wrap", "oz-app-notepad-tick.svg");
            // The tick image gets this menu's ID plus "_Wrap", so the onload call from IndexB can
            // find it. The editor IDs passed on match OzGPC_NotepadEditor, which names itself home
            // ID + "Editor" and its text area home ID + "EditorTextArea".
            var iconHtml = "<img id='" + ID + "_Wrap' src='" + menuItem.MenuIcon + "' class='MenuIcon'/>";
            menuItem.Model.Label = iconHtml + menuItem.MenuName;
            menuItem.OnClickJS = "AppMenuNotepadWordWrap('" + ID + "', '" + gpcID + "EditorTextArea', '" + gpcID + "Editor');";

            format.Model.AddItem(menuItem);
        }

        // Public Methods (3)

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (request.RequestParamList.ContainsKey("wrap"))
            {
                bool wrap;
                // Values that bool.TryParse rejects leave the remembered state unchanged.
                if (bool.TryParse(request.RequestParamList["wrap"], out wrap))
                {
                    _isWrap = wrap ? "true" : "false";
                }
            }

            base.OnClientActionReceived(request);
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            if (!string.IsNullOrEmpty(_isWrap))
            {
                // The onload call is queued before the base renders. With menu ID "m1" and _isWrap
                // "false" it becomes AppMenuNotepadWordWrapOnload('m1_Wrap', false);, a JavaScript
                // boolean literal.
                r.OnLoads.Add("AppMenuNotepadWordWrapOnload('" + ID + "_Wrap', " + _isWrap + ");");
            }

            base.IndexB(r);
        }

        #endregion Methods
    }
}
