/*
 * Permissive base for item-manager constraints: each hook (Add, Remove and both Update overloads)
 * returns true to allow the change, and subclasses override a hook to return false and veto it.
 * AssignToItemmanager stores the manager that subclasses query for existing items.
 */
using System;
using System.Reflection;

namespace Ozeki
{
    [Serializable]
    public class OzConstraint<T> where T : OzManagedItem, new()
    {
        /// <summary>
        /// Null until AssignToItemmanager runs, so subclasses that query it need that call first.
        /// </summary>
        protected OzItemManager<T> ItemManager;

        public OzConstraint()
        {

        }

        public virtual void AssignToItemmanager(OzItemManager<T> itemManager)
        {
            ItemManager = itemManager;
        }

        public virtual bool Add(T item)
        {
            return true;
        }

        public virtual bool Remove(T item)
        {
            return true;
        }

        public virtual bool Update(T item)
        {
            return true;
        }

        public virtual bool Update(T item,PropertyInfo info, object propValue){
            return true;
        }
    }
}
