/*
 * Models a segment between points A and B with a width and an optional custom shape name. Every
 * constructor subscribes to both endpoints' OnPointUpdated events, so moving either endpoint
 * raises the line's OnChanged. The geometry helpers work on copies: MoveTo, RotateAround and
 * Normal each return a new line and leave this one untouched. The angle helpers reduce lines to
 * the direction vectors that Normal produces and then compare those.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class XDLine : XDBase
    {
        public XDPoint A;

        public XDPoint B;

        /// <summary>
        /// Every constructor sets this to 1, and Clone does not copy it.
        /// </summary>
        public int Width;

        /// <summary>
        /// When null or empty, ShapeName falls back to "Line".
        /// </summary>
        private string _shapeName;

        public event EventHandler OnChanged;

        #region Events

        /// <summary>
        /// Both endpoint handlers route here, so a change to either point is reported with this
        /// line as the sender.
        /// </summary>
        public void CallOnChanged()
        {
            OnChanged.Raise(this, new EventArgs(), null);
        }

        private void B_OnPointUpdated(object sender, EventArgs e)
        {
            CallOnChanged();
        }

        private void A_OnPointUpdated(object sender, EventArgs e)
        {
            CallOnChanged();
        }

        #endregion Events

        #region Misc

        public override string ToString()
        {
            return A.ToString() + '-' + B.ToString();
        }

        /// <summary>
        /// Takes the direction of bline from its Normal and hands it to AngleFromVector.
        /// </summary>
        public OzRotation AngleFrom(XDLine bline)
        {
            var norm = bline.Normal().B;
            return AngleFromVector(norm);
        }

        /// <summary>
        /// Takes Math.Acos of the dot product of the two GetNormal results. When these are unit
        /// vectors, the result is the angle between the directions, from 0 to π: (1,0,0) against
        /// (0,3,0) normalized to (0,1,0) gives Acos(0) = π/2. Math.Acos returns NaN for inputs
        /// outside [-1, 1].
        /// </summary>
        public OzRotation AngleFromVector(XDPoint b)
        {
            var a = Normal().B;

            b = b.GetNormal();

            return OzRotation.Radian(Math.Acos(a.X * b.X + a.Y * b.Y + a.Z * b.Z));
        }

        /// <summary>
        /// MoveToOrigo shifts both ends by the same amount, so the direction compared against the
        /// axis is unchanged.
        /// </summary>
        public OzRotation AngleFromXAxis
        {
            get { return MoveToOrigo().AngleFrom(NormalX); }
        }

        public OzRotation AngleFromYAxis
        {
            get { return MoveToOrigo().AngleFrom(NormalY); }
        }

        public OzRotation AngleFromZAxis
        {
            get { return MoveToOrigo().AngleFrom(NormalZ); }
        }

        /// <summary>
        /// Takes the absolute normalized dot product of the plane's normal with the line's
        /// direction and applies Asin to it. This gives the angle between the line and the plane
        /// itself: a line parallel to the normal gives a ratio of 1, which is π/2, and a line lying
        /// in the plane gives 0.
        /// </summary>
        public OzRotation AngleFromPlain(XDPlain p)
        {
            var a = p.NormalVector;
            var b = Normal().B;
            var angle = Math.Abs(a.X * b.X + a.Y * b.Y + a.Z * b.Z) / (a.VectorLength * b.VectorLength);

            return OzRotation.Radian(Math.Asin(angle));
        }

        #endregion Misc

        #region Constructor

        /// <summary>
        /// Builds the line from a fork of l, so it gets cloned endpoints, while Width is reset to 1
        /// and the shape name is not carried over.
        /// </summary>
        public XDLine(XDLine l)
        {
            XDLine l2 = l.Fork();

            this.A = l2.A;
            this.B = l2.B;
            this.Width = 1;

            A.OnPointUpdated += A_OnPointUpdated;
            B.OnPointUpdated += B_OnPointUpdated;
        }

        public XDLine(XDPoint a, XDPoint b)
        {
            this.A = a;
            this.B = b;
            this.Width = 1;

            A.OnPointUpdated += A_OnPointUpdated;
            B.OnPointUpdated += B_OnPointUpdated;
        }

        public XDLine(double XA, double YA, double XB, double YB)
        {
            this.A = new XDPoint(XA, YA);
            this.B = new XDPoint(XB, YB);
            this.Width = 1;

            A.OnPointUpdated += A_OnPointUpdated;
            B.OnPointUpdated += B_OnPointUpdated;
        }

        public static XDLine _(XDPoint a, XDPoint b)
        {
            return new XDLine(a, b);
        }

        /// <summary>
        /// A starts as a new point at (0,0,0).
        /// </summary>
        public XDLine(XDPoint b)
        {
            this.A = new XDPoint(0, 0, 0);
            this.B = b;
            this.Width = 1;

            A.OnPointUpdated += A_OnPointUpdated;
            B.OnPointUpdated += B_OnPointUpdated;
        }

        #endregion Constructor

        #region Standards

        /// <summary>
        /// Each read builds a new unit segment, so changing the result does not affect later reads.
        /// </summary>
        public static XDLine NormalX
        {
            get { return new XDLine(new XDPoint(0, 0, 0), new XDPoint(1, 0, 0)); }
        }

        public static XDLine NormalY
        {
            get { return new XDLine(new XDPoint(0, 0, 0), new XDPoint(0, 1, 0)); }
        }

        public static XDLine NormalZ
        {
            get { return new XDLine(new XDPoint(0, 0, 0), new XDPoint(0, 0, 1)); }
        }

        public static XDLine FromOrigoTo(XDPoint x)
        {
            return new XDLine(XDPoint.Origo, x);
        }

        #endregion Standards

        #region Clonable

        /// <summary>
        /// Only the endpoints are cloned; the copy's Width is 1 and it has no custom shape name.
        /// </summary>
        public object Clone()
        {
            XDPoint a = (XDPoint)this.A.Clone();
            XDPoint b = (XDPoint)this.B.Clone();
            XDLine l = new XDLine(a, b);

            return l;
        }

        public XDLine Fork()
        {
            return (XDLine)this.Clone();
        }

        #endregion Clonable

        #region Points

        public override List<XDPoint> GetPoints()
        {
            return new List<XDPoint>() { A, B };
        }

        #endregion Points

        #region Shape Name

        public override string ShapeName
        {
            get
            {
                if (String.IsNullOrEmpty(_shapeName))
                {
                    return "Line";
                }
                else
                    return _shapeName;
            }
            set
            {
                _shapeName = value;
            }
        }

        #endregion Shape Name

        #region Indexed

        public override XDIndexedShape ConvertToIndexed()
        {
            return new XDLineIndexed(this, 0, 0);
        }

        /// <summary>
        /// Adds the clone's endpoints to a temporary XDObject and rotates that object by teta about
        /// axis. The clone is returned, and this line is left as it was.
        /// </summary>
        public XDLine RotateAround(XDLine axis, OzRotation teta)
        {
            XDLine clone = (XDLine)this.Clone();

            XDObject o = new XDObject();
            o.AddPoint(clone.A);
            o.AddPoint(clone.B);
            o.Rotate(axis, teta);

            return clone;
        }

        /// <summary>
        /// For each axis of p, shifts both endpoints of the clone by the offset from A to p, so A
        /// lands on p and B keeps its offset. For example, A(1,1) and B(3,2) moved to (0,0) give
        /// A(0,0) and B(2,1). Axes that p does not list are left alone.
        /// </summary>
        public XDLine MoveTo(XDPoint p)
        {
            XDLine clone = (XDLine)this.Clone();

            foreach (var item in p.Axes)
            {
                var d = (p.Get(item) - clone.A.Get(item));

                clone.A.Set(item, clone.A.Get(item) + d);
                clone.B.Set(item, clone.B.Get(item) + d);
            }
            return clone;
        }

        public XDLine MoveToOrigo()
        {
            return MoveTo(XDPoint.Origo);
        }

        /// <summary>
        /// Returns a segment from the origin along B - A after GetNormal. For A(1,1,0) and
        /// B(4,5,0), the difference is (3,4,0), which becomes (0.6,0.8,0) if GetNormal scales it to
        /// unit length.
        /// </summary>
        public XDLine Normal()
        {
            var d = B - A;
            d = d.GetNormal();

            return new XDLine(XDPoint.Origo, d);
        }

        #endregion Indexed
    }
}
