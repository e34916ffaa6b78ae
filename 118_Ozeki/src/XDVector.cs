/*
 * Provides a generic growable vector that keeps items in an array with separate Count and Capacity
 * and implements ICollection. Arithmetic on T goes through dynamic, so T must support the
 * operators at run time, and a type that does not fails only then. Static helpers convert XDPoint
 * values to and from vectors and compute dot and cross products, lengths and angles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki;

namespace Ozeki
{
	public class XDVector<T> : ICollection<T>
	{
		/// <summary>
		/// m sets only the capacity; Count starts at 0 and grows with Add, so new
		/// XDVector&lt;double&gt;(3) is empty until filled.
		/// </summary>
		public XDVector(int m)
		{
			Values = new T[m];
		}

		public XDVector() : this(0) {}

		public T[] Values { get; set; }

		public static XDVector<double> GetVector(XDPoint p)
		{
			XDVector<double> v = new XDVector<double>(p.Count);
			foreach (var item in p.Values)
			{
				v.Add(item.Value);
			}
			return v;
		}

		public static XDVector<double> GetHomogenVector(XDPoint p)
		{
			// One extra slot is reserved for the trailing 1, so a point with entries 2 and 3
			// becomes 2, 3, 1.
			XDVector<double> v = new XDVector<double>(p.Count + 1);
			foreach (var item in p.Values)
			{
				v.Add(item.Value);
			}
			v.Add(1);
			return v;
		}

		/// <summary>
		/// Reads the backing array directly, so indexes between Count and Capacity return stored or
		/// default values instead of failing.
		/// </summary>
		public T this[int i]
		{
			get { return Values[i]; }
			set { Values[i] = value; }
		}

		/// <summary>
		/// Rounds v up to a power of two by copying its top set bit into every lower bit: 6 becomes
		/// 5, then 7, then 8, and 0 comes back as 0.
		/// </summary>
		private static int UpperPowerOfTwo(int v)
		{
			v--;
			v |= v >> 1;
			v |= v >> 2;
			v |= v >> 4;
			v |= v >> 8;
			v |= v >> 16;
			v++;
			return v;
		}

		public System.Collections.Generic.IEnumerator<T> GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
			{
				yield return Values[i];
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public void Add(T item)
		{
			if (this.Count + 1 > this.Capacity)
			{
				// Capacity doubles and is rounded up to a power of two, so both 3 and 4 grow to 8;
				// an empty array yields 0, which the next line turns into 1.
				int newCapacity = UpperPowerOfTwo(this.Capacity * 2);
				var newArray = new T[newCapacity > 0 ? newCapacity : 1];
				this.Values.CopyTo(newArray, 0);
				this.Values = newArray;
			}
			Values[this.Count] = item;
			this.Count++;
		}

		public void Clear()
		{
			for (int i = 0; i < this.Count; i++)
			{
				this.Values[i] = default(T);
			}

			this.Count = 0;
		}

		public bool Contains(T item)
		{
			return this.Values.Take(this.Count).Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			if (array == null)
			{
				throw new ArgumentNullException("array");
			}

			if (arrayIndex < 0)
			{
				throw new ArgumentOutOfRangeException("arrayIndex");
			}

			if (this.Count > array.Length - arrayIndex)
			{
				throw new ArgumentException();
			}

			for (int i = 0; i < this.Count; i++)
			{
				array[arrayIndex + i] = this.Values[i];
			}
		}

		public bool Remove(T item)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (this.Values[i].Equals(item))
				{
					// The tail after index i shifts left by one and the freed last slot is reset,
					// so removing b from a, b, c leaves a, c with Count 2; only the first match is
					// removed.
					Array.Copy(this.Values, i + 1, this.Values, i, this.Count - i - 1);
					this.Count--;
					this.Values[this.Count] = default(T);
					return true;
				}
			}
			return false;
		}

		public int Count { get; private set; }

		public int Capacity { get { return this.Values.Length; } }

		/// <summary>
		/// Only this class can set it and it never does, so it stays false.
		/// </summary>
		public bool IsReadOnly { get; private set; }

		public bool IsNullVector()
		{
			// An empty vector counts as null, since All is true when there are no elements.
			return this.All(x => (double)(dynamic)x == 0.0);
		}

		public static XDVector<double> FromPoint(XDPoint a)
		{
			return new XDVector<double>(3) { a.X, a.Y, a.Z };
		}

		public static XDPoint ToPoint(XDVector<double> v)
		{
			// Reads the first three array slots, whatever Count is.
			return new XDPoint(v.Values[0], v.Values[1], v.Values[2]);
		}

		public XDPoint ToPoint()
		{
			return new XDPoint((double)(object)this.Values[0], (double)(object)this.Values[1], (double)(object)this.Values[2]);
		}

		public static T operator *(XDVector<T> a, XDVector<T> b)
		{
			if (a == null || b == null)
			{
				throw new ArgumentNullException();
			}

			if (a.Count != b.Count)
			{
				throw new ArgumentException("The counts of a and b vectors are not equals.");
			}

			// The sum starts at default(T), which is zero for numeric types, so (1,2,3) times
			// (4,5,6) gives 4 + 10 + 18 = 32.
			dynamic sum = default(T);
			for (int i = 0; i < a.Count; i++)
			{
				sum += (dynamic)a[i] * b[i];
			}
			return (T)sum;
		}

		public static XDVector<T> operator +(XDVector <T> a, XDVector<T> b)
		{
			return Combine(a, b, (x, y) => x + y);
		}

		public static XDVector<T> operator -(XDVector<T> a, XDVector <T> b)
		{
			return Combine(a, b, (x, y) => x - y);
		}

		private static XDVector<T> Combine(XDVector<T> a, XDVector<T> b, Func<dynamic, dynamic, dynamic> f)
		{
			// The result has a's length, and b is read at the same indexes, element by element.
			var c = new XDVector<T>(a.Count);
			for (int i = 0; i < a.Count; i++)
			{
				c.Add((T)f(a[i], b[i]));
			}
			return c;
		}

		public static XDVector<T> operator *(XDVector<T> a, double b)
		{
			var c = new XDVector<T>(a.Count);
			foreach (var x in a)
			{
				c.Add((T)((dynamic)x * b));
			}
			return c;
		}

		public static XDVector<T> operator *(double b, XDVector<T> a)
		{
			return a * b;
		}

		public static double GetLength(XDVector<double> vector)
		{
			double sum = 0;
			// Walks the whole backing array, not just the first Count items; unused slots add
			// nothing while they hold 0.
			foreach (var item in vector.Values)
			{
				sum += Math.Pow(item, 2);
			}
			return Math.Sqrt(sum);
		}

		public double GetLength()
		{
			return Math.Sqrt(this.Sum(x => Math.Pow((double)(dynamic)x, 2)));
		}

		public static OzRotation GetAngle(XDVector<double> a, XDVector<double> b)
		{
			// A vector of zero length has no direction, so 0 degrees is returned instead of
			// dividing by zero.
			if (a.IsNullVector() || b.IsNullVector()) return new OzRotation(0.0, OzRotationUnit.Name.Degrees);
			double aa = a * b;
			// The product of the lengths is rounded to four decimals before the arccosine; (1,0,0)
			// and (0,1,0) give a dot product of 0 over 1, so 90 degrees.
			double cc = Math.Round(GetLength(a) * GetLength(b), 4);
			return new OzRotation(Math.Acos((aa / cc)) * 180.0 / Math.PI, OzRotationUnit.Name.Degrees);
		}

		public static XDVector<T> CrossProduct(XDVector<T> a, XDVector<T> b)
		{
			// Uses only the first three components, so (1,0,0) crossed with (0,1,0) gives (0,0,1).
			return new XDVector<T>(3)
			{
				(T)((dynamic)a[1] * b[2] - (dynamic)a[2] * b[1]),
				(T)((dynamic)a[2] * b[0] - (dynamic)a[0] * b[2]),
				(T)((dynamic)a[0] * b[1] - (dynamic)a[1] * b[0])
			};
		}

		/// <summary>
		/// Scales the vector to unit length in place; the null vector stays as it is.
		/// </summary>
		public void Normalize()
		{
			double l = GetLength();
			if (l == 0) return;
			for (int i = 0; i < Count; i++)
			{
				// For example, (3,4) has length 5 and becomes (0.6,0.8).
				Values[i] = (T)((dynamic)Values[i] / l);
			}
		}

		private static OzLogSource XDVectorLogger = OzLogSource.Create("XDVectorLogger");
	}
}
