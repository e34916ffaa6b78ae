/*
 * Two picture-input controls. OzGPC_ImagePreview restyles the drag-and-drop upload for images.
 * OzGPC_PictureFileInput stacks that preview above a read-only box showing the file name. A
 * finished upload sets AbsolutePath, whose setter refreshes the preview and the name box. When a
 * different path replaces a file this control uploaded, the setter deletes that file;
 * _lastUploadedPath records it. TryParse returns AbsolutePath for a non-empty posted value, and
 * Dispose detaches the upload handler before disposing the parts.
 */
using System;
using System.IO;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// A GPC for selecting a picture file with a preview feature and a text box showing the filename.
    /// </summary>
    public class OzGPC_ImagePreview: OzGPC_FileUploadDragNDrop
    {
        /// <summary>
        /// Reads and writes the preview image's source, so setting it replaces the placeholder
        /// picture.
        /// </summary>
        public string Src
        {
            get => Image.Src;
            set => Image.Src = value;
        }
        public OzGPC_ImagePreview()
        {
            // The picker accepts only image MIME types and the progress container is hidden. The
            // image is fixed at 300 px wide with its max-width removed.
            Uploader.Class = "ozpreviewimagedragdrop";
            Uploader.Extension = "image/*";
            FileBox.CSS.Box.MaxHeight = OzWidth.Percent(100);
            FileBox.CSSUpdate();

            Image.CSS.Box.Width = OzWidth.Pixel(300); 
            Image.CSS.Box.RemoveCSS(BoxPropertiesEnum.MaxWidth);
            Image.CSS.Box.Height = OzWidth.Percent(100);
            Image.CSSUpdate();
            Image.Src = "add_image_drag_n_drop.png";

            FileProgressContainer.CSS.Box.Display = BoxDisplay.None;
            FileProgressContainer.CSSUpdate();
        }
    }

    /// <summary>
    /// A GPC for selecting a picture file with a preview feature and a text box showing the filename.
    /// </summary>
    public class OzGPC_PictureFileInput : OzGPC_List, IInput<string>
    {   
        public OzGPC_ImagePreview Preview { get; private set; }
        public OzGPC_TextBox FileNameBox { get; private set; }
        public const string default_image = "add_image.svg";

        /// <summary>
        /// The file most recently uploaded through this control. SetAbsolutePath clears it whenever
        /// a non-empty path is applied, and the upload handler then sets it again. It marks the
        /// only file SetAbsolutePath may delete.
        /// </summary>
        protected string _lastUploadedPath;
        string _absolutePath;

        /// <summary>
        /// Absolute path of the uploaded file.
        /// </summary>
        public virtual string AbsolutePath {
            get => _absolutePath;
            set => SetAbsolutePath(value);
        }

        protected virtual void SetAbsolutePath(string value)
        {
            // The old upload is deleted only when both paths are non-empty and differ, ignoring
            // case. Setting the same path again returns early without refreshing anything. A
            // failed delete is logged as a warning, and the new path is still applied.
            if (!string.IsNullOrEmpty(_lastUploadedPath) && !string.IsNullOrEmpty(value))
            {
                if(_lastUploadedPath.Equals(value, StringComparison.InvariantCultureIgnoreCase))
                    return;
                try
                {
                    ZenbeNex.DeleteFile(_lastUploadedPath);
                }
                catch (Exception e)
                {
                    OzLogger.Log(ZenbeNex.LogSourceFileManager, LogLevel.Warning,
                        "Could not delete old file " + _absolutePath + "." + e.Message);
                }
            }

            _absolutePath = value;
            // An empty or null value only clears the stored path; the preview, the name box and
            // _lastUploadedPath keep their state.
            if (!string.IsNullOrEmpty(value))
            {
                _lastUploadedPath = null;

                // A rooted path becomes a path relative to the data directory, with the platform
                // separator put in front, for the preview. The relative URI uses '/' and is
                // unescaped, so "%20" becomes a space. A path that is not rooted is used as the
                // preview source unchanged.
                if (Path.IsPathRooted(_absolutePath))
                {
                    var fileUri = new Uri(ZenbeNex.DataDir + Path.DirectorySeparatorChar);
                    var filePathUri = new Uri(_absolutePath);
                    RelativePath = Path.DirectorySeparatorChar +
                                   Uri.UnescapeDataString(fileUri.MakeRelativeUri(filePathUri).ToString());
                    Preview.Src = RelativePath;
                }
                else
                    Preview.Src = _absolutePath;

                Preview.Refresh();

                FileNameBox.Value = Path.GetFileName(_absolutePath);
                FileNameBox.Refresh();
            }
        }

        /// <summary>
        /// Relative path of the uploaded file.
        /// </summary>
        public string RelativePath { get; set; }


        /// <summary>
        /// Name of the input.
        /// </summary>
        public string Name
        {
            get => FileNameBox.Name;
            set => FileNameBox.Name = value;
        }

        /// <summary>
        /// The value of the input.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Raised when the input is changed.
        /// </summary>
        public event EventHandler<OzAjaxUpdateArgs_WithItemT<string>> OnInputValueChanged;

        /// <summary>
        /// Call the <see cref="OnInputValueChanged"/> function
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="arg">Arguments</param>
        protected void CallOnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<string> arg)
        {
            OnInputValueChanged.Raise(this, arg);
        }

        public virtual void SetValue(object value)
        {
            if (value is string s)
                AbsolutePath = s;
        }

        /// <summary>
        /// A non-empty posted value is replaced by the stored AbsolutePath, because the text box
        /// shows only the file name. An empty or null value is passed through. Both branches report
        /// success.
        /// </summary>
        public virtual bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            if (!string.IsNullOrEmpty(from))
            {
                to = AbsolutePath;
                return true;
            }
            else
            {
                to = from;
                return true;
            }
        }

        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;
                if (Preview != null)
                {
                    // The handler is detached first, so an upload that finishes during disposal
                    // cannot set the path on disposed parts.
                    Preview.Uploader.OnFileUploaded -= Uploader_OnFileUploaded;
                    Preview.Dispose();
                    Preview = null;
                }

                if (FileNameBox != null)
                {
                    FileNameBox.Dispose();
                    FileNameBox = null;
                }

                base.Dispose();
            }
        }

        public OzGPC_PictureFileInput()
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = OzPixel.Format(5);
            CSS.Box.Display = BoxDisplay.Inline_Block;
            CSS.Box.Width = "300px";
            CSSUpdate();

            FileNameBox = new OzGPC_TextBox();
            FileNameBox.CSS.Box.MarginBottom=OzPixel.Format(5);
            // Disabled because it only displays the file name taken from AbsolutePath.
            FileNameBox.Enabled = false;

            Preview = new OzGPC_ImagePreview();

            Preview.CSS.Box.MaxWidth = "300px";
            Preview.CSS.Basic.BoxSizing = BasicUIBoxSizing.BorderBox;
            Preview.CSSUpdate();

            Preview.Uploader.OnFileUploaded += Uploader_OnFileUploaded;

            Add(Preview);
            Add(FileNameBox,OzWidth.Percent(100),OzWidth.Auto);
        }

        /// <summary>
        /// AbsolutePath must be set before _lastUploadedPath. The setter clears _lastUploadedPath;
        /// if that field already held e.Path, the setter would see an equal path and return without
        /// refreshing the preview.
        /// </summary>
        private void Uploader_OnFileUploaded(object sender, FileUploadEventArgs e)
        {
            AbsolutePath = e.Path;
            _lastUploadedPath = e.Path;
        }

        public OzGPC_PictureFileInput(string absolutePath) : this()
        {
            AbsolutePath = absolutePath;
        }

        public OzGPC_PictureFileInput(bool displayTextBox, params string[] placetoupload) : this()
        {
            if(!displayTextBox)
                FileNameBox.Visibility = OzVisibility.Hidden;

            // With no segments the combined path is empty, and the uploader keeps its own upload
            // folder.
            string uploadToAppend = Path.Combine(placetoupload);
            if (!string.IsNullOrEmpty(uploadToAppend))
                Preview.Uploader.PlaceToUpload = uploadToAppend;
        }
    }
}
