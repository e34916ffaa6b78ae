/*
 * A drag-and-drop upload box styled for the file manager. Both constructors run the same Init.
 * Init tags the box and its inner file box with the class names passed to the client functions,
 * hides the image, hooks the show script onto file selection and adds a close button. Its uploader
 * is an OzGPC_FileManager_Uploader, so uploads use that type's prefix and request filter.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_FileManager_FileUploadDragNDrop : OzGPC_FileUploadDragNDrop
    {
        public const string UploaderClass = "FileManagerUploader";
        public const string FileManagerDragNDropClass = "FileManagerDragNDropUploader";

        protected override List<OzHtmlHead> HeadElements()
        {
            var e = base.HeadElements();
            e.Add(new OzHtmlHead_CSS("FileManagerHome.css"));
            e.Add(new OzHtmlHead_Script("FileManagerHome.js"));
            return e;
        }

        public OzGPC_FileManager_FileUploadDragNDrop()
        {
            Init();
        }

        public OzGPC_FileManager_FileUploadDragNDrop(string fileName, string path) : base(fileName, path)
        {
            Init();
        }

        private void Init()
        {
            // Appended with += so the base class's load script is kept.
            OnLoad += " FileManagerFileUploadOnload();";
            AddClass(FileManagerDragNDropClass);
            CSS.Box.Height = "44px";
            CSS.Box.Width = "100%";
            CSSUpdate();
            FileBox.AddClass(UploaderClass);
            Image.CSS.Box.Display = BoxDisplay.None;
            Image.CSSUpdate();
            // When a file is chosen, the box with the drag-and-drop class is shown.
            Uploader.JS.Script.OnChange.Function.Custom +=
                $" ShowFileUploader(\'{FileManagerDragNDropClass}\');";
            Uploader.JS.Script.OnChange.Function.SendDefault = true;
            AddCloseButton();
        }

        private void AddCloseButton()
        {
            var close = new OzGPC_Container("×");
            close.AddClass("FileManagerUploadClose");
            // Clicking the × passes this box's ID to CloseFileUploader.
            close.JS.Script.InitScript(OzScriptType.OnClick,
                $"CloseFileUploader(event, \'{this.ID}\');");
            FileBox.Add(close);
        }

        protected override OzGPC_FileUpload CreateUploader(string fileName = null, string path = null)
        {
            // The parameterless uploader is used only when both values are empty. Otherwise both
            // are passed on, even if one of them is empty.
            if (string.IsNullOrEmpty(fileName) && string.IsNullOrEmpty(path))
                return new OzGPC_FileManager_Uploader();
            return new OzGPC_FileManager_Uploader(fileName, path);
        }
    }
}
