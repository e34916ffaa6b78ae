/*
 * Guards a List<T> with one private lock, so each call runs whole against other threads.
 * Duplicates are kept, and removal takes the first equal item, returning false when none matches.
 */
using System;
using System.Collections.Generic;

namespace Ozeki.Common
{
    public class ConcurrentList<T>: IEnumerable<T>
    {
        private List<T> innerList;

        /// <summary>
        /// This lock object is private, so outside code cannot lock on it and hold up these calls.
        /// </summary>
        private object sync;

        public ConcurrentList()
        {
            this.sync = new object();
            innerList = new List<T>();
        }

        public int Count
        {
            get
            {
                lock (this.sync)
                {
                    return innerList.Count;
                }
            }
        }

        public void Add(T item)
        {
            lock (this.sync)
            {
                innerList.Add(item);
            }
        }

        public void Clear()
        {
            lock (this.sync)
            {
                innerList.Clear();
            }
        }

        public bool Contains(T item)
        {
            lock (this.sync)
            {
                return innerList.Contains(item);
            }
        }

        public bool TryRemove(T item)
        {
            lock (this.sync)
            {
                return innerList.Remove(item);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (this.sync)
            {
                // Enumeration walks a copy taken under the lock, so adding or removing during a
                // foreach neither throws nor shows up in that loop.
                return new List<T>(innerList).GetEnumerator();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
