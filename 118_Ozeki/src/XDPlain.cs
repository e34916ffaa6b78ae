namespace Ozeki
{
    /// <summary>
    /// A plane given by a point on it and its normal vector.
    /// </summary>
    public class XDPlain
    {
        public XDPoint Point;

        public XDPoint NormalVector;

        public XDPlain(XDPoint point, XDPoint normalVector)
        {
            Point = point;
            NormalVector = normalVector;
        }

        /// <summary>
        /// The plane through three points; the normal follows the right-hand rule p0, p1, p2.
        /// </summary>
        public XDPlain(XDPoint p0, XDPoint p1, XDPoint p2)
            : this(p0, (p1 - p0).CrossProduct(p2 - p0))
        {
        }
    }
}
