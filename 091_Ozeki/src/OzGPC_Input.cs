/*
 * Input component that adds its script and stylesheet to the page head and exposes boolean
 * properties stored as HTML attribute strings on its model, where the attribute's own name means
 * on.
 */
using System.Collections.Concurrent;

namespace Ozeki
{
    public class OzGPC_Input : OzGPC
    {
        /// <summary>
        /// Extends the base head list rather than replacing it, so the base entries stay first.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> list = base.HeadElements();
            list.Add(new OzHtmlHead_Script("Input.js"));
            list.Add(new OzHtmlHead_CSS("Input.css"));
            return list;
        }

        /// <summary>
        /// The as cast yields null when the underlying model is not an OzGPC_Input_Model, and every
        /// property below would then throw.
        /// </summary>
        public new OzGPC_Input_Model Model => base.Model as OzGPC_Input_Model;


        public virtual bool Required
        {
            get
            {
                // Only the exact text "required" reads as true; an empty string, null or any other
                // value falls through to false.
                switch (Model.Required)
                {
                    case "":
                        {
                            return false;
                        }
                    case "required":
                        {
                            return true;
                        }
                }
                return false;
            }
            set
            {
                if (value)
                    Model.Required = "required";
                else
                    Model.Required = null;
            }
        }

        public virtual bool IsReadOnly
        {
            get
            {
                if (Model.IsReadOnly == "readonly")
                    return true;
                return false;
            }
            set
            {
                if (value)
                    Model.IsReadOnly = "readonly";
                else
                    Model.IsReadOnly = null;
            }
        }

        public bool AutoFocus
        {
            get
            {
                return Model.AutoFocus == "autofocus";
            }
            set
            {
                // Clearing stores an empty string here, while Required and IsReadOnly store null;
                // all of these read back as false.
                if (value)
                    Model.AutoFocus = "autofocus";
                else
                    Model.AutoFocus = "";
            }
        }
    }
}
