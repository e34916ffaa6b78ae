/*
 * Wraps the image and object-fit keys of a shared CSSGenerator. Three properties pass their text
 * through unchanged. Rendering and ObjectFit convert between enum members and attribute-name text.
 */
using System.Collections.Generic;


namespace Ozeki
{
    public class ImageProperties : CSSProperties<ImagePropertiesEnum>
    {
        public ImageProperties(CSSGenerator css) : base(css) { }

        public string Orientation
        {
            set { CSS.Add("image-orientation", value); }
            get { return CSS.GetProperty("image-orientation"); }
        }

        /// <summary>
        /// Stores value.Get() as the CSS text. The getter hands the stored text to
        /// OzA_NiceTypeName.GetEnumFromAttributeName and unboxes the result to ImageRendering, so
        /// it does not return null on its own.
        /// </summary>
        public ImageRendering? Rendering
        {
            set { CSS.Add("image-rendering", value.Get()); }
            get { return (ImageRendering)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(ImageRendering), CSS.GetProperty("image-rendering")); }
        }

        public string Resolution
        {
            set { CSS.Add("image-resolution", value); }
            get { return CSS.GetProperty("image-resolution"); }
        }

        /// <summary>
        /// Follows the same enum round trip as Rendering, over the "object-fit" key.
        /// </summary>
        public ObjectFit? ObjectFit
        {
            set { CSS.Add("object-fit", value.Get()); }
            get { return (ObjectFit)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(ObjectFit), CSS.GetProperty("object-fit")); }
        }

        public string ObjectPosition
        {
            set { CSS.Add("object-position", value); }
            get { return CSS.GetProperty("object-position"); }
        }

        /// <summary>
        /// Each of the five handled members clears exactly one key; any other value leaves the
        /// generator unchanged.
        /// </summary>
        public override void RemoveCSS(ImagePropertiesEnum propertyName)
        {
            switch (propertyName)
            {
                case ImagePropertiesEnum.Orientation:
                    CSS.Remove("image-orientation");
                    break;
                case ImagePropertiesEnum.Rendering:
                    CSS.Remove("image-rendering");
                    break;
                case ImagePropertiesEnum.Resolution:
                    CSS.Remove("image-resolution");
                    break;
                case ImagePropertiesEnum.ObjectFit:
                    CSS.Remove("object-fit");
                    break;
                case ImagePropertiesEnum.ObjectPosition:
                    CSS.Remove("object-position");
                    break;
            }
        }
    }
}
