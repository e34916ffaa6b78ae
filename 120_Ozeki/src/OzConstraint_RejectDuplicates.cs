/*
 * Rejects an add or update when another item in the manager already holds the same value for a
 * selected property. The selector lambda is turned into an equality query that runs against the
 * assigned ItemManager, so AssignToItemmanager must run before any check.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;


namespace Ozeki
{
    public class OzConstraint_RejectDuplicates<T> : OzConstraint<T> where T : OzManagedItem, new()
    {

        /// <summary>
        /// The selector. Its body must be a direct property access such as x.Name, because
        /// ContainsValue(T) and Contains cast it to a member expression.
        /// </summary>
        LambdaExpression _tempExpression;

        public OzConstraint_RejectDuplicates(LambdaExpression expression)
        {
            _tempExpression = expression;
        }

        /// <summary>
        /// The same for a selector written as a lambda on a text property, such as x =&gt; x.Name.
        /// </summary>
        public OzConstraint_RejectDuplicates(Expression<Func<T, string>> expression)
            : this((LambdaExpression)expression)
        {
        }

        private bool ContainsValue(object value, T item)
        {
            try
            {
                // Reuses the selector's body and parameter to build a predicate. For x => x.Name
                // and the value "abc", it becomes x => x.Name == "abc".
                Expression<Func<T, bool>> exp = Expression.Lambda<Func<T, bool>>(Expression.Equal(_tempExpression.Body, Expression.Constant(value)), new ParameterExpression[] { _tempExpression.Parameters[0] });

                T t = ItemManager.Select().Where(exp).First();
                if (t == null) return false;
                // Only the first match is compared. If that match is the item being checked, the
                // value counts as its own.
                if (t.ID == item.ID) return false;
                if (t == default(T)) return false;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception during the lookup is read as no duplicate, so the change is
                // allowed.
                return false;
            }
        }

        private bool ContainsValue(T item)
        {
            PropertyInfo propInf = (PropertyInfo)((MemberExpression)_tempExpression.Body).Member;
            object value = propInf.GetValue(item);
            return ContainsValue(value, item);
        }

        private bool Contains(T item, PropertyInfo info, object propValue)
        {
            MemberExpression hagyomanyos = _tempExpression.Body as MemberExpression;
            // A change to any property other than the selected one never counts as a duplicate.
            // With x => x.Name, an update of another property passes.
            if (info.Name != hagyomanyos.Member.Name) return false;
            return ContainsValue(propValue, item);
        }

        public override bool Add(T item)
        {
            return !ContainsValue(item);
        }

        public override bool Update(T item)
        {
            return !ContainsValue(item);
        }

        public override bool Update(T item, PropertyInfo info, object propValue)
        {
            return !Contains(item, info, propValue);
        }

        public override string ToString()
        {
            return "Reject duplicates!";
        }
    }
}
