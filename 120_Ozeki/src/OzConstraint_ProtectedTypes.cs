/*
 * Blocks adding and removing items whose runtime type is in a registered list, while updates
 * always pass. Types are compared exactly, so an instance of a subclass of a protected type is not
 * matched. Every access to the list is done under a lock on the list itself.
 */
using System;
using System.Security.AccessControl;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzConstraint_ProtectedTypes<T> : OzConstraint<T> where T : OzManagedItem, new()
    {
        /// <summary>
        /// Locked in each access because List gives no protection against concurrent use.
        /// </summary>
        private List<Type> ProtectedTypes = new List<Type>();

        public OzConstraint_ProtectedTypes()
            : base()
        {

        }

        public void AddProtectedType(Type t)
        {
            lock (ProtectedTypes)
            {
                // A type registered twice is stored once.
                if (!ProtectedTypes.Contains(t))
                {
                    ProtectedTypes.Add(t);
                }
            }
        }

        public override bool Add(T item)
        {
            lock (ProtectedTypes)
            {
                foreach (Type type in ProtectedTypes)
                {
                    if (item.GetType() == type)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Items of protected types may still be updated.
        /// </summary>
        public override bool Update(T item)
        {
            return true;
        }

        public override bool Remove(T item)
        {
            lock (ProtectedTypes)
            {
                foreach (Type type in ProtectedTypes)
                {
                    if (item.GetType() == type)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public override string ToString()
        {
            return "This type is protected. It must exist as a single instance.";
        }

    }
}
