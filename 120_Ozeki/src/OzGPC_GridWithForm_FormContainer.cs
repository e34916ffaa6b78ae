/*
 * Panel that holds the form shown beside a grid, rendered from a template with a Title. Content
 * assigned here replaces and disposes the previous form, and when the new content is a generated
 * form, its cancel event is forwarded as this container's OnCancel. A client action named Close
 * raises the same event, so both the form's cancel and the panel's close control reach one
 * listener.
 */
using System;
using System.Runtime.CompilerServices;

namespace Ozeki
{
    public class OzGPC_GridWithForm_FormContainer_Model : OzGPC_Container_Model
    {
        public string Title { get; set; }
    }

    [OzA_Model(typeof(OzGPC_GridWithForm_FormContainer_Model), "GridWithForm_FormContainer.html")]
    public class OzGPC_GridWithForm_FormContainer : OzGPC_Container
    {
        public event EventHandler OnCancel;
        /// <summary>
        /// Type of the data object behind the current generated form, or null for any other
        /// content.
        /// </summary>
        public Type Type
        {
            get
            {
                if (Content is OzGPC_GForm f)
                {
                    return f.DataObject.GetType();
                }
                return null;
            }
        }
        public override OzGPC Content
        {
            get
            {
                return Model.Content;
            }
            set
            {
                // Assigning null only clears the model, without disposing or unsubscribing the old
                // content.
                if (value == null)
                {
                    Model.Content = value;
                    return;
                }
                FormDispose();
                Model.Content = value;
                if (Model.Content is OzGPC_GForm f)
                {
                    f.OnCancel += OzGPC_GridWithForm_FormContainer_OnCancel;
                }
            }
        }

        private void FormDispose()
        {
            if(Model != null && Model.Content != null)
            {
                // Only generated-form content is unsubscribed and disposed here; other content
                // stays in the model.
                if (Model.Content is OzGPC_GForm f)
                {
                    f.OnCancel -= OzGPC_GridWithForm_FormContainer_OnCancel;
                    Model.Content.Dispose();
                    Model.Content = null;
                }
            }
        }

        protected OzGPC_GridWithForm_FormContainer_Model Model
        {
            get
            {
                return base.Model as OzGPC_GridWithForm_FormContainer_Model;
            }
        }

        public string Title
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

        /// <summary>
        /// Unsubscribes itself first, so each subscription forwards at most one cancel as OnCancel.
        /// </summary>
        private void OzGPC_GridWithForm_FormContainer_OnCancel(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            ((OzGPC_GForm) sender).OnCancel -= OzGPC_GridWithForm_FormContainer_OnCancel;
            CallOnCancel();
        }

        public OzGPC_GridWithForm_FormContainer()
        {
            Class = "GridWithForm_FormContainer";
            // Runs goTo on this container's element when it loads on the client.
            OnLoad = "$('#" + ID + "').goTo();";
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            // The request parameter ca with value Close raises OnCancel; other actions are
            // ignored.
            if (request.RequestParamList.ContainsKey("ca") && request.RequestParamList["ca"] == "Close")
            {
                CallOnCancel();
            }
        }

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
                FormDispose();
                base.Dispose();
            }
        }

        private void CallOnCancel()
        {
            OzEventArgsExtension.Raise(OnCancel, this);
        }
    }
}
