using System;

namespace Ozeki
{
    /// <summary>
    /// OzGPC_PictureFileUpload class represents a custom Ozeki General Purpose Control (OzGPC) for handling picture file uploads.
    /// 
    /// Extends the OzGPC_PictureFileInput class and incorporates functionality for uploading image files using the OzGPC_FileUpload control.
    /// It manages the selection of picture files, handling the file upload event, and updating the preview image accordingly.
    /// 
    /// Key components and properties include:
    /// - Uploader: Control for handling file uploads
    /// 
    /// Usage: OzGPC_PictureFileUpload can be utilized in applications where users need to upload and preview picture files,
    /// such as image management applications or web pages with image upload functionality.
    /// </summary>
    public class OzGPC_PictureFileUpload : OzGPC_PictureFileInput
    {
        public OzGPC_FileUpload Uploader { get; private set; }

        public bool Changeable { get; private set; }

        /// <summary>
        /// Path of the picture file. If its length is zero, or it is a string of only whitespaces
        /// it shows the default picture.
        /// </summary>
        public override string AbsolutePath
        {
            get
            {
                return base.AbsolutePath;
            }
            set
            {
                // Without Changeable, the first assigned path removes the uploader, so the picture
                // cannot be replaced in this control afterwards.
                if(ItemsCopy.Contains(Uploader) && !Changeable)
                {
                    Remove(Uploader, true);
                    Refresh();
                }
                base.AbsolutePath = value;
            }
        }

        /// <summary>
        /// Constructor of OzGPC_PictureFileUpload class that sets whether the picture can be changed after an upload.
        /// </summary>
        public OzGPC_PictureFileUpload(bool changeable = false)
            : this()
        {
            // Changeable is set after the parameterless constructor has already built the
            // uploader.
            Changeable = changeable;
        }

        public OzGPC_PictureFileUpload()
        {
            Init();
        }

        public OzGPC_PictureFileUpload(string absolutePath)
            : base(absolutePath)
        {
            Init();
        }

        private void Init()
        {
            Uploader = new OzGPC_FileUpload("", "Uploads");
            Uploader.Extension = "image/*";
            Uploader.UploadButton.Visibility = OzVisibility.Visible;
            Uploader.Visibility = OzVisibility.Visible;
            Uploader.JS.Script.InitScript(OzScriptType.OnChange);
            // Picking a file clicks the upload button on the client at once, so no separate upload
            // step is needed.
            Uploader.JS.Script.OnChange.Function = new OzJSFunction(Uploader.UploadButton.ID + ".click(); ");
            Uploader.OnFileUploaded += Uploader_OnFileUploaded;
            Add(Uploader);
        }

        private void Uploader_OnFileUploaded(object sender, FileUploadEventArgs e)
        {
            AbsolutePath = e.Path;
            _lastUploadedPath = e.Path;
        }

        public override void Dispose()
        {
            if (IsDisposed) { return; }

            lock (SYNC)
            {
                if (IsDisposed) { return; }
                if (Uploader != null)
                {
                    // Only the event is detached; the uploader itself is disposed along with the
                    // base control's children.
                    Uploader.OnFileUploaded -= Uploader_OnFileUploaded;
                }
                base.Dispose();
            }
        }
    }
}
