using System;
using System.Collections.Generic;

namespace Ozeki
{
	/// <summary>
	/// Contains generic informations about the OzEvents.
	/// </summary>
    public class OzItemListArgs<T> : EventArgs where T : new()
    {
        /// <summary>
        /// Gets the item.
        /// </summary>
        public IEnumerable<T> Items { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OzItemListArgs"/> class.
        /// </summary>
        /// <param name="item">The item.</param>
        public OzItemListArgs(T item) : this(new T[] { item })
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OzItemListArgs"/> class.
        /// </summary>
        /// <param name="items">The items.</param>
        public OzItemListArgs(IEnumerable<T> items)
        {
            // The sequence is stored as given. A lazy query is therefore evaluated again each time
            // Items is enumerated. The single-item constructor wraps its item in a one-element
            // array.
            Items = items;
        }

    }
}
