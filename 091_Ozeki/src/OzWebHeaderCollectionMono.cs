using System.Collections;
using System.Net;
using SocketHttpListener.Net;
using WebHeaderCollection = SocketHttpListener.Net.WebHeaderCollection;

namespace Ozeki
{
    /// <summary>
    /// Wrapper around the SocketHttpListener header collection that mirrors the System.Net wrapper,
    /// so callers can treat both the same way.
    /// </summary>
    public class OzWebHeaderCollectionMono : IOzWebHeaderCollection
    {
        private WebHeaderCollection _collection;

        /// <summary>
        /// Kept by reference; edits here change the wrapped collection directly.
        /// </summary>
        public OzWebHeaderCollectionMono(WebHeaderCollection collection)
        {
            _collection = collection;
        }

        /// <summary> Adds the specified header to the collection. </summary>
        /// <param name="header"> The header to add. </param>
        public void Add(string header) => _collection.Add(header);

        /// <summary> Adds the specified header and value to the collection. </summary>
        /// <param name="name"> The name of the header. </param>
        /// <param name="value"> The value of the header. </param>
        public void Add(string name, string value) => _collection.Add(name, value);

        /// <summary> Gets a list of values corresponding to the header in the OzWebHeaderCollectionMono. </summary>
        /// <param name="header"> The header to get values of. </param>
        public string[] GetValues(string header) => _collection.GetValues(header);

        /// <summary> Returns a list of values corresponding to an index in the OzWebHeaderCollectionMono. </summary>
        /// <param name="index"> The index. </param>
        public string[] GetValues(int index) => _collection.GetValues(index);

        /// <summary> Removes all instances of the header with the specified name. </summary>
        /// <param name="name"> The name of the header to remove. </param>
        public void Remove(string name) => _collection.Remove(name);

        /// <summary> Resets the specified header to the specified value. </summary>
        /// <param name="name"> The name of the header to reset. </param>
        /// <param name="value"> The new header value. </param>
        public void Set(string name, string value) => _collection.Set(name, value);

        /// <summary> Gets the specified element by index. </summary>
        /// <param name="index"> The index. </param>
        public string Get(int index) => _collection.Get(index);

        /// <summary> Gets the contents of the specified header by name. </summary>
        /// <param name="name"> The name of the header. </param>
        public string Get(string name) => _collection.Get(name);

        /// <summary> Gets the key of the specified header by using an index. </summary>
        /// <param name="index"> The index. </param>
        public string GetKey(int index) => _collection.GetKey(index);

        /// <summary> Adds an object of type System.Net.HttpRequestHeader to the collection. </summary>
        public void Add(HttpRequestHeader header, string value) => _collection.Add(GetHeaderName(header), value);

        private static string GetHeaderName(HttpRequestHeader header)
        {
            var names = new System.Net.WebHeaderCollection();
            names.Add(header, string.Empty);
            return names.GetKey(0);
        }

        /// <summary> Removes all headers from this OzWebHeaderCollectionMono. </summary>
        public void Clear() => _collection.Clear();

        /// <summary> Gets an enumerator that can iterate through the
        /// Ozeki.OzWebHeaderCollectionMono instance. </summary>
        /// <returns> An enumerator for this OzWebHeaderCollectionMono. </returns>
        public IEnumerator GetEnumerator() => _collection.GetEnumerator();

        /// <summary> Gets all the keys of the headers in thie OzWebHeaderCollectionMono. </summary>
        public string[] AllKeys => _collection.AllKeys;

        /// <summary> Gets the number of elements in the OzWebHeaderCollectionMono. </summary>
        public int Count => _collection.Count;

        /// <summary> Converts a byte array. </summary>
        public byte[] ToByteArray()
        {
            // Serialization is left to SocketHttpListener's collection.
            return _collection.ToByteArray();
        }

        /// <summary> Converts a string. </summary>
        public override string ToString()
        {
            // The text format is whatever the SocketHttpListener collection produces.
            return _collection.ToString();
        }
    }
}
