/*
 * Stores a matrix of T as a vector of row vectors and exposes those rows through ICollection,
 * while [i, j] reaches individual elements. Arithmetic goes through dynamic, so the product
 * operators need T to support + and * at run time, or they fail there. The identity matrix is
 * built by converting the literals 1 and 0 to T. Clone and Fork copy every element into new row
 * vectors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki
{
    public class XDMatrix<T> : ICollection<XDVector<T>>, ICloneable
    {
        public XDVector<XDVector<T>> Values
        {
            get; set;
        }

        public int N
        {
            get
            {
                return Values.Count;
            }
        }

        /// <summary>
        /// Takes the column count from the first row only, and gives 0 for an empty matrix; the
        /// other rows are not checked to have the same length.
        /// </summary>
        public int M
        {
            get
            {
                if (Values.Count > 0)
                    return Values[0].Count;
                return 0;
            }
        }

        public int Capacity
        {
            get
            {
                return Values.Capacity;
            }
        }

        /// <summary>
        /// Counts the rows, the same as N.
        /// </summary>
        public int Count => ((ICollection<XDVector<T>>)Values).Count;

        /// <summary>
        /// Nothing in this class sets it, so it stays false.
        /// </summary>
        public bool IsReadOnly { get; private set; }

        public T this[int i, int j]
        {
            get
            {
                return Values[i][j];
            }
            set
            {
                Values[i][j] = value;
            }
        }

        public XDVector<T> this[int i]
        {
            get
            {
                return Values[i];
            }
            set
            {
                Values[i] = value;
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var row in Values)
            {
                foreach (var item in row)
                    sb.Append(item + " ");
                sb.Append('\n');
            }

            return sb.ToString();
        }

        public XDMatrix() : this(0) { }
        public XDMatrix(int n)
        {
            this.Values = new XDVector<XDVector<T>>(n);
        }

        /// <summary>
        /// Puts a converted 1 on the diagonal and 0 elsewhere, so n=2 with double gives
        /// [[1,0],[0,1]].
        /// </summary>
        public static XDMatrix<T> getIdentityMatrix(int n)
        {
            XDMatrix<T> newval = new XDMatrix<T>(n);
            for (int i = 0; i < n; i++)
            {
                XDVector<T> row = new XDVector<T>(n);
                for (int j = 0; j < n; j++)
                {
                    T val = i == j ? castToT(1) : castToT(0);
                    row.Add(val);
                }
                newval.Add(row);
            }
            return newval;
        }

        /// <summary>
        /// A boxed int 1 is not a double, so for double it goes through Convert.ChangeType and
        /// becomes 1.0. An InvalidCastException yields default(T), while other exceptions from
        /// ChangeType, such as FormatException or OverflowException, are not caught.
        /// </summary>
        static T castToT(object readData)
        {
            if (readData is T)
                return (T)readData;

            try
            {
                return (T)Convert.ChangeType(readData, typeof(T));
            }
            catch (InvalidCastException)
            {
                return default;
            }
        }

        public IEnumerator<XDVector<T>> GetEnumerator()
        {
            return ((IEnumerable<XDVector<T>>)Values).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(XDVector<T> item)
        {
            Values.Add(item);
        }

        /// <summary>
        /// Empties each row but keeps the rows themselves, so N and Count stay the same while M
        /// drops to 0.
        /// </summary>
        public void Clear()
        {
            foreach (var item in Values)
            {
                item.Clear();
            }
        }

        public bool Contains(XDVector<T> item)
        {
            return ((ICollection<XDVector<T>>)Values).Contains(item);
        }

        /// <summary>
        /// The space check compares the row count with the room left after arrayIndex. For example,
        /// 3 rows with an array of length 4 at index 2 throws, because only 2 slots remain.
        /// </summary>
        public void CopyTo(XDVector<T>[] array, int arrayIndex)
        {
            if (array is null)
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

            for (int index = 0; index < this.Count; ++index)
            {
                array[arrayIndex + index] = this.Values[index];
            }
        }

        public bool Remove(XDVector<T> item)
        {
            return Values.Remove(item);
        }

        /// <summary>
        /// Each element is copied by assignment, so value-type elements become independent while
        /// reference-type elements are shared with the source. The row constructor receives the row
        /// count as its argument for every row.
        /// </summary>
        public object Clone()
        {
            XDMatrix<T> l = new XDMatrix<T>(Values.Count);

            for (int i = 0; i < Values.Count; i++)
            {
                XDVector<T> tmp = new XDVector<T>(Values.Count);
                for (int j = 0; j < Values[i].Count; j++)
                {
                    T x = Values[i][j];
                    tmp.Add(x);
                }
                l.Add(tmp);
            }

            return l;
        }

        public XDMatrix<T> Fork()
        {
            return (XDMatrix<T>)this.Clone();
        }

        /// <summary>
        /// Row-by-column product; a.M must equal b.N.
        /// </summary>
        public static XDMatrix<T> operator *(XDMatrix<T> a, XDMatrix<T> b)
        {
            if (a.M != b.N)
            {
                throw new ArgumentException("The sizes of the matrices do not fit.");
            }
            var c = new XDMatrix<T>(a.N);
            for (int i = 0; i < a.N; i++)
            {
                var row = new XDVector<T>(b.M);
                for (int j = 0; j < b.M; j++)
                {
                    dynamic sum = default(T);
                    for (int k = 0; k < a.M; k++)
                    {
                        sum += (dynamic)a[i, k] * b[k, j];
                    }
                    row.Add((T)sum);
                }
                c.Add(row);
            }
            return c;
        }

        /// <summary>
        /// Only the first row's length is checked against x, and an empty matrix throws. Each entry
        /// of the result comes from XDVector's own row * x operator, one entry per row.
        /// </summary>
        public static XDVector<T> operator *(XDMatrix<T> A, XDVector<T> x)
        {
            if (A.Count == 0 || A[0].Count != x.Count)
            {
                throw new ArgumentException("The sizes of matrix and vector are not equals.");
            }

            XDVector<T> Ax = new XDVector<T>(A.Count);
            foreach (var row in A)
            {
                Ax.Add(row * x);
            }
            return Ax;
        }
    }
}
