/*
 * Stores a triangle as three indexes into a point list shared with other faces, plus a normal. The
 * constructors that take points resolve each corner through IndexOf, which reuses an existing
 * point or appends a new one. The normal is computed from the corners when none is given. The
 * index fields and the normal carry DataMember attributes.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Triangle stored as indexes into the point list of its object, with its normal N.
    /// </summary>
    public class XDTriangleFaceIndexed : ICloneable
    {
        [System.Runtime.Serialization.DataMember]
        public int A;
        [System.Runtime.Serialization.DataMember]
        public int B;
        [System.Runtime.Serialization.DataMember]
        public int C;
        [System.Runtime.Serialization.DataMember]
        public XDPoint N;

        public XDTriangleFaceIndexed(int a, int b, int c, XDPoint n)
        {
            A = a;
            B = b;
            C = c;
            N = n;
        }

        /// <summary>
        /// Looks the corners up in points, appending any corner not yet there.
        /// </summary>
        public XDTriangleFaceIndexed(XDPoint a, XDPoint b, XDPoint c, List<XDPoint> points)
            : this(a, b, c, (b - a).CrossProduct(c - a).GetNormal(), points)
        {
        }

        public XDTriangleFaceIndexed(XDTriangleFace face, List<XDPoint> points)
            : this(face.A, face.B, face.C, face.N, points)
        {
        }

        /// <summary>
        /// Corners are resolved in the order a, b, c. For example, with an empty list and three
        /// distinct corners the indexes are 0, 1 and 2.
        /// </summary>
        private XDTriangleFaceIndexed(XDPoint a, XDPoint b, XDPoint c, XDPoint n, List<XDPoint> points)
            : this(IndexOf(a, points), IndexOf(b, points), IndexOf(c, points), n)
        {
        }

        private static int IndexOf(XDPoint p, List<XDPoint> points)
        {
            // List.IndexOf uses Equals, which compares only X, Y and Z, so a corner equal in value
            // to a stored point reuses that point's index instead of adding p.
            int i = points.IndexOf(p);
            if (i < 0)
            {
                // An appended corner gets the last index. A later face that shares this corner
                // then finds it and reuses the same number.
                points.Add(p);
                i = points.Count - 1;
            }
            return i;
        }

        public object Clone()
        {
            // The indexes are copied as they are, so the clone still refers to the same point
            // list. A null normal stays null.
            return new XDTriangleFaceIndexed(A, B, C, N == null ? null : N.Fork());
        }
    }
}
