/*
 * Pairs one XDPoint with a single integer index, which starts at -1 unless the constructor sets
 * it. SetIndex and GetIndex ignore their point argument and read or write that one index. Clone
 * forks the point and keeps the current index.
 */
namespace Ozeki
{
    public class XDPointIndexed : XDIndexedShape
    {
        public int PointIndex = -1;
        
        public XDPoint p;
        
        public XDPointIndexed(XDPoint standardPoint, int pointindex)
        {
            p = standardPoint;
            PointIndex = pointindex;
        }

        public override void SetIndex(XDPoint point, int index)
        {
            PointIndex = index;
        }

        public override int GetIndex(XDPoint point)
        {
            return PointIndex;
        }

        public override object Clone()
        {
            return new XDPointIndexed(p.Fork(), PointIndex);
        }

        public XDPointIndexed Fork()
        {
            return (XDPointIndexed) Clone();
        }
    }
}
