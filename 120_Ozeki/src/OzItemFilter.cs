using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Ozeki
{
    /// <summary>
    /// The paging, ordering and search state of a list view: which slice of the items is shown
    /// (Start, Count), how many match in all (Total, filled by the query), the search text, the
    /// order and the hidden columns. The generic subclass adds the item conditions.
    /// </summary>
    [Serializable]
    public class OzItemFilter : IDisposable
    {
        /// <summary>
        /// Index of the first item to return.
        /// </summary>
        public int Start;

        /// <summary>
        /// Number of items to return; a new filter does not limit.
        /// </summary>
        public int Count = int.MaxValue;

        /// <summary>
        /// Number of items matching the filter, set when a query runs.
        /// </summary>
        public int Total;

        public string SearchText;

        public OzItemOrder Order = new OzItemOrder();

        public List<int> HiddenColumnsIndexes = new List<int>();

        /// <summary>
        /// Whether the items are ordered by the query itself or after it.
        /// </summary>
        public OzSortMode SortMode;

        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// An item filter with conditions on T; an item passes when it meets every condition added.
    /// </summary>
    [Serializable]
    public class OzItemFilter<T> : OzItemFilter
    {
        private readonly List<Expression<Func<T, bool>>> _conditions = new List<Expression<Func<T, bool>>>();

        /// <summary>
        /// A condition that always applies besides the added ones (e.g. hiding system items).
        /// </summary>
        public Expression<Func<T, bool>> Default;

        public void Add(Expression<Func<T, bool>> condition)
        {
            if (condition == null)
            {
                return;
            }
            lock (_conditions)
            {
                _conditions.Add(condition);
            }
        }

        public void Remove(Expression<Func<T, bool>> condition)
        {
            lock (_conditions)
            {
                _conditions.Remove(condition);
            }
        }

        /// <summary>
        /// Drops every condition, the default one too.
        /// </summary>
        public void Clear()
        {
            lock (_conditions)
            {
                _conditions.Clear();
            }
            Default = null;
        }

        /// <summary>
        /// All conditions joined with AND; null when there are none.
        /// </summary>
        public Expression<Func<T, bool>> CombinedExpression()
        {
            Expression<Func<T, bool>> res = Default;
            lock (_conditions)
            {
                foreach (var c in _conditions)
                {
                    res = res.And(c);
                }
            }
            return res;
        }

        public override void Dispose()
        {
            lock (_conditions)
            {
                _conditions.Clear();
            }
            base.Dispose();
        }
    }
}
