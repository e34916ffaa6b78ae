/*
 * Shows a text or component message box in the browser by building a call to one of several
 * client-side jAlert-style dialog functions. The script runs either in every connected browser or
 * only in the current response. The dialog's callback posts a client action with result=ok or
 * result=cancel, which is raised as OnMessageArrived, and a Close from the server raises Cancel as
 * well. Wrapped content gets ajax lookups and updates before the dialog itself and is disposed
 * with it.
 */
using System;
using System.Web;

namespace Ozeki
{
    /// <summary>
    /// Content Group: Extra Presentation Components
    /// Component: Dialog / MessageBox 
    /// </summary>
    [OzA_Model(typeof(OzGPC_Model), "")]
    public class OzGPC_MessageBox : OzGPC_DialogBase
    {
        public event EventHandler<OzMessageBoxArgs> OnMessageArrived;

        /// <summary>
        /// ID of the owner component the dialog is positioned against; an empty value means no
        /// owner.
        /// </summary>
        private string positionid;

        public string Caption { get; set; }
        public string Text { get; set; }
        public OzGPC Content { get; set; }
        public OzMessageBoxType BoxType { get; set; }
        public string CustomJS { get; set; }

        /// <summary>
        /// Set true when a dialog script is sent, and cleared whenever OnMessageArrived is raised.
        /// </summary>
        public bool IsVisibleOnScreen { get; private set; }

        public OzGPC_MessageBox(string text = "", string caption = "", OzMessageBoxType type = OzMessageBoxType.Ok)
        {
            this.positionid = string.Empty;

            this.Text = text;
            this.Caption = caption;
            this.BoxType = type;
        }

        public OzGPC_MessageBox(OzGPC content, string caption = "", OzMessageBoxType type = OzMessageBoxType.Ok)
        {
            this.Content = content;

            // The content's HTML becomes the text. With null content, Text stays null and a later
            // Show sends nothing.
            if (content != null)
                this.Text = content.GetHTML();

            this.Caption = caption;
            this.BoxType = type;
        }

        /// <summary>
        /// The wrapped content gets the first chance to handle the request. The base is asked only
        /// if the content is absent or returns false.
        /// </summary>
        public override bool IndexAjax_UpdateRequestedByID(OzHttpRequestParams r)
        {
            bool response = false;

            if (Content != null)
                response = Content.IndexAjax_UpdateRequestedByID(r);

            if (response == true)
                return response;

            return base.IndexAjax_UpdateRequestedByID(r);
        }

        protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams request)
        {
            // Content is updated before the dialog's own base update.
            if (Content != null)
                Content.IndexAjax_UpdateIfNecessary(request);

            base.IndexAjax_UpdateIfNeeded(request);
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            string result;
            // Only the values ok and cancel raise an event; a missing result or any other value is
            // ignored.
            if (request.RequestParamList.TryGetValue("result", out result))
            {
                switch (result)
                {
                    case "ok":
                        OzMessageBoxArgs eOk = new OzMessageBoxArgs(request, OzMessageBoxResult.Ok);
                        this.CallOnMessageArrived(eOk);
                        break;

                    case "cancel":
                        OzMessageBoxArgs eCancel = new OzMessageBoxArgs(request, OzMessageBoxResult.Cancel);
                        this.CallOnMessageArrived(eCancel);
                        break;
                } // switch
            } // if
        }

        public void Close()
        {
            // Hides the dialog in every browser and reports Cancel even though no button was
            // pressed, so handlers see a closed dialog the same way as a cancelled one.
            this.ExecuteInAllBrowsers("_hide();");

            // Unlike the arguments built from a client action, these carry no request.
            OzMessageBoxArgs e = new OzMessageBoxArgs(OzMessageBoxResult.Cancel);
            this.CallOnMessageArrived(e);
        }

        public void Close(OzHttpRequestParams request)
        {
            // Hides the dialog only in the browser that sent this request.
            request.Response.ExecuteInCurrentResponse("_hide();");

            OzMessageBoxArgs e = new OzMessageBoxArgs(OzMessageBoxResult.Cancel);
            this.CallOnMessageArrived(e);
        }

        public void ShowAndRefresh(OzGPC owner = null)
        {
            // Re-renders the content so that changes made since construction appear in the dialog.
            if (this.Content != null)
                this.Text = Content.GetHTML();

            this.Show(owner);
        }

        public override void Show(OzGPC owner = null)
        {
            // Reset to empty when there is no owner, so a position from an earlier Show is not
            // reused.
            if (owner != null)
                this.positionid = owner.ID;
            else
                this.positionid = string.Empty;

            this.ShowWithButtonSet();
        }

        public override void Show(OzHttpRequestParams request, OzGPC owner = null)
        {
            if (owner != null)
                this.positionid = owner.ID;
            else
                this.positionid = string.Empty;

            this.ShowWithButtonSet(request);
        }

