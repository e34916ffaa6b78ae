using System;
using System.Collections;
using System.Net;

namespace Ozeki
{
    /// <summary>
    /// Class to use WebHeaderCollection class from different .Net versions as IOzWebHeaderCollection.<br />
    /// For WebHeaderCollection implementation without version checking use <see cref="System.Net.WebHeaderCollection"/> or <see cref="SocketHttpListener.Net.WebHeaderCollection"/>.
    /// </summary>
    public class OzWebHeaderCollectionDotNet : IOzWebHeaderCollection
    {
        /// <summary>
        /// Every call forwards to this instance, so changes made through the wrapper show up in the
        /// wrapped collection and the other way round.
        /// </summary>
        private System.Net.WebHeaderCollection _collection;

        /// <summary>
        /// The argument is stored as given; a null collection is accepted here and fails only on
        /// first use.
        /// </summary>
        public OzWebHeaderCollectionDotNet(System.Net.WebHeaderCollection collection)
        {
            _collection = collection;
        }

        public void Add(string header)
        {
            _collection.Add(header);
        }

        public void Add(string name, string value)
        {
            _collection.Add(name, value);
        }

        public string[] GetValues(string header)
        {
            return _collection.GetValues(header);
        }

        public string[] GetValues(int index)
        {
            return _collection.GetValues(index);
        }

        public void Remove(string name)
        {
            _collection.Remove(name);
        }

        public void Set(string name, string value)
        {
            _collection.Set(name, value);
        }

        public string Get(int index)
        {
            return _collection.Get(index);
        }

        public string Get(string name)
        {
            return _collection.Get(name);
        }

        public string GetKey(int index)
        {
            return _collection.GetKey(index);
        }

        public void Clear()
        {
            _collection.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return _collection.GetEnumerator();
        }

        /// <summary>
        /// Hands back the wrapped object with its runtime type so callers can cast it to the
        /// concrete collection they expect.
        /// </summary>
        public object ToWebHeaderCollectionObject(out Type type)
        {
            type = _collection.GetType();
            return _collection;
        }

        /// <summary>
        /// Returns the same instance as the overload above, without the type.
        /// </summary>
        public object ToWebHeaderCollectionObject()
        {
            return _collection;
        }

        public string[] AllKeys
        {
            get
            {
                return _collection.AllKeys;
            }
        }

        public int Count
        {
            get
            {
                return _collection.Count;
            }
        }

        /// <summary>
        /// Serialize all the header keys and values stored in the collection to a byte array.
        /// </summary>
        /// <returns>An array of byte that contains all the header keys and values stored in the collection.</returns>
        public byte[] ToByteArray()
        {
            // The byte layout is whatever the framework collection produces.
            return _collection.ToByteArray();
        }

        public override string ToString()
        {
            return _collection.ToString();
        }
    }

    /// <summary>
    /// For .Net specifc use <see cref="OzWebHeaderCollectionDotNet"/> instead.<br />
    /// For WebHeaderCollection implementation without version checking use <see cref="System.Net.WebHeaderCollection"/> or <see cref="SocketHttpListener.Net.WebHeaderCollection"/>.
    /// </summary>
    public class OzWebHeaderCollectionMono : IOzWebHeaderCollection
    {
        /// <summary>
        /// The field type is SocketHttpListener's collection, not System.Net's, so the two wrappers
        /// cannot be swapped at the field level.
        /// </summary>
        private SocketHttpListener.Net.WebHeaderCollection _collection;

        /// <summary>
        /// The argument is stored as given; a null collection fails only on first use.
        /// </summary>
        public OzWebHeaderCollectionMono(SocketHttpListener.Net.WebHeaderCollection collection)
        {
            _collection = collection;
        }

        public void Add(string header)
        {
            _collection.Add(header);
        }

        public void Add(string name, string value)
        {
            _collection.Add(name, value);
        }

        public string[] GetValues(string header)
        {
            return _collection.GetValues(header);
        }

        public string[] GetValues(int index)
        {
            return _collection.GetValues(index);
        }

        public void Remove(string name)
        {
            _collection.Remove(name);
        }

        public void Set(string name, string value)
        {
            _collection.Set(name, value);
        }

        public string Get(int index)
        {
            return _collection.Get(index);
        }

        public string Get(string name)
        {
            return _collection.Get(name);
        }

        public string GetKey(int index)
        {
            return _collection.GetKey(index);
        }

        /// <summary>
        /// The header is added under its HTTP name; for example,
        /// HttpRequestHeader.ContentType becomes "Content-Type".
        /// </summary>
        public void Add(HttpRequestHeader header, string value)
        {
            var names = new System.Net.WebHeaderCollection();
            names.Add(header, string.Empty);
            _collection.Add(names.GetKey(0), value);
        }

        public void Clear()
        {
            _collection.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            // Enumeration order and item type follow the SocketHttpListener collection.
            return _collection.GetEnumerator();
        }

        public string[] AllKeys
        {
            get
            {
                return _collection.AllKeys;
            }
        }

        public int Count
        {
            get
            {
                return _collection.Count;
            }
        }

        /// <summary>
        /// Serialize all the header keys and values stored in the collection to a byte array.
        /// </summary>
        /// <returns>An array of byte that contains all the header keys and values stored in the collection.</returns>
        public byte[] ToByteArray()
        {
            // The byte layout is whatever the SocketHttpListener collection produces, which may
            // differ from the System.Net wrapper.
            return _collection.ToByteArray();
        }

        public override string ToString()
        {
            return _collection.ToString();
        }
    }
}
