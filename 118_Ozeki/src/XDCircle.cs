/*
 * Represents a circle by a center point and one point on its edge, so the radius is never stored
 * and is read from the distance between the two. Every constructor funnels into the three-argument
 * one, and the numeric forms build the edge point to the right of the center. Clone rebuilds the
 * circle from cloned points and keeps the color. ConvertToIndexed wraps the circle in an
 * XDCircleIndexed.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class XDCircle : XDBase
    {
        public XDPoint Center;

        public XDPoint PointOnCircle;

        /// <summary>
        /// Radius is computed from the current Center and PointOnCircle on each read.
        /// </summary>
        public double R
        {
            get
            {
                return this.Center.DistanceFrom(this.PointOnCircle);
            }
        }

        /// <summary>
        /// Lists Center first and PointOnCircle second.
        /// </summary>
        public override List<XDPoint> GetPoints()
        {
            return new List<XDPoint>() { Center, PointOnCircle };
        }

        /// <summary>
        /// Places the edge point R to the right of the center, so X=1, Y=2, R=3 gives a center of
        /// (1,2) and an edge point of (4,2). The default color comes from XDDefaultColor.
        /// </summary>
        public XDCircle(double X, double Y, double R) : this(new XDPoint(X, Y), new XDPoint(X + R, Y), XDDefaultColor.color())
        {
        }

        public XDCircle(double X, double Y, double R, OzColor color) : this(new XDPoint(X, Y), new XDPoint(X + R, Y), color)
        {
        }

        public XDCircle(XDPoint center, XDPoint anyPointOnCircle) : this(center, anyPointOnCircle, XDDefaultColor.color())
        {
        }

        public XDCircle(XDPoint center, XDPoint anyPointOnCircle, OzColor color)
        {
            this.PointOnCircle = anyPointOnCircle;
            this.Center = center;
            base.Color = color;
        }

        public override string ShapeName
        {
            get
            {
                return "Circle";
            }
        }

        #region Clonable

        /// <summary>
        /// Copies both points and the color.
        /// </summary>
        public object Clone()
        {
            XDPoint center = (XDPoint)this.Center.Clone();
            XDPoint pointOnCircle = (XDPoint)this.PointOnCircle.Clone();
            XDCircle circle = new XDCircle(center, pointOnCircle, base.Color);

            return circle;
        }

        /// <summary>
        /// Fork is the typed form of Clone.
        /// </summary>
        public XDCircle Fork()
        {
            return (XDCircle)this.Clone();
        }

        #endregion Clonable

        #region Indexed

        /// <summary>
        /// Both point indices start at 0 until SetIndex assigns them.
        /// </summary>
        public override XDIndexedShape ConvertToIndexed()
        {
            return new XDCircleIndexed(this, 0, 0);
        }

        #endregion Indexed
    }
}
