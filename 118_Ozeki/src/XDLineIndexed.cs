/*
 * Pairs a line with integer indices for its A and B endpoints, where the A and B fields are
 * indices, not points. SetIndex and GetIndex choose the slot by comparing the given point with l.A
 * or l.B using ==. ConvertToIndexed on XDLine creates it with both indices at 0.
 */
namespace Ozeki
{
    public class XDLineIndexed : XDIndexedShape
    {
        public int A;
        public int B;
        public XDLine l;

        public XDLineIndexed(XDLine standardLine, int aindex, int bindex)
        {
            l = standardLine;
            A = aindex;
            B = bindex;
            base.shape = standardLine;
        }

        /// <summary>
        /// Both checks run, so a point equal to both endpoints sets both indices, and a point equal
        /// to neither changes nothing.
        /// </summary>
        public override void SetIndex(XDPoint p, int index)
        {
            if (p == l.A)
            {
                A = index;
            }
            if (p == l.B)
            {
                B = index;
            }
        }

        /// <summary>
        /// Any point that is not equal to l.A returns B's index.
        /// </summary>
        public override int GetIndex(XDPoint p)
        {
            if (p == l.A)
            {
                return A;
            }
            else return B;
        }

        /// <summary>
        /// The copy holds a forked line with its own cloned endpoints and the same two indices.
        /// </summary>
        public override object Clone()
        {
            XDLineIndexed _lindexed = new XDLineIndexed(l.Fork(), A, B);

            return _lindexed;
        }

        public XDLineIndexed Fork()
        {
            return (XDLineIndexed)this.Clone();
        }
    }
}
