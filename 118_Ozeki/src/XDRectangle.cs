using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Four corners A, B, C, D in order around the edge; Width is the side AB, Height the side BC.
    /// </summary>
    public class XDRectangle : XDBase
    {
        public XDPoint A;
        public XDPoint B;
        public XDPoint C;
        public XDPoint D;

        public XDRectangle(XDPoint a, XDPoint b, XDPoint c, XDPoint d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        /// <summary>
        /// Axis-aligned rectangle from the opposite corners (x1, y1) and (x2, y2).
        /// </summary>
        public XDRectangle(double x1, double y1, double x2, double y2, OzColor color)
            : this(new XDPoint(x1, y1), new XDPoint(x2, y1), new XDPoint(x2, y2), new XDPoint(x1, y2))
        {
            Color = color;
        }

        public XDRectangle(double x1, double y1, double x2, double y2) : this(x1, y1, x2, y2, XDDefaultColor.color())
        {
        }

        public double Width
        {
            get { return A.DistanceFrom(B); }
        }

        public double Height
        {
            get { return B.DistanceFrom(C); }
        }

        public override string ShapeName
        {
            get { return "Rectangle"; }
        }

        public override List<XDPoint> GetPoints()
        {
            return new List<XDPoint>() { A, B, C, D };
        }

        /// <summary>
        /// The two triangles ABC and ACD, keeping the corner order.
        /// </summary>
        public List<XDTriangleFace> ToTriangles()
        {
            return new List<XDTriangleFace>() { new XDTriangleFace(A, B, C), new XDTriangleFace(A, C, D) };
        }

        public override object Clone()
        {
            return new XDRectangle(A.Fork(), B.Fork(), C.Fork(), D.Fork()) { Color = Color };
        }
    }
}
