using System;
using System.Collections;
using System.Net;

namespace Ozeki
{
    /// <summary>
    /// Thin wrapper that hands every call straight to a System.Net.WebHeaderCollection; it holds no
    /// state of its own.
    /// </summary>
    public class OzWebHeaderCollectionDotNet : IOzWebHeaderCollection
    {
        private WebHeaderCollection _collection;

        /// <summary>
        /// The collection is kept by reference, so changes made here show up in the source
        /// collection and the reverse.
        /// </summary>
        public OzWebHeaderCollectionDotNet(WebHeaderCollection collection)
        {
            _collection = collection;
        }

        /// <summary> Adds the specified header to the collection. </summary>
        /// <param name="header"> The header to add. </param>
        public void Add(string header)
        {
            // Takes one "name: value" string; the collection splits it at the colon and rejects
            // input without one.
            _collection.Add(header);
        }

        /// <summary> Adds the specified header and value to the collection. </summary>
        /// <param name="name"> The name of the header. </param>
        /// <param name="value"> The value of the header. </param>
        public void Add(string name, string value)
        {
            // Add keeps any existing values for the same name; use Set to replace them.
            _collection.Add(name, value);
        }

        /// <summary> Gets a list of values corresponding to the header in the OzWebHeaderCollectionDotNet. </summary>
        /// <param name="header"> The header to get values of. </param>
        public string[] GetValues(string header)
        {
            // Returns null when the header is not present, not an empty array.
            return _collection.GetValues(header);
        }

        /// <summary> Returns a list of values corresponding to an index in the OzWebHeaderCollectionDotNet. </summary>
        /// <param name="index"> The index. </param>
        public string[] GetValues(int index)
        {
            // An index outside 0 to Count - 1 throws.
            return _collection.GetValues(index);
        }

        /// <summary> Removes all instances of the header with the specified name. </summary>
        /// <param name="name"> The name of the header to remove. </param>
        public void Remove(string name)
        {
            _collection.Remove(name);
        }

        /// <summary> Resets the specified header to the specified value. </summary>
        /// <param name="name"> The name of the header to reset. </param>
        /// <param name="value"> The new header value. </param>
        public void Set(string name, string value)
        {
            // Set replaces every existing value of the header with the single new value.
            _collection.Set(name, value);
        }

        /// <summary> Gets the specified element by index. </summary>
        /// <param name="index"> The index. </param>
        public string Get(int index)
        {
            return _collection.Get(index);
        }

        /// <summary> Gets the contents of the specified header by name. </summary>
        /// <param name="name"> The name of the header. </param>
        public string Get(string name)
        {
            // Several values for one name come back as one comma-separated string.
            return _collection.Get(name);
        }

        /// <summary> Gets the key of the specified header by using an index. </summary>
        /// <param name="index"> The index. </param>
        public string GetKey(int index)
        {
            return _collection.GetKey(index);
        }

        /// <summary> Removes all headers from this OzWebHeaderCollectionDotNet. </summary>
        public void Clear()
        {
            _collection.Clear();
        }

        /// <summary> Gets an enumerator that can iterate through the Ozeki.OzWebHeaderCollectionDotNet instance. </summary>
        /// <returns> An enumerator for this OzWebHeaderCollectionDotNet. </returns>
        public IEnumerator GetEnumerator()
        {
            return _collection.GetEnumerator();
        }

        /// <summary> Gets all the keys of the headers in thie OzWebHeaderCollectionDotNet. </summary>
        public string[] AllKeys => _collection.AllKeys;

        /// <summary> Gets the number of elements in the OzWebHeaderCollectionDotNet. </summary>
        public int Count => _collection.Count;

        /// <summary> Gets the WebHeaderCollection object instance underlieing the OzWebHeaderCollectionDotNet. </summary>
        public object ToWebHeaderCollectionObject(out Type type)
        {
            // Returns the runtime type too, so callers that only see object can tell which header
            // collection they received.
            type = _collection.GetType();
            return _collection;
        }

        /// <summary> Gets the DotNet WebHeaderCollection underlieing the OzWebHeaderCollectionDotNet. </summary>
        public object ToWebHeaderCollectionObject()
        {
            // The same instance is returned, not a copy.
            return _collection;
        }

        /// <summary> Converts a WebHeaderstring byte array. </summary>
        public byte[] ToByteArray()
        {
            // The bytes are the serialized header block as WebHeaderCollection produces it.
            return _collection.ToByteArray();
        }

        /// <summary> Converts a WebHeaderstring string. </summary>
        public override string ToString()
        {
            // The text is the header block in wire format, one "name: value" line per header.
            return _collection.ToString();
        }
    }
}
