/*
 * A radio input whose checked state is kept on its model as the string "checked" or null. Changes
 * in the browser run RadioInputChange(this). OnClientActionReceived accepts actions with
 * ca=OnChange and a radio flag, updates IsChecked and raises the input-value-change event.
 */
using System;
using System.Text;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_RadioButton_Model), "RadioButton")]
    public class OzGPC_RadioButton : OzGPC_Input<string>
    {
        public OzGPC_RadioButton_Model Model => base.Model as OzGPC_RadioButton_Model;

        public bool IsChecked
        {
            get
            {
                // Only the exact string "checked" counts as checked.
                if (this.Model.Checked == "checked")
                {
                    return true;
                }

                return false;
            }
            set
            {
                this.Model.Checked = value ? "checked" : null;
            }
        }

        public OzGPC_RadioButton() : this(String.Empty, String.Empty)
        {

        }

        public OzGPC_RadioButton(string name, string value)
        {
            this.Name = name;
            this.Value = value;

            Model.Required = String.Empty;
            this.JS.Script.InitScript(OzScriptType.OnChange);
            this.JS.Script.OnChange.Function = new OzJSFunction("RadioInputChange(this);"); 
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (request.RequestParamList.ContainsKey("ca") && request.RequestParamList["ca"] == "OnChange" &&
                request.RequestParamList.ContainsKey("radio"))
            {
                // Convert.ToBoolean accepts "true" or "false" in any letter case and throws
                // FormatException on other text.
                IsChecked = Convert.ToBoolean(request.RequestParamList["radio"]);
                OzAjaxUpdateArgs args = new OzAjaxUpdateArgs(request);
                this.CallOnInputValueChange(args);
            }
        }
    }

    public class OzGPC_RadioButton_Model : OzGPC_Input_Model
    {
        public string Checked { get; set; }


        protected override string GetHTML(string type, OzHttpRequestParams req = null)
        {
            // Always renders type "radio", whatever type the caller passes.
            return base.GetHTML("radio", req);
        }

        /// <summary>
        /// Returns the input's inherited type as a string that can be printed in HTML format
        /// </summary>
        /// <param name="builder">StringBuilder reference for better performance</param>
        /// <param name="properties">Array of the inherited properties</param>
        protected override void GetInherit(StringBuilder builder, params string[] properties)
        {
            // Passes only Checked to the base, in place of the properties the caller supplied.
            base.GetInherit(builder, Checked);
        }
    }
}
