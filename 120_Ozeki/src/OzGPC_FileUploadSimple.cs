/*
 * Upload base variant that loads FileUploadSimple.js and points the upload button at the client
 * function FileUploadSimple instead of FileUpload. Both the constructor and the ID setter
 * overwrite the handler after the base has written its own, so the base ID setter's filter
 * registration still runs but its handler is replaced.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_FileUploadSimple : OzGPC_FileUploadBase
    {
         protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> elements = base.HeadElements();
            elements.Add(new OzHtmlHead_Script("FileUploadSimple.js"));
            return elements;
        }
        #region Constructors

        public OzGPC_FileUploadSimple(string name = "", string to = "Uploads") : base(name, to)
        {
            UploadButton.JS.Script.OnClick.Function = new OzJSFunction("FileUploadSimple(" + ID + "_input);");
        }
        #endregion


        #region Properties

        public override string ID
        {
            get => base.ID;
            set
            {
                base.ID = value;
                if (UploadButton != null)
                {
                    UploadButton.JS.Script.OnClick.Function = new OzJSFunction("FileUploadSimple(" + ID + "_input);");
                }
            }
        }

        #endregion
    }
}
