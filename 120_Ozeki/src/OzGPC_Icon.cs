namespace Ozeki
{
    /// <summary>
    /// The icon of a type (its OzA_Icon attribute), optionally with a small image laid over it.
    /// </summary>
    public class OzGPC_Icon : OzGPC_List
    {
        private readonly OzGPC_Image _image;
        private OzGPC_Image _overlay;

        /// <summary>
        /// isType picks the small type icon (Mini16x16) when the attribute has one.
        /// </summary>
        public OzGPC_Icon(System.Type type, bool isType = true)
        {
            AddClass("Icon");
            CSS.Box.Position = BoxPosition.Relative;
            CSSUpdate();

            OzA_Icon attr = type == null ? null : OzReflection.GetCustomAttribute<OzA_Icon>(type);
            string path = attr == null ? "" : (isType && !string.IsNullOrEmpty(attr.Mini16x16) ? attr.Mini16x16 : attr.Name);
            _image = new OzGPC_Image(path ?? "", OzA_NiceTypeName.GetName(type));
            Add(_image);
        }

        /// <summary>
        /// The image showing the icon.
        /// </summary>
        public OzGPC_Image Image => _image;

        /// <summary>
        /// The icon to show when the type's own is not wanted; CreatePath puts it on the image.
        /// </summary>
        public string DefaultIcon { get; set; }

        public void CreatePath()
        {
            _image.Src = DefaultIcon ?? "";
        }

        /// <summary>
        /// Sets the size of the icon in pixels.
        /// </summary>
        public void Resolution(int width, int height = -1)
        {
            if (height < 0)
                height = width;
            _image.CSS.Box.Width = width + "px";
            _image.CSS.Box.Height = height + "px";
            _image.CSSUpdate();
        }

        /// <summary>
        /// Lays an image over the bottom right corner of the icon, replacing an earlier one.
        /// </summary>
        public void OverLay(string imagePath)
        {
            if (_overlay != null)
                Remove(_overlay, true);
            _overlay = new OzGPC_Image(imagePath);
            _overlay.AddClass("IconOverlay");
            _overlay.CSS.Box.Position = BoxPosition.Absolute;
            _overlay.CSS.Box.Right = "0";
            _overlay.CSS.Box.Bottom = "0";
            _overlay.CSSUpdate();
            Add(_overlay);
            Refresh();
        }

        /// <summary>
        /// Takes the laid-over image (OverLay) off the icon.
        /// </summary>
        public void RemoveOverLays()
        {
            if (_overlay == null)
                return;
            Remove(_overlay, true);
            _overlay = null;
        }
    }
}
