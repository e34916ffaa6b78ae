/*
 * Wraps a ConcurrentDictionaryEx and stores each item as both key and value. Membership, count and
 * enumeration all read the dictionary's keys, so whether two items count as the same follows that
 * dictionary's key equality.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Ozeki.Common
{
    public class ConcurrentHashSet<T>: IEnumerable<T>
    {
        /// <summary>
        /// Key and value are always the same object here; only the key half is ever read.
        /// </summary>
        private ConcurrentDictionaryEx<T, T> dictionary;

        public ConcurrentHashSet()
        {
            this.dictionary = new ConcurrentDictionaryEx<T, T>();
        }

        public bool TryAdd(T item)
        {
            return dictionary.TryAdd(item, item);
        }

        public bool TryRemove(T item)
        {
            return dictionary.TryRemove(item);
        }

        public void Clear()
        {
            dictionary.Clear();
        }

        public int Count
        {
            get
            {
                return dictionary.Keys.Count;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return dictionary.Keys.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool Contains(T key)
        {
            return dictionary.ContainsKey(key);
        }
    }
}
