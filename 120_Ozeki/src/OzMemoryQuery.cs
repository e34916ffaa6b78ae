/*
 * Runs item queries on an in-memory list. Where, OrderBy/ThenBy, GroupBy and Limit each replace
 * the working sequence _items, and Query() materializes it through GetItems. _ordered holds the
 * last IOrderedEnumerable so that ThenBy can extend it, and it is cleared by any step that
 * reshapes the list. IsSortedFlag marks that an explicit order or a Limit has already fixed the
 * sequence; when neither applies, GetItems arranges the result by SortedIDList. Select() resets
 * everything to the source list so the query object can be reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Ozeki
{
    /// <summary>
    /// A query over items held in memory: each call narrows, orders or cuts the working list, and
    /// Query() returns what is left (in SortedIDList order when one is given).
    /// </summary>
    public class OzMemoryQuery<T> : OzQuery<T> where T : OzManagedItem, new()
    {
        /// <summary>
        /// The list given to the constructor. It is never replaced, and Select() starts over from
        /// it.
        /// </summary>
        private readonly List<T> _source;
        /// <summary>
        /// Working sequence. It may be lazy (after OrderBy) and is re-enumerated by Length, Count
        /// and the aggregates.
        /// </summary>
        private IEnumerable<T> _items;
        /// <summary>
        /// Non-null only right after OrderBy or ThenBy; it lets ThenBy add a secondary key.
        /// </summary>
        private IOrderedEnumerable<T> _ordered;

        public OzMemoryQuery(List<T> items)
        {
            _source = items ?? new List<T>();
            _items = _source;
        }

        /// <summary>
        /// Without an explicit order the items come in SortedIDList order (unlisted ones last).
        /// </summary>
        protected override List<T> GetItems()
        {
            List<T> items = _items.ToList();
            // An explicit order or a Limit result is kept as it is; the ID list orders only a
            // sequence that nothing else has sorted.
            if (SortedIDList == null || SortedIDList.Count == 0 || _ordered != null || IsSortedFlag)
            {
                return items;
            }
            // If an ID repeats in SortedIDList, its last position wins.
            Dictionary<string, int> pos = new Dictionary<string, int>();
            for (int i = 0; i < SortedIDList.Count; i++)
            {
                pos[SortedIDList[i]] = i;
            }
            // Listed items sort by their list position, and unlisted ones get Count plus their own
            // index, so they follow in their current order. For example, list [c, a] and items [a,
            // b, c] give keys a=1, b=2+1=3, c=0, so the result is [c, a, b].
            return items.Select((x, i) => new { x, i })
                .OrderBy(a => pos.TryGetValue(a.x.ID, out int p) ? p : SortedIDList.Count + a.i)
                .Select(a => a.x).ToList();
        }

        public override OzQuery<T> Select()
        {
            // Clears every earlier step; the source list itself is not copied.
            _items = _source;
            _ordered = null;
            IsSortedFlag = false;
            return this;
        }

        public override List<TResult> Select<TResult>(Expression<Func<T, TResult>> expression)
        {
            Func<T, TResult> f = expression.Compile();
            // Projects the final, ordered result rather than the raw working sequence.
            return Query().Select(f).ToList();
        }

        public override OzQuery<T> Where(Expression<Func<T, bool>> condition)
        {
            if (condition == null)
            {
                return this;
            }
            Func<T, bool> f = condition.Compile();
            // ToList materializes the filtered list so later steps see fixed contents, and null
            // items are dropped. An order already applied stays in the list, but ThenBy can no
            // longer extend it.
            _items = _items.Where(x => x != null && f(x)).ToList();
            _ordered = null;
            return this;
        }

        /// <summary>
        /// An explicit order replaces the ID-list order.
        /// </summary>
        public override OzQuery<T> OrderBy<Tkey>(Expression<Func<T, Tkey>> orderBy)
        {
            // Deferred: the key is evaluated only when the result is enumerated.
            _ordered = _items.OrderBy(orderBy.Compile());
            _items = _ordered;
            IsSortedFlag = true;
            return this;
        }

        public override OzQuery<T> OrderByDescending<Tkey>(Expression<Func<T, Tkey>> orderBy)
        {
            _ordered = _items.OrderByDescending(orderBy.Compile());
            _items = _ordered;
            IsSortedFlag = true;
            return this;
        }

        public override OzQuery<T> ThenBy<TKey>(Expression<Func<T, TKey>> thenBy)
        {
            if (_ordered == null)
            {
                // ThenBy without a previous OrderBy acts as OrderBy.
                return OrderBy(thenBy);
            }
            _ordered = _ordered.ThenBy(thenBy.Compile());
            _items = _ordered;
            return this;
        }

        public override OzQuery<T> ThenByDescending<Tkey>(Expression<Func<T, Tkey>> thenBy)
        {
            if (_ordered == null)
            {
                return OrderByDescending(thenBy);
            }
            _ordered = _ordered.ThenByDescending(thenBy.Compile());
            _items = _ordered;
            return this;
        }

        public override OzQuery<T> GroupBy<Tkey>(Expression<Func<T, Tkey>> groupBy)
        {
            Func<T, Tkey> f = groupBy.Compile();
            // Keeps the first item of each key, in the order the keys first appear.
            _items = _items.GroupBy(f).Select(g => g.First()).ToList();
            return this;
        }

        /// <summary>
        /// Keeps count items from startIndex on, taken in the final order; a negative start counts
        /// from the end.
        /// </summary>
        public override OzQuery<T> Limit(int startIndex, int count, int? length = null)
        {
            // Cuts from Query(), so SortedIDList order is applied before the cut. The cut list is
            // then marked sorted so it is not reordered again.
            List<T> ordered = Query();
            if (startIndex < 0)
            {
                // For example, start -3 with 10 items gives 7 (the last three), and -15 gives 0.
                startIndex = Math.Max(0, ordered.Count + startIndex);
            }
            if (count < 0)
            {
                // A negative count gives an empty result instead of an error.
                count = 0;
            }
            // A start past the end yields an empty list.
            _items = ordered.Skip(startIndex).Take(count).ToList();
            _ordered = null;
            IsSortedFlag = true;
            return this;
        }

        public override T First()
        {
            return Query().FirstOrDefault();
        }

        public override int Length
        {
            // Counts the working sequence without applying SortedIDList, since order does not
            // change the count.
            get { return _items.Count(); }
        }

        public override int QueryCountFast()
        {
            return _items.Count();
        }

        public override int Count(Expression<Func<T, bool>> condition)
        {
            if (condition == null)
            {
                return Length;
            }
            Func<T, bool> f = condition.Compile();
            // Null items never match, as in Where.
            return _items.Count(x => x != null && f(x));
        }

        public override TResult SingleOrDefault<TResult>(Expression<Func<T, bool>> where, Expression<Func<T, TResult>> property)
        {
            Func<T, bool> w = where.Compile();
            // Takes the first match, so duplicates do not throw as Enumerable.SingleOrDefault
            // would.
            T item = _items.FirstOrDefault(x => x != null && w(x));
            return item == null ? default(TResult) : property.Compile()(item);
        }

        public override int Sum(Expression<Func<T, int>> condition)
        {
            return _items.Sum(condition.Compile());
        }

        public override double Sum(Expression<Func<T, double>> condition)
        {
            return _items.Sum(condition.Compile());
        }

        public override double Average(Expression<Func<T, double>> condition)
        {
            // An empty sequence gives 0.0 instead of the exception Enumerable.Average throws.
            return _items.Any() ? _items.Average(condition.Compile()) : 0.0;
        }

        public override TResult Min<TResult>(Expression<Func<T, TResult>> condition)
        {
            // An empty sequence gives default(TResult), for example 0 for int or null for a
            // reference type.
            return _items.Any() ? _items.Min(condition.Compile()) : default(TResult);
        }

        public override TResult Max<TResult>(Expression<Func<T, TResult>> condition)
        {
            return _items.Any() ? _items.Max(condition.Compile()) : default(TResult);
        }

        /// <summary>
        /// Orders by the list column the filter names.
        /// </summary>
        protected override Expression<Func<T, object>> GetOrderClause(OzItemFilter<T> filter)
        {
            // No direction or no property name means no ordering.
            if (filter.Order == null || filter.Order.Direction == OzOrderDirection.None || string.IsNullOrEmpty(filter.Order.PropertyName))
            {
                return null;
            }
            OzEntityDescription ed = OzEntityDescription.Create(typeof(T));
            // The filter's name is matched first against the list attribute names; if none
            // matches, it is tried as a property name of T.
            OzPropertyDesc prop = ed.ListProperties.FirstOrDefault(x => x.ListAttr.Name == filter.Order.PropertyName);
            PropertyInfo info = prop != null ? prop.Info : typeof(T).GetProperty(filter.Order.PropertyName);
            if (info == null)
            {
                return null;
            }
            // An unknown name yields null, the same as no order.
            return GetPredicateFromProperty(info, Expression.Parameter(typeof(T), "x"));
        }

        /// <summary>
        /// Matches the items whose text of any listed column contains the search text (ignoring
        /// case).
        /// </summary>
        protected override Expression SelectWhere(OzItemFilter filter, OzEntityDescription ed)
        {
            // Lowercased once. An empty search matches every item that has at least one non-null
            // listed value.
            string search = (filter.SearchText ?? "").ToLower();
            // Only readable, non-indexed properties are kept, because GetValue without index
            // arguments fails on indexers.
            List<PropertyInfo> props = ed.ListProperties.Select(x => x.Info).Where(x => x != null && x.CanRead && x.GetIndexParameters().Length == 0).ToList();
            // One matching listed column is enough for an item to match.
            Expression<Func<T, bool>> exp = x => props.Any(p => valueContains(p, x, search));
            return exp;
        }

        private static bool valueContains(PropertyInfo p, T item, string search)
        {
            try
            {
                object v = p.GetValue(item);
                // Compares the lowercased ToString text; for example, search "ABC" matches the
                // value "xAbcx".
                return v != null && v.ToString().ToLower().Contains(search);
            }
            catch (Exception)
            {
                // A getter that throws counts as no match instead of failing the whole search.
                return false;
            }
        }
    }
}
