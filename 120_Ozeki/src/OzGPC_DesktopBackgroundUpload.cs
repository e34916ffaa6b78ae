using Ozeki.CameraGUI;

namespace Ozeki
{
    /// <summary>
    /// OzGPC_DesktopBackgroundUpload class represents a custom Ozeki General Purpose Control (OzGPC) for uploading and selecting desktop background images.
    /// 
    /// Extends the OzGPC_PictureFileUpload class, allowing users to upload and select images to be used as desktop backgrounds.
    /// It includes functionality to delete the selected background image and reset to a default image.
    /// </summary>
    public class OzGPC_DesktopBackgroundUpload : OzGPC_PictureFileUpload
    {
        private OzGPC_Button _deleteButton;

        /// <summary>
        /// Parameterless constructor of OzGPC_DesktopBackgroundUpload class.
        /// </summary>
        public OzGPC_DesktopBackgroundUpload()
        {
            // The delete button is added after the base controls, so it appears below the
            // uploader.
            _deleteButton = new OzGPC_Button("Delete background");
            _deleteButton.JS.OnClick += JS_OnClick;
            Add(_deleteButton);
        }

        private void JS_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // The path is cleared to an empty string, and the preview is set to the default image
            // explicitly.
            AbsolutePath = string.Empty;
            Preview.Src = default_image;
            FileNameBox.Value = string.Empty;
            Preview.Refresh();
            FileNameBox.Refresh();
        }

        public override void Dispose()
        {
            if (IsDisposed) { return; }
            // Unlike the other controls, base.Dispose runs outside the lock, after the button has
            // been released.
            lock (SYNC)
            {
                if (IsDisposed) { return; }
                if (_deleteButton != null)
                {
                    _deleteButton.JS.OnClick -= JS_OnClick;
                    _deleteButton.Dispose();
                    _deleteButton = null;
                }
            }
            base.Dispose();
        }
    }
}
