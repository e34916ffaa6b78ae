/*
 * Shows a picture placeholder that takes an image pasted with Ctrl+V. A browser script started on
 * load sends the pasted data through a hidden file upload control. The upload event turns the
 * saved file into a root-relative URL held in _downUrl. That URL feeds the download link under the
 * image. TryParse turns it back into a path under the data directory, and SetValue does the
 * reverse when an existing path is loaded. Dispose detaches the upload handler before disposing
 * the children.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace Ozeki
{
    public class OzGPC_PictureClipboard : OzGPC_List, IOzInputCollection, IName
    {

        /// <summary>
        /// Hidden upload control that receives the pasted picture; Dispose sets it to null, and the
        /// upload handler checks for that.
        /// </summary>
        private OzGPC_FileUpload _fileUpload;
        /// <summary>
        /// Container that first shows the paste hint and later the download hyperlink. It is
        /// created even when the link is not shown, so refreshDownloadLink still updates it.
        /// </summary>
        private OzGPC_Container _downloadLink;
        /// <summary>
        /// Root-relative URL of the current picture, such as "/Resources/Uploads/cat.png"; it stays
        /// empty until an upload or SetValue sets it.
        /// </summary>
        private string _downUrl;

        protected override List<OzHtmlHead> HeadElements()
        {
            return new List<OzHtmlHead>
            {
                new OzHtmlHead_CSS("PictureClipboard.css"),
                new OzHtmlHead_Script("PictureClipboard.js"),
                new OzHtmlHead_Script("FileUploadBase.js")
            };
        }

        /// <summary>
        /// Supports clipboard pasting of pictures
        /// </summary>
        public OzGPC_PictureClipboard() : this("Resources\\Uploads", true)
        {
        }


        /// <summary>
        /// Supports clipboard pasting of pictures
        /// </summary>
        /// <param name="showDownloadLink">The download link will show under the image if true.</param>
        public OzGPC_PictureClipboard(bool showDownloadLink) : this("Resources\\Uploads", showDownloadLink)
        {
        }


        /// <param name="uploadDir">Directory to upload the pasted picture</param>
        public OzGPC_PictureClipboard(string uploadDir, bool showDownloadLink = true)
        {
            var image = createImage();
            _fileUpload = createFileUpload(uploadDir);

            _downloadLink = createUploadLabel();

            Add(image);
            Add(_fileUpload);
            if (showDownloadLink)
                Add(_downloadLink);

            ItemDistance = "5px";

            Class = "OzPictureClipboard";

            // The image ID is passed as a quoted string. The upload's input is passed as a bare
            // script identifier made of the upload's ID plus "_input". Both IDs exist only after
            // the children are created above.
            OnLoad = "InitClipboard('" + image.ID + "', " + _fileUpload.ID + "_input);";
        }

        private OzGPC_Container createUploadLabel()
        {
            OzGPC_Container container = new OzGPC_Container();
            container.Content = new OzGPC_Label("Press Ctrl+V to paste your image");
            container.Refresh();
            return container;
        }


        private OzGPC_Image createImage()
        {
            var img = new OzGPC_Image();
            img.AddClass("imageUploader");
            img.Src = "add_image_ctrl_plus_v.png";
            img.CSS.Box.Width = "300px";
            img.CSS.Box.Height = "225px";
            img.CSSUpdate();

            return img;
        }

        private OzGPC_FileUpload createFileUpload(string dir)
        {
            // The upload offers only image MIME types. It is hidden because the paste script
            // drives it, not a visible file picker.
            _fileUpload = new OzGPC_FileUpload("image", dir);
            _fileUpload.Extension = "image/*";
            _fileUpload.OnFileUploaded += fileUpload_OnFileUploaded;

            _fileUpload.CSS.Box.Display = BoxDisplay.None;
            _fileUpload.CSSUpdate();
            return _fileUpload;
        }

        private void fileUpload_OnFileUploaded(object sender, FileUploadEventArgs e)
        {
            if (_fileUpload == null)
                return;

            // Subscribers are notified before the URL and the link are updated.
            CallOnPictureUploaded(sender,e);
        
            // Only the file name part of e.Name is kept. Example on Windows: with PlaceToUpload
            // "Resources\Uploads" and a name ending in "cat.png", the URL becomes
            // "/Resources/Uploads/cat.png".
            var fileName = Path.GetFileName(e.Name);
            _downUrl = "/" + _fileUpload.PlaceToUpload.Replace(System.IO.Path.DirectorySeparatorChar, '/') + "/" +
                       fileName;
            refreshDownloadLink();
        }

        private void refreshDownloadLink()
        {
            // Does nothing once disposed or while no URL is known, so the hint label stays in
            // place.
            if (_downloadLink == null || _downloadLink.IsDisposed)
                return;

            if (string.IsNullOrEmpty(_downUrl))
                return;
           
            var fileName = Path.GetFileName(_downUrl);
            var hyperLink = new OzGPC_Hyperlink(_downUrl, new OzGPC_Label(fileName), OzTargetPage._blank);
            hyperLink.Download = true;

            _downloadLink.Content = hyperLink;
            _downloadLink.Refresh();
        }


        public override void Dispose()
        {
            if (IsDisposed)
                return;

            // The disposed flag is checked again inside the lock, so two concurrent Dispose calls
            // release the children only once.
            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                if (_fileUpload != null)
                {
                    // The handler is detached before disposing, so a late upload event cannot
                    // reach this control after its parts are gone.
                    _fileUpload.OnFileUploaded -= fileUpload_OnFileUploaded;
                    _fileUpload.Dispose();
                    _fileUpload = null;
                }

                if (_downloadLink != null)
                {
                    _downloadLink.Dispose();
                    _downloadLink = null;
                }

                base.Dispose();
            }
        }

        public event EventHandler<FileUploadEventArgs> OnPictureUploaded;

        /// <summary>
        /// Call the <see cref="OnPictureUploaded"/> function
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="arg">Arguments</param>
        protected void CallOnPictureUploaded(object sender, FileUploadEventArgs arg)
        {
            OnPictureUploaded.Raise(this, arg);
        }

        public string Name { get; set; }

        /// <summary>
        /// Turns a stored path into the download URL. A leading data directory prefix is removed,
        /// ignoring case, then leading separators are trimmed and separators become '/'. Example
        /// with DataDir "C:\Data": "C:\Data\Resources\Uploads\cat.png" gives
        /// "/Resources/Uploads/cat.png". Null or empty input leaves the URL unchanged.
        /// </summary>
        public void SetValue(object item, OzPropertyTreeItem ex)
        {
            if (item == null)
                return;
            string s = item.ToString();

            if (string.IsNullOrEmpty(s))
                return;

            if (s.StartsWith(ZenbeNex.DataDir, StringComparison.InvariantCultureIgnoreCase))
                s = s.Substring(ZenbeNex.DataDir.Length, s.Length - ZenbeNex.DataDir.Length);

            _downUrl = "/" + s.TrimStart(Path.DirectorySeparatorChar)
                              .Replace(Path.DirectorySeparatorChar, '/');

            refreshDownloadLink();
        }

        public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
        {
        }

        /// <summary>
        /// Returns the file path of the picture
        /// </summary>
        public bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to,
            List<OzInvalidValue> invalidValues)
        {
            // Reverses SetValue: on Windows, "/Resources/Uploads/cat.png" becomes
            // Path.Combine(DataDir, "Resources\Uploads\cat.png"). When there is no URL the result
            // is null. Both cases report success.
            if (String.IsNullOrEmpty(_downUrl))
            {
                to = null;                
            }
            else
            {
                to = System.IO.Path.Combine(ZenbeNex.DataDir,
                    _downUrl.TrimStart('/').Replace('/', System.IO.Path.DirectorySeparatorChar));
            }

            return true;
        }
    }
}
