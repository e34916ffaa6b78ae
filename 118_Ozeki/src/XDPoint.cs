/*
 * Stores a point as a map from axis to value, so a point only holds the axes that were set.
 * Arithmetic builds new points over the union of both operands' axes and reads a missing axis as
 * 0. Set writes under a lock and then raises OnPointUpdated; the X, Y and Z properties, and Scale,
 * go through Get and Set. Equality, hashing and ordering use only X, Y and Z, so extra axes never
 * affect them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// A point (or vector) stored as axis values; a point made from two coordinates has only X and
    /// Y, and a missing axis reads as 0. Equality and ordering compare X, Y and Z by value.
    /// </summary>
    public class XDPoint : ICloneable, IComparable<XDPoint>
    {
        /// <summary>
        /// Only axes that were set are keys, so a point built from two coordinates has Count 2, and
        /// its length and text cover just X and Y.
        /// </summary>
        public Dictionary<Axs.Name, double> Values { get; private set; }

        public event EventHandler OnPointUpdated;

        public XDPoint()
        {
            Values = new Dictionary<Axs.Name, double>();
        }

        public XDPoint(double x, double y) : this()
        {
            Values[Axs.Name.X] = x;
            Values[Axs.Name.Y] = y;
        }

        public XDPoint(double x, double y, double z) : this(x, y)
        {
            Values[Axs.Name.Z] = z;
        }

        public static XDPoint _(double x, double y, double z)
        {
            return new XDPoint(x, y, z);
        }

        /// <summary>
        /// Each read gives a new point, so transforming it in place never moves the origin of others.
        /// </summary>
        public static XDPoint Origo { get { return new XDPoint(0, 0, 0); } }
        public static XDPoint X1 { get { return new XDPoint(1, 0, 0); } }
        public static XDPoint Y1 { get { return new XDPoint(0, 1, 0); } }
        public static XDPoint Z1 { get { return new XDPoint(0, 0, 1); } }

        public int Count { get { return Values.Count; } }

        /// <summary>
        /// Returns a snapshot list of the keys, so a sequence already obtained does not change when
        /// axes are added later.
        /// </summary>
        public IEnumerable<Axs.Name> Axes { get { return Values.Keys.ToList(); } }

        public double Get(Axs.Name axis)
        {
            double v;
            // A missing axis reads as 0 without adding it; for example, Get(Z) on (1, 2) gives 0
            // and Count stays 2.
            return Values.TryGetValue(axis, out v) ? v : 0;
        }

        public void Set(Axs.Name axis, double value)
        {
            // Only the write is locked; the event is raised after the lock is released.
            lock (Values)
            {
                Values[axis] = value;
            }
            OnPointUpdated.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// Setting Z on a two-axis point adds the Z key, so Count becomes 3.
        /// </summary>
        public double X { get { return Get(Axs.Name.X); } set { Set(Axs.Name.X, value); } }
        public double Y { get { return Get(Axs.Name.Y); } set { Set(Axs.Name.Y, value); } }
        public double Z { get { return Get(Axs.Name.Z); } set { Set(Axs.Name.Z, value); } }

        /// <summary>
        /// A new point holding exactly X, Y and Z.
        /// </summary>
        public XDPoint XYZ { get { return new XDPoint(X, Y, Z); } }

        public double VectorLength
        {
            // Sums over every stored axis, not only X, Y and Z; for example, (3, 4) gives 5.
            get { return Math.Sqrt(Values.Values.Sum(v => v * v)); }
        }

        public double DistanceFrom(XDPoint p)
        {
            return (this - p).VectorLength;
        }

        /// <summary>
        /// Unit vector of the same direction; the zero vector stays zero.
        /// </summary>
        public XDPoint GetNormal()
        {
            double l = VectorLength;
            // For example, (3, 4, 0) has length 5 and gives (0.6, 0.8, 0); a zero vector returns a
            // copy, so the result is never this same object.
            return l == 0 ? Fork() : (1.0 / l) * this;
        }

        public XDPoint CrossProduct(XDPoint b)
        {
            // Reads X, Y and Z through Get, so missing axes count as 0; for example, (1, 0) × (0,
            // 1) gives (0, 0, 1).
            return new XDPoint(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
        }

        public double DotProduct(XDPoint b)
        {
            return X * b.X + Y * b.Y + Z * b.Z;
        }

        /// <summary>
        /// Each Set raises OnPointUpdated, so one Scale raises the event once per stored axis.
        /// </summary>
        public void Scale(double factor)
        {
            foreach (var axis in Axes)
            {
                Set(axis, Get(axis) * factor);
            }
        }

        /// <summary>
        /// Reflection across the line l: the foot of the perpendicular is the midpoint of the point
        /// and its image.
        /// </summary>
        public XDPoint Mirror(XDLine l)
        {
            XDPoint d = l.B - l.A;
            double dd = d.DotProduct(d);
            // t is where the point projects onto the line from A toward B; when A equals B, dd is
            // 0, t stays 0 and the point is reflected through A.
            double t = dd == 0 ? 0 : (this - l.A).DotProduct(d) / dd;
            XDPoint foot = l.A + t * d;
            // Example: line (0,0) to (1,0) and point (2,3) give d = (1,0), t = 2 and foot (2,0),
            // so the image is 2·(2,0) − (2,3) = (2,−3).
            return 2.0 * foot - this;
        }

        public object Clone()
        {
            // Copies the axis values only; subscribers to OnPointUpdated are not carried over.
            XDPoint p = new XDPoint();
            foreach (var item in Values)
            {
                p.Values[item.Key] = item.Value;
            }
            return p;
        }

        public XDPoint Fork()
        {
            return (XDPoint)Clone();
        }

        private static XDPoint Combine(XDPoint a, XDPoint b, Func<double, double, double> f)
        {
            XDPoint p = new XDPoint();
            // Example: (1, 2) + (0, 0, 5) walks X, Y and Z and gives (1, 2, 5).
            foreach (var axis in a.Axes.Union(b.Axes))
            {
                p.Values[axis] = f(a.Get(axis), b.Get(axis));
            }
            return p;
        }

        public static XDPoint operator +(XDPoint a, XDPoint b)
        {
            return Combine(a, b, (x, y) => x + y);
        }

        public static XDPoint operator -(XDPoint a, XDPoint b)
        {
            return Combine(a, b, (x, y) => x - y);
        }

        public static XDPoint operator *(double s, XDPoint a)
        {
            // Keeps exactly the axes of a, so scaling never adds or drops an axis.
            XDPoint p = new XDPoint();
            foreach (var item in a.Values)
            {
                p.Values[item.Key] = s * item.Value;
            }
            return p;
        }

        public static XDPoint operator *(XDPoint a, double s)
        {
            return s * a;
        }

        public static bool operator ==(XDPoint a, XDPoint b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;
            // Only X, Y and Z are compared, with missing axes read as 0, so (1, 2) equals (1, 2,
            // 0) and extra axes are ignored.
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        public static bool operator !=(XDPoint a, XDPoint b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is XDPoint p && this == p;
        }

        public override int GetHashCode()
        {
            // Uses the same three values as ==, so points that compare equal also hash alike.
            return HashCode.Combine(X, Y, Z);
        }

        /// <summary>
        /// Orders by X, then Y, then Z.
        /// </summary>
        public int CompareTo(XDPoint other)
        {
            // A null other sorts before any point.
            if (other is null) return 1;
            int c = X.CompareTo(other.X);
            if (c == 0) c = Y.CompareTo(other.Y);
            if (c == 0) c = Z.CompareTo(other.Z);
            return c;
        }

        public override string ToString()
        {
            // The invariant culture always writes a '.' decimal point; only stored axes are
            // listed, in dictionary order.
            return "(" + string.Join("; ", Values.Select(v => v.Key + ": " + v.Value.ToString(CultureInfo.InvariantCulture))) + ")";
        }
    }
}
