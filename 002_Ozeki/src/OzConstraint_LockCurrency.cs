/*
 * Decides whether a currency may be removed or updated: each override returns the negation of
 * IsLocked, so true allows the change, and ToString returns the text explaining a blocked change.
 */
using System.Reflection;

namespace Ozeki
{
    public class OzConstraint_LockCurrency : OzConstraint<OzCurrency>
    {
        public override bool Remove(OzCurrency item)
        {
            return !IsLocked(item);
        }

        public override bool Update(OzCurrency item)
        {
            return !IsLocked(item);
        }

        /// <summary>
        /// The property and the new value are not consulted; the decision depends on the item
        /// alone.
        /// </summary>
        public override bool Update(OzCurrency item, PropertyInfo info, object propValue)
        {
            return !IsLocked(item);
        }

        private bool IsLocked(OzCurrency item)
        {
            string id = item.ID;
            return false;
        }

        public override string ToString()
        {
            return "Cannot modify or delete Currency, because it is used in another entity.";
        }
    }
}
