/*
 * Pairs a circle with integer indices for its center and edge point. SetIndex and GetIndex choose
 * the slot by comparing the given point with the circle's points using ==. The circle field is
 * excluded from JSON, so only the two indices are serialized.
 */
using Newtonsoft.Json;

namespace Ozeki
{
    public class XDCircleIndexed : XDIndexedShape
    {
        public int CenterIndex;

        public int PointIndex;

        [JsonIgnore]
        public XDCircle c;

        public XDCircleIndexed(XDCircle standardCircle, int centerindex, int pointindex)
        {
            this.c = standardCircle;
            this.CenterIndex = centerindex;
            this.PointIndex = pointindex;
            base.shape = standardCircle;
        }

        /// <summary>
        /// The two checks are independent, so a point equal to both Center and PointOnCircle sets
        /// both indices. A point equal to neither changes nothing.
        /// </summary>
        public override void SetIndex(XDPoint p, int index)
        {
            if (p == c.Center)
            {
                CenterIndex = index;
            }
            if (p == c.PointOnCircle)
            {
                PointIndex = index;
            }
        }

        /// <summary>
        /// Any point that is not equal to Center, including one that is not on the circle at all,
        /// returns PointIndex.
        /// </summary>
        public override int GetIndex(XDPoint p)
        {
            if (p == c.Center)
            {
                return CenterIndex;
            }
            else return PointIndex;
        }

        /// <summary>
        /// The copy holds a forked circle rather than the same one, with the same two indices.
        /// </summary>
        public override object Clone()
        {
            XDCircleIndexed _cindexed = new XDCircleIndexed(c.Fork(), this.CenterIndex, this.PointIndex);

            return _cindexed;
        }

        public XDCircleIndexed Fork()
        {
            return (XDCircleIndexed)this.Clone();
        }
    }
}
