using System;
using System.Reflection;

namespace Ozeki
{
    /// <summary>
    /// Rejects the chnage of 'Settings' if the job is Managed.
    /// Not that we should ever reach this point, since editing settings but be disabled in such cases.
    /// This is just a for-your-info-ad-hock-constraint.
    /// </summary>
    internal class OzConstraint_RejectJobUpdate<T> : OzConstraint<T> where T : OzDialerJob, new()
    {
        /// <summary>
        /// The update is allowed only for items not yet in the manager, such as a job being added;
        /// once a job is stored, every property update is refused.
        /// </summary>
        public override bool Update(T item, PropertyInfo info, object propValue)
        {
            if (!ItemManager.Contains(item))
                return true;
            return false;
        }

        /// <summary>
        /// This text is what is reported when the constraint rejects an update.
        /// </summary>
        public override string ToString()
        {
            return "Job cannot be updated!";
        }
    }
}
