/*
 * Holds a closed shape as an ordered list of points that it copies from the caller's sequence.
 * GetPoints gives out that list itself, and Clone forks every point into a new polygon of the same
 * color.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Closed shape through Points in order.
    /// </summary>
    public class XDPolygon : XDBase
    {
        public List<XDPoint> Points { get; private set; }

        public XDPolygon(IEnumerable<XDPoint> points) : this(points, XDDefaultColor.color())
        {
        }

        public XDPolygon(IEnumerable<XDPoint> points, OzColor color)
        {
            // A null sequence gives an empty list; ToList copies the sequence, but the point
            // objects in it are still shared with the caller.
            Points = points == null ? new List<XDPoint>() : points.ToList();
            Color = color;
        }

        public override string ShapeName
        {
            get { return "Polygon"; }
        }

        public override List<XDPoint> GetPoints()
        {
            // This is the live list, so changes made through it change the polygon.
            return Points;
        }

        public override object Clone()
        {
            return new XDPolygon(Points.Select(p => p.Fork()), Color);
        }
    }
}
