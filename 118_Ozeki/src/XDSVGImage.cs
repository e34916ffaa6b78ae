/*
 * Describes an image shape by a source string, a position and an integer width and height, all
 * fixed by the constructor through private setters. It reports "Image" as its ShapeName and adds
 * no other behavior of its own.
 */
namespace Ozeki
{
    public class XDSVGImage : XDBase
    {
        public string Src { get; private set; }
        public XDPoint Position { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        public XDSVGImage(string src, XDPoint position, int width, int height)
        {
            this.Src = src;
            this.Position = position;
            this.Width = width;
            this.Height = height;
        }

        public override string ShapeName
        {
            get
            {
                return "Image";
            }
        }
    }
}
