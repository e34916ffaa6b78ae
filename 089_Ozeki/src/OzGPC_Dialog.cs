/*
 * Server-side dialog whose parts (title, content, close label, confirmation box, CSS class and
 * AutoShow flag) are kept in an OzGPC_Dialog_Model, so rendering reads them from there. Opening
 * and closing send showDialog or hideDialog script through one of three channels: every browser,
 * the socket link, or the current HTTP response. Each of these calls also updates IsOpened. When
 * the browser reports a show or hide in the "ca" request parameter, IsOpened is updated and
 * OnDialogOpened or OnDialogClosed is raised.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_Dialog_Model), "Dialog.html")]
    public class OzGPC_Dialog : OzGPC_DialogBase
    {
        /// <summary>
        /// Backs ExitPrompt. The value is also written into the close label's click script, so it
        /// must be changed through the property.
        /// </summary>
        private bool _exitPrompt;
        private bool _noTitle;

        /// <summary>
        /// The base model cast to the dialog model. Every part property below reads and writes
        /// through it, so its values are what gets rendered.
        /// </summary>
        protected OzGPC_Dialog_Model Model { get { return base.Model as OzGPC_Dialog_Model; } }

        public event EventHandler<OzAjaxUpdateArgs> OnDialogClosed;
        public event EventHandler<OzAjaxUpdateArgs> OnDialogOpened;

        protected override List<OzHtmlHead> HeadElements()
        {
            return new List<OzHtmlHead>()
            {
                new OzHtmlHead_CSS("Dialog.css"),
                new OzHtmlHead_Script("Dialog.js"),
            };
        }

        /// <summary>
        /// ID is set before init so that the close label's ID and its click script contain it; for
        /// example, id "dlg" gives the close label the ID "dlgclose".
        /// </summary>
        public OzGPC_Dialog(string id)
        {
            ID = id;
            init();
        }

        public OzGPC_Dialog()
        {
            init();
        }

        /// <summary>
        /// Order matters here: Close and its OnClick script must exist before ExitPrompt is
        /// assigned, because the ExitPrompt setter rebuilds that script only when both are present.
        /// </summary>
        private void init()
        {
            // 1. Alap beállítások
            Class = "Dialog";

            Title = new OzGPC_Label();
            Content = new OzGPC_Label();

            // 3. Alap beállítások
            AutoShow = false;
            IsOpened = false;

            // 4. AreYouSure inicializálása (csak object)
            AreYouSure = new OzGPC_MessageBox("Are you sure you want to close the dialog?", "", OzMessageBoxType.OkCancel);
            // Subscribed here and removed in Dispose; an Ok answer hides the dialog.
            AreYouSure.OnMessageArrived += AreYouSure_MessageArrived;

            // 5. Close gomb létrehozása
            Close = new OzGPC_Label("&times;", OzGPC_Label.ContentMode.HTML);
            Close.Class = "closeLabel";
            Close.ID = ID + "close";

            // 6. JS eseménykezelő init (inline function stringgel)
            Close.JS.Script.InitScript(OzScriptType.OnClick, null);
            // The script stores ExitPrompt's current value as text from bool.ToString. The
            // ExitPrompt = false assignment below rebuilds it the same way.
            Close.JS.Script.OnClick.Function = new OzJSFunction("hideDialog(" + ID + ", '" + ExitPrompt.ToString() + "');");
            Close.JS.Script.OnClick.Function.IsStopPropagation = true;

            ExitPrompt = false;
        }

        public bool ExitPrompt
        {
            get
            {
                return _exitPrompt;
            }

            set
            {
                _exitPrompt = value;

                // The value is fixed inside the script string, so the script is regenerated on
                // every change. Before init has created Close, the new value is only stored.
                if (Close != null && Close.JS.Script.OnClick != null)
                {
                    Close.JS.Script.OnClick.Function = new OzJSFunction("hideDialog(" + ID + ", '" + ExitPrompt.ToString() + "');");
                }
            }
        }

        public bool NoTitle
        {
            get
            {
                return _noTitle;
            }

            set
            {
                _noTitle = value;

                if (value)
                {
                    // Only toggles the element whose id is ID plus 'title' in browsers already
                    // showing the page; for example, ID "dlg" targets "dlgtitle". The model and
                    // its HTML are not changed.
                    ExecuteInAllBrowsers("var title = document.getElementById('" + ID + "' + 'title'); title.style.display = \"none\";");
                }
                else
                {
                    ExecuteInAllBrowsers("var title = document.getElementById('" + ID + "' + 'title'); title.style.display = \"flex\";");
                }
            }
        }

        public string InnerClass
        {
            get
            {
                return Model.InnerClass;
            }

            set
            {
                Model.InnerClass = value;
            }
        }

        public OzGPC_Label Close
        {
            get
            {
                return Model.Close;
            }

            set
            {
                Model.Close = value;
            }
        }

        public bool IsOpened { get; private set; }

        public OzGPC_MessageBox AreYouSure
        {
            get
            {
                return Model.AreYouSure;
            }

            set
            {
                Model.AreYouSure = value;
            }
        }

        public OzGPC Title
        {
            get
            {
                return Model.Title;
            }

            set
            {
                Model.Title = value;
            }
        }

        public OzGPC Content
        {
            get
            {
                return Model.Content;
            }

            set
            {
                Model.Content = value;
            }
        }

        public override void Show(OzGPC owner = null)
        {
            string ownerId = owner == null ? string.Empty : owner.ID;

            ExecuteInAllBrowsers($"showDialog({ID}, {ownerId});");
            IsOpened = true;
        }

        public void ShowUsingSocket(OzGPC owner = null)
        {
            // Enables the socket link before Socket.Execute sends the script over it.
            SocketLinkEnabled = true;

            string ownerId = owner == null ? string.Empty : owner.ID;

            Socket.Execute($"showDialog({ID}, {ownerId});");
            IsOpened = true;
        }

        public override void Show(OzHttpRequestParams request, OzGPC owner = null)
        {
            string ownerId = owner == null ? string.Empty : owner.ID;

            request.Response.ExecuteInCurrentResponse($"showDialog({ID}, {ownerId});");
            IsOpened = true;
        }

        public void Hide()
        {
            ExecuteInAllBrowsers("hideDialog(" + ID + ", '" + false.ToString() + "');");
            IsOpened = false;
        }

        public void HideUsingSocket(OzGPC owner = null)
        {
            SocketLinkEnabled = true;

            Socket.Execute("hideDialog(" + ID + ", '" + false.ToString() + "');");
            IsOpened = false;
        }

        public void Hide(OzHttpRequestParams request)
        {
            request.Response.ExecuteInCurrentResponse("hideDialog(" + ID + ", '" + false.ToString() + "');");
            IsOpened = false;
        }

        public bool AutoShow
        {
            get
            {
                // The model stores the flag as text, so anything other than "true", including
                // null, reads as false.
                switch (Model.AutoShow)
                {
                    case "true":
                        return true;

                    case "false":
                        return false;

                    default:
                        return false;
                }
            }

            set
            {
                if (value)
                {
                    Model.AutoShow = "true";
                    // The rendered div leaves out the hidden attribute when AutoShow is "true", so
                    // the dialog counts as open. Setting false leaves IsOpened unchanged.
                    IsOpened = true;
                }
                else
                {
                    Model.AutoShow = "false";
                }
            }
        }

        private void AreYouSure_MessageArrived(object sender, OzMessageBoxArgs e)
        {
            if (e.Result == OzMessageBoxResult.Ok)
            {
                Hide();
            }
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (!request.RequestParamList.ContainsKey("ca"))
            {
                return;
            }

            string action = request.RequestParamList["ca"];
            // Only "show" and "hide" change state, and other values are ignored. These reports
            // update IsOpened without sending any script back.
            switch (action)
            {
                case "show":
                    {
                        IsOpened = true;
                        OnDialogOpened.Raise(this, new OzAjaxUpdateArgs(request));
                        break;
                    }

                case "hide":
                    {
                        IsOpened = false;
                        OnDialogClosed.Raise(this, new OzAjaxUpdateArgs(request));
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        public override void Dispose()
        {
            // Checked again inside the lock so that two concurrent calls cannot both release the
            // parts.
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;

                // 1. Eseménykezelők leiratkoztatása és objektumok felszabadítása
                if (AreYouSure != null)
                {
                    // Unsubscribes before disposing so the box's event no longer holds a delegate
                    // to this dialog.
                    AreYouSure.OnMessageArrived -= AreYouSure_MessageArrived;
                    AreYouSure.Dispose();
                    AreYouSure = null;
                }

                // Setting the parts to null writes through to the model, so the model no longer
                // refers to them.
                if (Content != null) { Content.Dispose(); Content = null; }
                if (Title != null) { Title.Dispose(); Title = null; }

                if (Close != null)
                {
                    Close.Dispose();
                    Close = null;
                }

                // 4. Végül meghívjuk a base-t, hogy az ős is takarítson a saját helyén
                base.Dispose();
            }
        }
    }
}
