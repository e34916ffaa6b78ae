/*
 * A constraint that accepts an item unless it is an OzPower whose OwnerAllowed check fails for the
 * owner given at construction.
 */
namespace Ozeki
{
    //PowerOwnerAllowedConstraint
    internal class OzConstraint_PowerOwnerAllowed<T> : OzConstraint<T> where T : OzManagedItem, new()
    {
        private readonly OzManagedItem _owner;

        public OzConstraint_PowerOwnerAllowed(OzManagedItem owner)
        {
            _owner = owner;
        }

        public override bool Add(T item)
        {
            OzPower p = item as OzPower;
            // Items that are not powers are accepted without any check, and so is everything when
            // no owner was given.
            if (p == null)
            {
                return true;
            }

            if (_owner == null)
            {
                return true;
            }

            return p.OwnerAllowed(_owner); 
        }

        public override string ToString()
        {
            return "This power is not allowed for the current owner.";
        }
    }
}
