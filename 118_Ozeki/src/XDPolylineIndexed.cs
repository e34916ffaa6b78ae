/*
 * Maps each point of an XDPolyline to an integer index, starting from its position in the
 * polyline's point list. Callers can read or overwrite those indices, and SetIndex adds any point
 * not yet mapped.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class XDPolylineIndexed : XDIndexedShape
    {
        public List<int> P => new List<int>(Points.Values);
        
        private readonly XDPolyline S;

        public Dictionary<XDPoint, int> Points = new Dictionary<XDPoint, int>();
        
        public XDPolylineIndexed(XDPolyline s)
        {
            S = s;
            int i = 0;
            foreach (XDPoint p in s.Points)
            {
                // A point equal to one already added makes Dictionary.Add throw, so the points
                // must be distinct.
                Points.Add(p, i++);
            }

            shape = s;
        }

        public override void SetIndex(XDPoint point, int index)
        {
            if (Points.ContainsKey(point))
            {
                Points[point] = index;
                return;
            }
            Points.Add(point, index);
        }

        public override int GetIndex(XDPoint point)
        {
            return Points[point];
        }
        
        public override object Clone()
        {
            // The clone is rebuilt from the forked polyline, so indices changed by SetIndex
            // restart at 0, 1, 2 and so on.
            return new XDPolylineIndexed(S.Fork());
        }

        public XDPolylineIndexed Fork()
        {
            return (XDPolylineIndexed) Clone();
        }
    }
}
