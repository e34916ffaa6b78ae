/*
 * Refuses to add an item when the manager already holds an item whose runtime type has the same
 * simple name. Updates and removals use the permissive base.
 */
using System;
using System.Security.AccessControl;
using System.Linq;
using System.Linq.Expressions;
namespace Ozeki
{
    public class OzConstraint_UniqueTypes<T> : OzConstraint<T> where T : OzManagedItem, new()
    {
        public OzConstraint_UniqueTypes() : base()
        {

        }

        private bool Contains(T item)
        {

            // Type.Name carries no namespace, so types with the same name from different
            // namespaces collide.
            string name = item.GetType().Name;
            Expression<Func<T, bool>> exp = x => x.GetType().Name == name;
            return ItemManager.Select().Where(exp).Length > 0;
        }

        public override bool Add(T item)
        {
            return !Contains(item);
        }

        public override string ToString()
        {
            return "Multiple instances are not allowed!";
        }
    }
}
