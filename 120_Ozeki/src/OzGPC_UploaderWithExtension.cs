using System.IO;

namespace Ozeki
{
    /// <summary>
    /// A file upload accepting the given extensions (for example ".pfx, .p12"; empty accepts
    /// any) into a directory. FilePath is the file uploaded last; with keepOnlyLast the file
    /// uploaded before it is deleted.
    /// </summary>
    public class OzGPC_UploaderWithExtension : OzGPC_FileUpload
    {
        private readonly bool _keepOnlyLast;

        public string FilePath { get; private set; }

        // Forms make the uploader by reflection with their one InitParameter (the extensions),
        // which finds no constructor with optional parameters.
        public OzGPC_UploaderWithExtension(string extensions) : this(extensions, "Uploads") { }

        public OzGPC_UploaderWithExtension(string extensions, string dir = "Uploads", bool keepOnlyLast = false) : base("file", dir)
        {
            _keepOnlyLast = keepOnlyLast;
            if (!string.IsNullOrEmpty(extensions))
                Extension = extensions;
            OnFileUploaded += uploader_OnFileUploaded;
        }

        /// <summary>
        /// In a form the file input posts its chosen file's name; the value is the file uploaded
        /// last (its full path), empty while none has been uploaded.
        /// </summary>
        public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            to = FilePath ?? string.Empty;
            return true;
        }

        private void uploader_OnFileUploaded(object sender, FileUploadEventArgs e)
        {
            string previous = FilePath;
            FilePath = e.Path;
            if (_keepOnlyLast && !string.IsNullOrEmpty(previous) && previous != e.Path && File.Exists(previous))
            {
                try { File.Delete(previous); }
                catch (IOException) { }
                catch (System.UnauthorizedAccessException) { }
            }
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            OnFileUploaded -= uploader_OnFileUploaded;
            base.Dispose();
        }
    }
}
