/*
 * Extends the audio file input with a drag-and-drop uploader. Choosing a file clicks the upload
 * button through script. Each finished upload becomes the new AbsolutePath, and the base setter
 * then deletes the previously held file.
 */
namespace Ozeki
{
    public class OzGPC_AudioFileUpload : OzGPC_AudioFileInput
    {
        public OzGPC_FileUploadDragNDrop FileManager { get; private set; }

        public OzGPC_AudioFileUpload()
        {
            FileManager = new OzGPC_FileUploadDragNDrop();
            FileManager.Uploader.Extension = "audio/*";
            FileManager.Uploader.UploadButton.Visibility = OzVisibility.Visible;

            FileManager.JS.Script.InitScript(OzScriptType.others, null);
            // Selecting a file starts the upload at once, by clicking the upload button on the
            // client.
            FileManager.JS.Script.OnChange.Function = new OzJSFunction(FileManager.Uploader.UploadButton.ID + ".click(); ");

            FileManager.CustomData = "data-onsubmit=\"ClearFileInputValue('" + FileManager.Uploader.ID + "');\"";

            FileManager.Uploader.OnFileUploaded += Uploader_OnFileUploaded;
            FileManager.CSS.Box.MaxHeight = "80px";
            FileManager.CSSUpdate();

            Add<OzGPC_FileUploadDragNDrop>(FileManager);
        }
        /// <param name="extension">e.g. "image/*" for all images. If you want to upload e.g. only pngs, you have to write: "image/png"</param>
        public OzGPC_AudioFileUpload(string extension)
            : this()
        {
            FileManager.Uploader.Extension = extension;
        }

        void Uploader_OnFileUploaded(object sender, FileUploadEventArgs e)
        {
            AbsolutePath = e.Path;
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                if (FileManager != null)
                {
                    // The handler is removed before disposal, so the uploader no longer references
                    // this control.
                    if (FileManager.Uploader != null)
                        FileManager.Uploader.OnFileUploaded -= Uploader_OnFileUploaded;
                    FileManager.Dispose();
                    FileManager = null;
                }

                base.Dispose();
            }
        }
    }
}
