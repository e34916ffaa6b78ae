using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Tells which items an item manager operation failed for, and why.
    /// </summary>
    public class OzItemListArgsWithMessage<T> : EventArgs
    {
        public List<T> Items { get; private set; }
        public string Message { get; private set; }

        public OzItemListArgsWithMessage(List<T> items, string message)
        {
            Items = items ?? new List<T>();
            Message = message;
        }

        public OzItemListArgsWithMessage(T item, string message)
            : this(new List<T>() { item }, message)
        {
        }
    }
}
