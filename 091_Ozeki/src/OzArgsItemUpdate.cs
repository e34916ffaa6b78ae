/*
 * Event arguments that carry the item that changed and the kind of update, as raised by
 * OzManagedItem.CallOnUpdated.
 */
using System;

namespace Ozeki
{
    public class OzArgsItemUpdate : EventArgs
    {
        public OzManagedItem Item;
        public OzUpdateEventType UpdateEventType;
        
        public OzArgsItemUpdate(OzManagedItem item, OzUpdateEventType updateEventType)
        {
            Item = item;
            UpdateEventType = updateEventType;
        }
    }
}
