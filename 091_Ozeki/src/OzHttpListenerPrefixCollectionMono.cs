using System;
using SocketHttpListener.Net;

namespace Ozeki
{
    /// <summary>
    /// Thin wrapper handing every call to the SocketHttpListener prefix collection, which belongs
    /// to the listener that created it.
    /// </summary>
    public class OzHttpListenerPrefixCollectionMono : IOzHttpListenerPrefixCollection
    {
        private HttpListenerPrefixCollection _collection;

        /// <summary>
        /// The collection is kept by reference, so adding or removing here changes the prefixes the
        /// listener serves.
        /// </summary>
        public OzHttpListenerPrefixCollectionMono(HttpListenerPrefixCollection collection)
        {
            _collection = collection;
        }

        /// <summary> Adds the indicated URI to the list of prefixes that will be handled by this OzHttpListener object. </summary>
        public void Add(string uriPrefix) => _collection.Add(uriPrefix);

        /// <summary> Removes all the strings in this OzHttpListenerPrefixCollectionMono. </summary>
        public void Clear() => _collection.Clear();

        /// <summary> Gets a value indicating whether the OzHttpListenerPrefixCollectionMono contains a specific prefix. </summary>
        public bool Contains(string uriPrefix) => _collection.Contains(uriPrefix);

        /// <summary> Copies the contents of the collection to an array of type string. </summary>
        public void CopyTo(string[] array, int offset) => _collection.CopyTo(array, offset);

        /// <summary> Copies the contents of the collection to an array. </summary>
        public void CopyTo(Array array, int offset) => _collection.CopyTo(array, offset);

        /// <summary> Removes the specified URI from the list of prefixes handled by the OzHttpListener. </summary>
        public bool Remove(string uriPrefix) => _collection.Remove(uriPrefix);

        /// <summary> The number of prefixes in this OzHttpListenerPrefixCollectionMono object. </summary>
        public int Count => _collection.Count;

        /// <summary> Gets a value indicating whether this OzHttpListenerPrefixCollectionMono object is read-only. </summary>
        public bool IsReadOnly => _collection.IsReadOnly;

        /// <summary> Gets a value indicating whether access to a Ozeki.OzHttpListenerPrefixCollectionMono object is synchronized. </summary>
        public bool IsSynchronized => _collection.IsSynchronized;
    }
}
