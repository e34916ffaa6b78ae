using System.Collections;

namespace Ozeki
{
    /// <summary>
    /// Web header interface.
    /// </summary>
    public interface IOzWebHeaderCollection
    {
        /// <summary>
        /// Add a header.
        /// </summary>
        /// <param name="header">A header to add.</param>
        void Add(string header);

        /// <summary>
        /// Add a header with name and value as separate strings.
        /// </summary>
        /// <param name="name">The header name.</param>
        /// <param name="value">The header value.</param>
        void Add(string name, string value);

        /// <summary>
        /// Get the values of a specific header name.
        /// </summary>
        /// <param name="header">The header name.</param>
        /// <returns>Returns an array of header values.</returns>
        string?[]? GetValues(string header);

        /// <summary>
        /// Get the values of a specific header index.
        /// </summary>
        /// <param name="index">The header index.</param>
        /// <returns>Returns an array of header values.</returns>
        string?[]? GetValues(int index);

        /// <summary>
        /// Remove a specific header.
        /// </summary>
        /// <param name="name">The header name.</param>
        void Remove(string name);

        /// <summary>
        /// Set the value for specific header name.
        /// </summary>
        void Set(string name, string value);

        /// <summary>
        /// Get the headers as a byte array.
        /// </summary>
        /// <returns>Returns the byte array.</returns>
        byte[] ToByteArray();

        /// <summary>
        /// Get the headers as a string.
        /// </summary>
        /// <returns>Returns the string.</returns>
        string ToString();

        /// <summary>
        /// All keys of the collection.
        /// </summary>
        string?[]? AllKeys { get; }

        /// <summary>
        /// The number of headers.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Get a specific header by index.
        /// </summary>
        /// <param name="index">The header index.</param>
        /// <returns>Returs the header.</returns>
        string? Get(int index);

        /// <summary>
        /// Get a specific header by name.
        /// </summary>
        /// <param name="name">The header name.</param>
        /// <returns>Returns the header value as a string.</returns>
        string? Get(string name);

        /// <summary>
        /// Get a specific header name by index.
        /// </summary>
        /// <param name="index">The header index.</param>
        /// <returns>Returs the header name.</returns>
        string GetKey(int index);

        /// <summary>
        /// Clear the list of headers.
        /// </summary>
        void Clear();

        /// <summary>
        /// Enumerator for the list of headers.
        /// </summary>
        /// <returns>Returns the numerator.</returns>
        IEnumerator GetEnumerator();
    }
}
