/*
 * Decides whether an OzCountry may be removed or updated, and allows each change whenever IsLocked
 * reports the item as unlocked.
 */
using Ozeki;
using System.Reflection;

namespace Ozeki {
    #region OzConstraint_LockCountry

    public class OzConstraint_LockCountry : OzConstraint<OzCountry> {
        public override bool Remove(OzCountry item) {
            return !IsLocked(item);
        }

        public override bool Update(OzCountry item) {
            return !IsLocked(item);
        }

        public override bool Update(OzCountry item, PropertyInfo info, object propValue) {
            return !IsLocked(item);
        }

        /// <summary>
        /// Returns false for every country as written, so Remove and both Update overloads return
        /// true.
        /// </summary>
        private bool IsLocked(OzCountry item) {
            return false;
        }

        public override string ToString() {
            return "Cannot modify or delete Country, because it is used in a customer.";
        }
    }
    #endregion
}
