using System;

namespace Ozeki
{
    /// <summary>
    /// Contains informations about the added, or removed OzManagedItem object.
    /// </summary>
    public class ItemEventArgs : EventArgs
    {

        public OzManagedItem Item { get; private set; }
        public OzUpdateEventType UpdateType { get; private set; }

        /// <summary>
        /// UpdateType stays Undefined when the caller does not give the kind of update.
        /// </summary>
        public ItemEventArgs(OzManagedItem item, OzUpdateEventType type = OzUpdateEventType.Undefined)
        {
            Item = item;
            UpdateType = type;
        }

    }
}
