/*
 * Builds a drag-and-drop upload area around a hidden OzGPC_FileUpload. A visible box holds an icon
 * and a progress container. Clicking the box clicks the hidden file input, and choosing a file
 * clicks the uploader's upload button, which starts the base upload script. The onload script
 * InitDragNDrop receives the image and uploader IDs. Removal requests from the client arrive as
 * client actions and are raised as OnItemRemoving.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_FileUploadDragNDrop : OzGPC_List
    {
        #region Constants

        protected const string Upload_icon = "file-upload-clickordrag-iconsmall.svg";

        #endregion

        #region Fields

        /// <summary>
        /// Progress area; Init gives it an ID derived from the uploader's ID.
        /// </summary>
        protected OzGPC_List FileProgressContainer;

        #endregion

        #region Properties

        public OzGPC_Image Image { get; private set; }
        public OzGPC_FileUpload Uploader { get; private set; }
        public OzGPC_List FileBox { get; private set; }

        #endregion

        #region Methods

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> elements = base.HeadElements();
            elements.Add(new OzHtmlHead_CSS("ImagePreview.css"));
            elements.Add(new OzHtmlHead_Script("FileUploadDragNDrop.js"));
            elements.Add(new OzHtmlHead_CSS("FileUploadDragNDrop.css"));
            return elements;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Only this constructor sets ItemDistance to "0"; both create the uploader before Init,
        /// which reads its ID.
        /// </summary>
        public OzGPC_FileUploadDragNDrop()
        {
            ItemDistance = "0";
            Uploader = CreateUploader();
            Init();
        }

        public OzGPC_FileUploadDragNDrop(string fileName, string path)
        {
            Uploader = CreateUploader(fileName, path);
            Init();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Picks the uploader's name and folder: both empty gives the parameterless
        /// OzGPC_FileUpload ("file" in Path.Combine("Resources","Uploads")), a missing name gives
        /// "file" in path, and a missing path gives fileName in "Uploads". Example: (null, "Docs")
        /// creates OzGPC_FileUpload("file", "Docs").
        /// </summary>
        protected virtual OzGPC_FileUpload CreateUploader(string fileName = null, string path = null)
        {
            if (string.IsNullOrEmpty(fileName) && string.IsNullOrEmpty(path))
            {
                return new OzGPC_FileUpload();
            }

            if (string.IsNullOrEmpty(fileName))
            {
                return new OzGPC_FileUpload("file", path);
            }

            if (string.IsNullOrEmpty(path))
            {
                return new OzGPC_FileUpload(fileName, "Uploads");
            }

            return new OzGPC_FileUpload(fileName, path);
        }

        /// <summary>
        /// Order matters: Image must exist before SetUploaderStyle builds the onload script from
        /// its ID, and the uploader's ID is copied into the click handler and the container ID as
        /// it stands at this point.
        /// </summary>
        private void Init()
        {
            CSS.Box.Width = "340px";
            CSS.Box.Height = "100%";
            CSSUpdate();

            Image = new OzGPC_Image(Upload_icon);
            OzGPC imageBox = CreateImageBox();

            SetUploaderStyle();

            FileBox = new OzGPC_List
            {
                Orientation = OzListItemType.Vertical,
                ItemDistance = "0"
            };
            FileBox.AddClass("FileUploadBox");
            FileBox.JS.Script.InitScript(OzScriptType.OnClick);
            // The box forwards clicks to the hidden file input, so a click anywhere in it opens
            // the file picker.
            FileBox.JS.Script.OnClick.Function = new OzJSFunction(Uploader.ID + "_input.click();");

            FileProgressContainer = new OzGPC_List
            {
                ItemDistance = "0"
            };
            FileProgressContainer.ID = Uploader.ID + "_fileContainer";
            FileProgressContainer.AddClass("FileUploadContainer");
            FileProgressContainer.Add(GetFileProgressContainerContent());

            // The virtual AddFileContainerFirst decides whether the progress area comes before the
            // icon; the default puts it first.
            if (AddFileContainerFirst())
            {
                FileBox.AddItems(FileProgressContainer, imageBox);
            }
            else
            {
                FileBox.AddItems(imageBox, FileProgressContainer);
            }

            // The uploader is added after the box and is only hidden by CSS, so its input and
            // upload button still render.
            AddItems(FileBox, Uploader);
        }

        /// <summary>
        /// Default content is a raw-HTML label asking the user to click or drag; override to
        /// replace it.
        /// </summary>
        protected virtual OzGPC GetFileProgressContainerContent()
        {
            OzGPC label = new OzGPC_Label("To upload a file<BR><b>click or drag</b>", OzGPC_Label.ContentMode.RawHtml);
            label.AddClass("FileUploadLabel");
            return label;
        }

        protected virtual OzGPC CreateImageBox()
        {
            Image.Class = "DragNDropBox";
            Image.CSS.Box.MaxHeight = "70px";
            Image.CSSUpdate();
            return Image;
        }

        protected virtual bool AddFileContainerFirst()
        {
            return true;
        }

        /// <summary>
        /// Hides the uploader and makes a file choice click its upload button, whose handler from
        /// the base constructor calls FileUpload on the input. OnLoad is assigned, not appended, so
        /// any earlier value is replaced.
        /// </summary>
        private void SetUploaderStyle()
        {
            Uploader.JS.Script.InitScript(OzScriptType.OnChange);
            Uploader.JS.Script.OnChange.Function = new OzJSFunction(Uploader.UploadButton.ID + ".click(); console.log('onchange');");
            Uploader.CSS.Box.Display = BoxDisplay.None;
            Uploader.CSSUpdate();

            OnLoad = "InitDragNDrop('" + Image.ID + "', '" + Uploader.ID + "');";
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Disposes the controls created in Init and then the base, with the same double-checked
        /// SYNC pattern as the upload base.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) { return; }
            lock (SYNC)
            {
                if (IsDisposed) { return; }

                if (Image != null)
                {
                    Image.Dispose();
                    Image = null;
                }

                if (Uploader != null)
                {
                    Uploader.Dispose();
                    Uploader = null;
                }

                if (FileBox != null)
                {
                    FileBox.Dispose();
                    FileBox = null;
                }

                if (FileProgressContainer != null)
                {
                    FileProgressContainer.Dispose();
                    FileProgressContainer = null;
                }

                base.Dispose();
            }
        }
        #endregion

        #region Event

        public event EventHandler<OzEventArgs<string, OzHttpRequestParams>> OnItemRemoving;
        protected virtual void CallOnItemRemoving(string fileName, OzHttpRequestParams request)
        {
            OnItemRemoving.Raise(this, new OzEventArgs<string, OzHttpRequestParams>(fileName, request));
        }

        /// <summary>
        /// OnItemRemoving is raised only for a "ca" of "ItemRemoving" with a non-empty FileName; an
        /// empty name returns before the base handler, while every other request reaches it.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (request.RequestParamList.TryGetValue("ca", out string ca) && ca == "ItemRemoving" && request.RequestParamList.TryGetValue("FileName", out string fileName))
            {
                if(string.IsNullOrEmpty(fileName)) { return; }

                CallOnItemRemoving(fileName, request);
            }

            base.OnClientActionReceived(request);
        } 
        #endregion

        /// <summary>
        /// Without a response, the clearing script runs in all connected browsers; with one, it
        /// runs only in that response.
        /// </summary>
        public virtual void ClearUploadItems(OzHttpResp resp = null)
        {
            if (resp == null)
            {
                ExecuteInAllBrowsers("ClearUploadItems('" + Uploader.ID + "');");
                return;
            }

            resp.ExecuteInCurrentResponse("ClearUploadItems('" + Uploader.ID + "');");
        }
    }
}
