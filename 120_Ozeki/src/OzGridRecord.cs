using System;
using System.Collections;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// One grid row: the listed item and its cells in column order. ID is the item's ID, so
    /// selections can be kept by ID; a record without an item (the placeholder row) has no ID.
    /// </summary>
    public class OzGridRecord : IEnumerable<OzGridCell>, IDisposable
    {
        private List<OzGridCell> _cells = new List<OzGridCell>();

        public OzManagedItem Object { get; set; }

        public bool Selectable { get; set; } = true;

        public bool? IsSelected { get; set; }

        /// <summary>
        /// A row not yet stored in the manager, e.g. one being added.
        /// </summary>
        public bool IsTemp { get; set; }

        public OzGridRecord()
        {
        }

        public OzGridRecord(OzManagedItem item)
        {
            Object = item;
        }

        public string ID
        {
            get { return Object?.ID; }
        }

        public void Add(OzGridCell cell)
        {
            _cells.Add(cell);
        }

        public List<OzGridCell> GetCells()
        {
            return _cells;
        }

        public IEnumerator<OzGridCell> GetEnumerator()
        {
            return (_cells ?? new List<OzGridCell>()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Drops the cells and the item reference; the item itself is not disposed.
        /// </summary>
        public void Dispose()
        {
            _cells?.Clear();
            _cells = null;
            Object = null;
        }
    }
}
