/*
 * Holds an open line as an ordered list of points with a pixel width; Add appends to the list.
 * GetPoints gives out the live list, ConvertToIndexed wraps this line in an indexed form, and
 * Clone and Fork make a copy with forked points.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Open line through Points in order, drawn Width pixels wide.
    /// </summary>
    public class XDPolyline : XDBase
    {
        public List<XDPoint> Points { get; private set; }

        public int Width = 1;

        public XDPolyline()
        {
            Points = new List<XDPoint>();
        }

        public XDPolyline(IEnumerable<XDPoint> points)
        {
            // A null sequence gives an empty list. Neither this constructor nor the one above sets
            // Color.
            Points = points == null ? new List<XDPoint>() : points.ToList();
        }

        public void Add(XDPoint p)
        {
            Points.Add(p);
        }

        public override string ShapeName
        {
            get { return "Polyline"; }
        }

        public override List<XDPoint> GetPoints()
        {
            return Points;
        }

        public override XDIndexedShape ConvertToIndexed()
        {
            return new XDPolylineIndexed(this);
        }

        public override object Clone()
        {
            // Copies Width and Color and forks each point, so moving a point in the copy leaves
            // the original alone.
            return new XDPolyline(Points.Select(p => p.Fork())) { Width = Width, Color = Color };
        }

        public XDPolyline Fork()
        {
            return (XDPolyline)Clone();
        }
    }
}
