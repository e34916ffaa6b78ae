/*
 * Wraps a trigger component and a list shown as modal content, and adds the modal stylesheet and
 * script to the page head. Each new list gets the modal-content class, replaces and disposes any
 * earlier content, and is then refreshed. Child indexing visits the trigger before the container's
 * own children.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_Modal_Model), "Modal.html")]
    public class OzGPC_Modal : OzGPC
    {
        public OzGPC_Modal_Model Model { get { return base.Model as OzGPC_Modal_Model; } }
        public OzGPC Modal { get { return Model.Content; } }

        protected override List<OzHtmlHead> HeadElements()
        {
            return new List<OzHtmlHead>() {
                new OzHtmlHead_CSS("Modal.css"),
                new OzHtmlHead_Script("Modal.js")
            };
        }

        public OzGPC_Modal(OzGPC trigger, OzGPC_List modal)
        {
            Model.Trigger = trigger;
            SetModal(modal);
        }

        /// <summary>
        /// The previous content is disposed before the swap, so only one content list is held at a
        /// time. The new content is returned after it has been refreshed.
        /// </summary>
        public OzGPC SetModal(OzGPC_List modal)
        {
            modal.Class = "modal-content";
            if (Model.Content != null)
            {
                Model.Content.Dispose();
                Model.Content = null;
            }
            Model.Content = modal;
            Model.Content.Refresh();
            return Model.Content;
        }
    }

    public class OzGPC_Modal_Model : OzGPC_Container_Model
    {
        public OzGPC Trigger { get; set; }

        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            if (base.IndexChildren(Trigger, function))
                return true;
            return base.IndexChildren(function);
        }
    }
}
