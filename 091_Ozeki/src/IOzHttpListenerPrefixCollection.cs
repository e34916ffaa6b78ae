/*
 * Declares add, remove, lookup and copy operations over the listener's URI prefix strings, with
 * CopyTo accepting either a string array or any Array.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// The URI prefixes an IOzHttpListener handles.
    /// </summary>
    public interface IOzHttpListenerPrefixCollection
    {
        void Add(string uriPrefix);
        void Clear();
        bool Contains(string uriPrefix);
        void CopyTo(string[] array, int offset);
        void CopyTo(Array array, int offset);
        bool Remove(string uriPrefix);
        int Count { get; }
        bool IsReadOnly { get; }
        bool IsSynchronized { get; }
    }
}
