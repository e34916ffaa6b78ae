/*
 * Defines EventArgs subclasses that carry one, two, three or four typed values, so an event can
 * pass a payload without its own args class. The values are set in the constructor, and the
 * protected setters leave later changes to derived classes only.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace Ozeki
{
    public class OzEventArgs<T> : EventArgs
    {
        public T Item { get; protected set; }
        public OzEventArgs(T item)
        {
            Item = item;
        }
    }

    public class OzEventArgs<T, Z> : EventArgs
    {
        public T Item1 { get; protected set; }
        public Z Item2 { get; protected set; }
        public OzEventArgs(T item1, Z item2)
        {
            Item1 = item1;
            Item2 = item2;
        }
    }

    /// <summary>
    /// Item2 here has type Y and Item3 has type Z, unlike the two-value class where Z types Item2.
    /// </summary>
    public class OzEventArgs<T, Y, Z> : EventArgs
    {
        public T Item1 { get; protected set; }
        public Y Item2 { get; protected set; }
        public Z Item3 { get; protected set; }
        public OzEventArgs(T item1, Y item2, Z item3)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
        }
    }

    public class OzEventArgs<T, Y, Z, W> : EventArgs
    {
        public T Item1 { get; protected set; }
        public Y Item2 { get; protected set; }
        public Z Item3 { get; protected set; }
        public W Item4 { get; protected set; }

        public OzEventArgs(T item1, Y item2, Z item3, W item4)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
            Item4 = item4;
        }
    } 
}
