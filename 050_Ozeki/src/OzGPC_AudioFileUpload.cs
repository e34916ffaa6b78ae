/*
 * Adds a drag-and-drop upload box to the audio file input, limited to audio files unless another
 * filter is given. A finished upload sets AbsolutePath, which deletes the previous file and
 * refreshes the player and name. Dispose detaches the upload handler before disposing the box,
 * then lets the base dispose its own children.
 */
using Ozeki.Data;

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
        // When a file is chosen, the change script clicks the upload button, so the upload starts
        // without a separate click.
        FileManager.JS.Script.InitScript(OzScriptType.OnChange);
        FileManager.JS.Script.OnChange.Function = new OzJSFunction(
            FileManager.Uploader.UploadButton.ID + ".click(); ");
        // On submit, the page clears the file input's value on the client.
        FileManager.CustomData = "data-onsubmit=\"ClearFileInputValue('"
                                    + FileManager.Uploader.ID + "');\"";
        FileManager.Uploader.OnFileUploaded += Uploader_OnFileUploaded;
        FileManager.CSS.Box.MaxHeight = "80px";
        FileManager.CSSUpdate();
        Add(FileManager);
    }

    public OzGPC_AudioFileUpload(string extension)
        : this()
    {
        FileManager.Uploader.Extension = extension;
    }


    private void Uploader_OnFileUploaded(object sender,FileUploadEventArgs e)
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
