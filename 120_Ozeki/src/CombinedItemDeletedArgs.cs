/*
 * Event data that carries the list item that was deleted.
 */
using System;

namespace Ozeki
{
    public class CombinedItemDeletedArgs : EventArgs
    {
        public OzCombinedListItem Item { get; private set; }

        public CombinedItemDeletedArgs(OzCombinedListItem item)
        {
            Item = item;
        }
    }
}
