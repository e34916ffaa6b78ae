/*
 * When only three corners are given, the fourth is b mirrored across the line XDLine.@_ builds
 * from a and c.
 */
namespace Ozeki
{
    public class XDSquare : XDRectangle
    {
        public XDSquare(XDPoint a, XDPoint b, XDPoint c) : base(a, b, c, b.Mirror(XDLine.@_(a, c)))
        {
        }

        public XDSquare(XDPoint a, XDPoint b, XDPoint c, XDPoint d) : base(a, b, c, d)
        {
        }
    }
}
