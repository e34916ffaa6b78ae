using System;
using System.Linq.Expressions;

namespace Ozeki
{
    /// <summary>
    ///     This class implements the 'one connection per type' integrity rule for many to one relationships.
    /// </summary>
    /// <typeparam name="T">Type of the connection which is to be constraint</typeparam>
    public class OzConstraint_ConnectionTypeCount<T> : OzConstraint<OzC>
    {
        /// <summary>
        ///     Number of connections allowed
        /// </summary>
        private int _connectionCount;

        /// <summary>
        ///     Check if we are allowed to add <code>item</code> to the container.
        /// </summary>
        /// <param name="item">item to be added.</param>
        /// <returns><code>true</code> if the item can be added, <code>false</code> otherwise.</returns>
        public override bool Add(OzC item)
        {
            // Items that are not of type T are outside this rule and are always accepted.
            if (!(item is T)) return true;
            // The count runs over every connection in the manager, so it includes connections of
            // type T added before this constraint was registered.
            OzQuery<OzC> q = OzConnectionManager.Instance.Select();
            ParameterExpression x = Expression.Parameter(typeof(OzC), "x");
            // The add is refused once the existing count reaches the limit; for example, with a
            // limit of 1 and one connection of type T already present, the count 1 is not below 1,
            // so the add fails.
            return q.Count(Expression.Lambda<Func<OzC, bool>>
                (
                 Expression.TypeIs(x, typeof(T)),
                 x)
            ) < _connectionCount;
        }

        /// <summary>
        ///     Create a <code>OzConstraint_ConnectionTypeCount</code> object.
        /// </summary>
        /// <param name="connectionCount">Number of connections allowed</param>
        public OzConstraint_ConnectionTypeCount(int connectionCount) { _connectionCount = connectionCount; }

        /// <summary>
        ///     Get the current state in a string format.
        /// </summary>
        /// <returns>Current state of the conconstraint, represented in a string</returns>
        public override string ToString() { return "You have reached the allowed number of connections of this type."; }
    }
}
