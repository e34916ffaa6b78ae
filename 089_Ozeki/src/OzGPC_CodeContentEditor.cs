/*
 * Builds a text-area input whose placeholder, row and column settings live on its model and are
 * read back from it. The constructor registers a load call that initializes the client-side
 * editor, and the head elements add the script that defines it. When the client reports a blur,
 * the posted text becomes the new Value and the input-change callback fires.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{

    [OzA_Model(typeof(OzGPC_CodeContentEditor_Model), "CodeContentEditor.html")]
    public class OzGPC_CodeContentEditor : OzGPC_Input<String>
    {
        public OzGPC_CodeContentEditor_Model Model { get { return base.Model as OzGPC_CodeContentEditor_Model; } }

        private String _placeholdervalue = null;
        public String Placeholder
        {
            get { return _placeholdervalue; }
            set
            {
                _placeholdervalue = value;
                if (!String.IsNullOrEmpty(_placeholdervalue))
                {
                    // The model keeps the whole attribute text, so "abc" becomes
                    // placeholder="abc"; null or empty sets the model value to null.
                    Model.Placeholder = "placeholder=\"" + _placeholdervalue + "\"";
                }
                else
                {
                    Model.Placeholder = null;
                }

            }
        }

        public int Rows
        {
            get { return Model.Rows; }
            set
            {
                Model.Rows = value;
            }
        }

        public int Cols
        {
            get { return Model.Cols; }
            set
            {
                Model.Cols = value;
            }
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            return new List<OzHtmlHead>()
            {
                new OzHtmlHead_Script("CodeContentEditor/CodeContentEdit.js"),
            };
        }

        public OzGPC_CodeContentEditor() : this("", "", "", 10, 25)
        {

        }

        public OzGPC_CodeContentEditor(string name, string value = "", string placeholder = "", int rows = 10, int cols = 25)
        {
            // The client id is ID plus "_TextArea", so an ID of "x7" gives
            // InitCodeContentEditor('x7_TextArea');.
            OnLoad = "InitCodeContentEditor('" + ID + "_TextArea');";
            Name = name;
            Value = value;
            Placeholder = placeholder;
            Rows = rows;
            Cols = cols;


        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            // Only a request whose "ca" parameter is "OnBlur" and that carries "Text" reaches the
            // update; any other request returns with no change and no notification.
            if (!request.RequestParamList.ContainsKey("ca"))
            {
                return;
            }

            if (!(request.RequestParamList["ca"] == "OnBlur"))
            {
                return;
            }
            if (!request.RequestParamList.ContainsKey("Text"))
            {
                return;
            }
            // Value is set before the callback runs, so handlers see the new text.
            Value = request.RequestParamList["Text"];

            var args = new OzAjaxUpdateArgs(request);

            CallOnInputValueChange(args);
        }



    }
}