        /// <summary>
        /// Builds the script for the current BoxType and position, then sends it. With a request
        /// the script goes only into that response; otherwise it goes to all browsers.
        /// </summary>
        private void ShowWithButtonSet(OzHttpRequestParams request = null)
        {
            // Null or empty text sends nothing and leaves IsVisibleOnScreen unchanged.
            if (string.IsNullOrEmpty(this.Text))
                return;

            string script = String.Empty;
            // Encoded so that quotes and line breaks cannot break the single-quoted JavaScript
            // literals below.
            string text = HttpUtility.JavaScriptStringEncode(this.Text);
            string caption = HttpUtility.JavaScriptStringEncode(this.Caption);

            // With an owner, its ID is passed unquoted as the last dialog argument, except for the
            // None type.
            if (this.positionid != string.Empty)
            {
                switch (this.BoxType)
                {
                    case OzMessageBoxType.Ok:
                        // With an owner, Ok opens the yes/no dialog through
                        // GetScriptOpenMessageBox_YesNo. Caption and Text are passed raw because
                        // that method encodes them itself, and a set CustomJS is appended right
                        // after result=ok.
                        string customJS = string.IsNullOrEmpty(this.CustomJS) ? "clientAction('" + this.ID + "', 'result=ok'); " : "clientAction('" + this.ID + "', 'result=ok" + this.CustomJS + "); ";
                        script = GetScriptOpenMessageBox_YesNo(this.Caption, this.Text, customJS, "clientAction('" + this.ID + "', 'result=cancel');", this.positionid);
                        break;

                    case OzMessageBoxType.OkCancel:
                        // A true answer maps to result=ok and anything else maps to result=cancel,
                        // which are the two values OnClientActionReceived handles.
                        script = "jConfirm('" + text + "', '" + caption + "', function(r) { if(r == true) clientAction('" + this.ID + "', 'result=ok'); else clientAction('" + this.ID + "', 'result=cancel'); }, " + this.positionid + ");";
                        break;

                    case OzMessageBoxType.YesNo:
                        script = "jAlertYesno('" + text + "', '" + caption + "', function(r) { if(r == true) clientAction('" + this.ID + "', 'result=ok'); else clientAction('" + this.ID + "', 'result=cancel'); }, " + this.positionid + ");";
                        break;

                    case OzMessageBoxType.RetryCancel:
                        script = "jAlertRetryCancel('" + text + "', '" + caption + "', function(r) { if(r == true) clientAction('" + this.ID + "', 'result=ok'); else clientAction('" + this.ID + "', 'result=cancel'); }, " + this.positionid + ");";
                        break;

                    case OzMessageBoxType.None:
                        script = "jAlertNoButton('" + text + "', '" + caption + "', function(r) { if(r == true) clientAction('" + this.ID + "', 'result=ok'); else clientAction('" + this.ID + "', 'result=cancel'); });";
                        break;
                }
            }
            else
            {
                switch (this.BoxType)
                {
                    case OzMessageBoxType.Ok:
                        string customJS = string.IsNullOrEmpty(this.CustomJS) ? "clientAction('" + this.ID + "', 'result=ok'); " : "clientAction('" + this.ID + "', 'result=ok" + this.CustomJS + "); ";
                        // Without an owner, Ok uses a plain alert whose callback runs the same
                        // customJS on a true answer.
                        script = "jAlert('" + text + "', '" + caption + "', function(r) { if(r == true) " + customJS + "else clientAction('" + this.ID + "', 'result=cancel'); });";
                        break;

                    case OzMessageBoxType.OkCancel:
                        script = "jConfirm('" + text + "', '" + caption + "', function(r) { if(r == true) clientAction('" + this.ID + "', 'result=ok'); else clientAction('" + this.ID + "', 'result=cancel'); });";
                        break;

                    case OzMessageBoxType.YesNo:
                        script = "jAlertYesno('" + text + "', '" + caption + "', function(r) { if(r == true) clientAction('" + this.ID + "', 'result=ok'); else clientAction('" + this.ID + "', 'result=cancel'); });";
                        break;

                    case OzMessageBoxType.RetryCancel:
                        script = "jAlertRetryCancel('" + text + "', '" + caption + "', function(r) { if(r == true) clientAction('" + this.ID + "', 'result=ok'); else clientAction('" + this.ID + "', 'result=cancel'); });";
                        break;

                    case OzMessageBoxType.None:
                        script = "jAlertNoButton('" + text + "', '" + caption + "', function(r) { if(r == true) clientAction('" + this.ID + "', 'result=ok'); else clientAction('" + this.ID + "', 'result=cancel'); });";
                        break;
                }
            }

            // A BoxType not matched by the switch leaves the script empty, so nothing is sent.
            if (!string.IsNullOrEmpty(script))
            {
                this.IsVisibleOnScreen = true;
                if (request == null)
                    this.ExecuteInAllBrowsers(script);
                else
                    request.Response.ExecuteInCurrentResponse(script);
            }
        }

        /// <summary>
        /// Encodes the text and caption, but inserts the yes script, the no script and positionId
        /// exactly as given.
        /// </summary>
        public static string GetScriptOpenMessageBox_YesNo(string caption, string text, string jsToExecuteIfYes, string jsToExecuteIfNo, string positionId)
        {
            return "jAlertYesno('" + HttpUtility.JavaScriptStringEncode(text) + "','" + HttpUtility.JavaScriptStringEncode(caption) + "',function(r){if(r == true){" + jsToExecuteIfYes + "}else{" + jsToExecuteIfNo + "}}," + positionId + ");";
        }

        private void CallOnMessageArrived(OzMessageBoxArgs e)
        {
            // Cleared before raising, so handlers already see the dialog as hidden.
            IsVisibleOnScreen = false;
            OnMessageArrived.Raise(this, e);
        }

        public override void Dispose()
        {
            // Checked before and again inside the lock, so a call that waited for the lock returns
            // if another call has already finished disposing.
            if (this.IsDisposed)
                return;

            lock (SYNC)
            {
                if (this.IsDisposed)
                    return;

                if (this.Content != null)
                {
                    this.Content.Dispose();
                    this.Content = null;
                }

                base.Dispose();
            }
        }
    }
}
