/*
 * Orders XDPoint values by delegating to each point's own CompareTo, so they can be sorted.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class PointComparer : IComparer<XDPoint>
    {
        public int Compare(XDPoint x, XDPoint y)
        {
            return x.CompareTo(y);
        }
    }
}
