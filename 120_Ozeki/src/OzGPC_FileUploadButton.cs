using System.Collections.Generic;

namespace Ozeki
{

 [OzA_Model(typeof(OzGPC_FileUploadBase_Model),"FileUploadButton.html")]
 public class OzGPC_FileUploadButton : OzGPC_FileUpload
 {
    #region Methods


        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> elements = base.HeadElements();
            elements.Add(new OzHtmlHead_Script("FileUploadButton.js"));
            return elements;
        }
        #region Constructors

        public OzGPC_FileUploadButton(string name = "", string to = "Uploads") : base(name, to)
        {
            // Runs after the base constructor, so the click handler set there is replaced by one
            // that opens the file picker.
            init(ID);
        }

        #endregion
        
        /// <summary>
        /// A null response pushes the new accept list to every connected browser; otherwise only
        /// the current response gets it. ext is inserted into the script unescaped.
        /// </summary>
        public void SetExtension(string ext, OzHttpResp response)
        {
            // Update the Accept property in the model
            Extension = ext;

            string idInput = ID + "_input";

            // Build the JavaScript to update the input
            string script = "$('#" + idInput + "').attr(\"accept\",\"" + ext + "\")";

            // Choose how the script should be executed
            if (response == null)
            {
                // No response object, execute in all connected browsers
                ExecuteInAllBrowsers(script);
            }
            else
            {
                // Use the specific response object
                response.ExecuteInCurrentResponse(script);
            }
        }
        private void init(string id)
        {
            Class = "";
            string idInput = id + "_input";
            string onl = ("document.getElementById('" + idInput + "').click();");
            UploadButton.JS.Script.OnClick.Function = new OzJSFunction(onl);
            // Appended rather than assigned, so any load script set earlier is kept.
            OnLoad += " OnloadFileUploadButton(" + idInput + ");";
        }
        #endregion
    }
}
