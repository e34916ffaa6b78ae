/*
 * Puts a file grid for one source together with a hidden drag-and-drop uploader whose target is
 * the source's DragAndDropPath. On load, a client script links this element, the uploader and the
 * drop CSS class. When a file arrives, the upload handler either asks a directory source to
 * download the path or refreshes the source's items.
 */
namespace Ozeki {
    using Ozeki.Ext.FileManagerLib;
    using Ozeki.OzScriptLib;
    using Ozeki.WebGUI;

    public class OzGPC_FileGridWithUpload : OzGPC_List {
        private OzGPC_FileManager_FileUploadDragNDrop _fileUploader;

        private OzFM _fm;

        public OzGPC_FileGridWithUpload(Page_FileManager_Home home, OzFM source) {
            ItemDistance = "0";
            _fm = source;
            CSS.Box.Width = "100%";
            CSS.Box.Height = "100%";
            CSSUpdate();
            Add<OzGPC_FileGrid>(new OzGPC_FileGrid(home, source));
            InitFileUploader();
        }

        private void InitFileUploader() {
            // With no source there is no upload target, so the grid is shown without
            // drag-and-drop.
            if (_fm == null) {
                return;
            }

            _fileUploader = new OzGPC_FileManager_FileUploadDragNDrop("", _fm.DragAndDropPath);
            _fileUploader.Uploader.OnFileUploaded += Uploader_OnFileUploaded;
            // Starts hidden. The uploader's own change script calls ShowFileUploader to reveal it.
            _fileUploader.CSS.Box.Display = BoxDisplay.None;
            _fileUploader.CSSUpdate();
            Add<OzGPC_FileManager_FileUploadDragNDrop>(_fileUploader);
            // OnLoad is assigned, not appended, so any earlier load script on this list is
            // replaced. The call passes this element's ID, the uploader's ID and the drop class to
            // InitFileUploadDrop.
            OnLoad = $"InitFileUploadDrop('{this.ID}', '{_fileUploader.Uploader.ID}', '{OzGPC_FileManager_FileUploadDragNDrop.FileManagerDragNDropClass}');";
        }

        private void Uploader_OnFileUploaded(object sender, FileUploadEventArgs e) {
            if (_fm == null) {
                return;
            }

            // A directory source is asked to download the uploaded path. Any other source just
            // reloads its items.
            if (_fm is IOzFMDir fmd) {
                fmd.FileDownload(e.Path, true);
            } else {
                _fm.RefreshItems();
            }
        }

        /// <summary>
        /// IsDisposed is checked twice: the first check skips the lock, and the check inside the
        /// lock stops two callers from both unsubscribing and disposing.
        /// </summary>
        public override void Dispose() {
            if (IsDisposed) {
                return;
            }

            lock (SYNC) {
                if (IsDisposed) {
                    return;
                }

                if (_fileUploader != null) {
                    if (_fileUploader.Uploader != null) {
                        // The handler is removed before the uploader is disposed, so the uploader
                        // no longer refers back to this grid.
                        _fileUploader.Uploader.OnFileUploaded -= Uploader_OnFileUploaded;
                    }

                    _fileUploader.Dispose();
                    _fileUploader = null;
                }

                base.Dispose();
            }
        }
    }
}
