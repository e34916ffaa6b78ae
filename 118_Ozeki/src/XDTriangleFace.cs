namespace Ozeki
{
    /// <summary>
    /// Triangle of three points with its normal N.
    /// </summary>
    public class XDTriangleFace
    {
        public XDPoint A;
        public XDPoint B;
        public XDPoint C;
        public XDPoint N;

        public XDTriangleFace(XDPoint a, XDPoint b, XDPoint c, XDPoint n)
        {
            A = a;
            B = b;
            C = c;
            N = n;
        }

        /// <summary>
        /// The normal is the unit vector of (B - A) x (C - A), so counter-clockwise corners face the viewer.
        /// </summary>
        public XDTriangleFace(XDPoint a, XDPoint b, XDPoint c)
            : this(a, b, c, (b - a).CrossProduct(c - a).GetNormal())
        {
        }

        public override string ToString()
        {
            return A + " " + B + " " + C + " N " + N;
        }
    }
}
