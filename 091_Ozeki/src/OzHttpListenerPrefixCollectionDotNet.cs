/*
 * Each member forwards unchanged to the wrapped HttpListenerPrefixCollection, so additions and
 * removals act on that listener's prefixes directly, and its exceptions reach the caller as they
 * are.
 */
using System;
using System.Net;

namespace Ozeki
{
    /// <summary>
    /// Thin wrapper handing every call to the System.Net prefix collection of the listener that
    /// created it.
    /// </summary>
    public class OzHttpListenerPrefixCollectionDotNet : IOzHttpListenerPrefixCollection
    {
        private HttpListenerPrefixCollection _collection;

        public OzHttpListenerPrefixCollectionDotNet(HttpListenerPrefixCollection collection)
        {
            _collection = collection;
        }

        public void Add(string uriPrefix) => _collection.Add(uriPrefix);
        public void Clear() => _collection.Clear();
        public bool Contains(string uriPrefix) => _collection.Contains(uriPrefix);
        public void CopyTo(string[] array, int offset) => _collection.CopyTo(array, offset);
        public void CopyTo(Array array, int offset) => _collection.CopyTo(array, offset);
        public bool Remove(string uriPrefix) => _collection.Remove(uriPrefix);
        public int Count => _collection.Count;
        public bool IsReadOnly => _collection.IsReadOnly;
        public bool IsSynchronized => _collection.IsSynchronized;
    }
}
