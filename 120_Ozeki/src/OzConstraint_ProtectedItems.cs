/*
 * Guards single items by ID. A protected item can never be removed, and it can be updated only if
 * it was registered as modifiable. Adding is always allowed, and IDs not in the dictionary pass
 * every check.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Collections.Concurrent;

namespace Ozeki
{
    public class OzConstraint_ProtectedItems<T> : OzConstraint<T> where T : OzManagedItem,new()
    {
        /// <summary>
        /// Maps an item ID to whether that protected item may still be updated. The concurrent
        /// dictionary lets registrations and checks come from several threads.
        /// </summary>
        public ConcurrentDictionary<string, bool> ProtectedItems = new ConcurrentDictionary<string, bool>();

        public OzConstraint_ProtectedItems() : base()
        {
        }

        public void AddProtectedItem(T t)
        {
            // Registering an ID a second time keeps its first flag, so a plain protection is not
            // turned into a modifiable one.
            if (!this.ProtectedItems.ContainsKey(t.ID))
            {
                this.ProtectedItems.TryAdd(t.ID, false);
            }
        }

        public void AddProtectedModifiableItem(T t)
        {
            if (!this.ProtectedItems.ContainsKey(t.ID))
            {
                this.ProtectedItems.TryAdd(t.ID, true);
            }
        }

        public void DeleteProtectionFlag(T item)
        {
            if (this.ProtectedItems.ContainsKey(item.ID))
            {
                bool value;
                ProtectedItems.TryRemove(item.ID, out value);
            }
        }

        public override bool Add(T item)
        {
            return true;
        }

        public override bool Update(T item)
        {
            // For example, an ID added with AddProtectedModifiableItem returns true here, and one
            // added with AddProtectedItem returns false.
            if (!this.ProtectedItems.ContainsKey(item.ID)) return true;

            return this.ProtectedItems[item.ID];
        }

        public override bool Update(T item, PropertyInfo info, object propValue)
        {
            // The changed property and its new value are ignored; only the item's ID decides.
            return Update(item);
        }

        public override bool Remove(T item)
        {
            // Removal is refused for every protected ID, whether it is modifiable or not.
            if (this.ProtectedItems.ContainsKey(item.ID))
            {
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            return "This item is protected.";
        }
    }
}
