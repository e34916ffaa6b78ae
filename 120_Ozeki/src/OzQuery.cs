/*
 * Serves as the base for queries over OzManagedItem items. Almost all query operators (Where,
 * OrderBy, Limit, Select, Sum, Min and the rest) return this query or a default value here and
 * only gain effect in a subclass. They are called for their effect on the query and their return
 * values are often ignored, so each call changes the one query object and call order matters. The
 * concrete work done here is fetching with GetItems, reordering by SortedIDList, and SelectItems.
 * SelectItems turns an OzItemFilter into a where clause, a total count, an order and a page before
 * running Query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Ozeki
{
	/// <summary>
	/// Class to query Ozeki Items on different framework. T type extends <see cref="OzManagedItem"/>
	/// </summary>
	public class OzQuery<T>
			where T : OzManagedItem, new()
	{
		/// <summary>
		/// Type of the "inner" item. If Item is a wrapper around another type, the ItemType property stores what type is wrapped.
		/// </summary>
		public static readonly Type ItemType = typeof(T);

		#region cashed method for query evaluations
		protected static MethodInfo contains_method = typeof(string).GetMethod("Contains", new Type[] { typeof(string) });
		protected static MethodInfo to_string_method = typeof(object).GetMethod("ToString");

		protected static MethodInfo to_lower = typeof(string).GetMethod("ToLower", Type.EmptyTypes);
		#endregion

		/// <summary>
		/// Gets all the items that can be a subject of query. Should be overriden for implementations.
		/// </summary>
		/// <returns></returns>
		protected virtual List<T> GetItems() { return null; }

		/// <summary>
		/// Executes the query and returns the items ordered by the id list. Never returns null.
		/// </summary>
		/// <returns></returns>
		/// <summary>
		/// The first item of the query, or the default when there is none.
		/// </summary>
		public T FirstOrDefault()
		{
			// Runs the whole Query and takes its first item; with no items this is null, as T is a
			// class through the OzManagedItem constraint.
			return Query().FirstOrDefault();
		}

		public List<T> Query()
		{
			// A null from GetItems, which the base version always returns, becomes an empty list
			// below, so Query never returns null.
			List<T> items = GetItems();
			List<T> sorted = SortingElements(items == null ? null : items.ToList());
			if (sorted == null)
				return new List<T>();
			// Together with the ToList in the call above, this makes a new list each time, so the
			// caller never holds the list object that GetItems returned.
			return sorted.ToList();
		}

		/// <summary>
		/// Counts the items that can be a subject of query.
		/// </summary>
		/// <returns></returns>
		public virtual int QueryCountFast()
		{
			// Skips sorting and counts GetItems directly; GetItems must return a list here, as
			// Enumerable.Count throws on null.
			return GetItems().Count();
		}

		protected bool IsSortedFlag = false;

		/// <summary>
		/// Ordered list of ids. If IDs are not specified, the query sets is unordered.
		/// </summary>
		public List<string> SortedIDList = null;

		/// <summary>
		/// Select all elements of the query. Gets replaced by override for implementation for different frameworks.
		/// </summary>
		/// <returns></returns>
		public virtual OzQuery<T> Select() { return this; }

		/// <summary>
		/// Query the given property of all the objects of the query.
		/// </summary>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="expression"></param>
		/// <returns></returns>
		public virtual List<TResult> Select<TResult>(Expression<Func<T, TResult>> expression)
		{
			// SingleOrDefault reads Count on this result, so an override used with it must return
			// a list.
			return null;
		}

		/// <summary>
		/// Implementation of the where linq call. It's a filter condition for the query.
		/// </summary>
		/// <param name="condition"></param>
		/// <returns></returns>
		public virtual OzQuery<T> Where(Expression<Func<T,bool>> condition) { return this; }

		/// <summary>
		/// Orders the query set in an ascending manner
		/// </summary>
		/// <typeparam name="Tkey">Type of the property which is used for the ordering</typeparam>
		/// <param name="orderBy">Property to sort by</param>
		/// <returns>Query with the orderBy condition</returns>
		/// <code language="cs">
		/// <![CDATA[
		///	context.Files.Select().OrderBy(f => f.ID).Execute();
		/// ]]></code>
		/// <code language="vb">
		/// <![CDATA[
		///	context.Files.Select().OrderBy(Function(f) f.ID).Execute()
		/// ]]></code>
		public virtual OzQuery<T> OrderBy<Tkey>(Expression<Func<T,Tkey>> orderBy) { return this; }

		/// <summary>
		/// Orders the query set in an descending manner
		/// </summary>
		/// <typeparam name="Tkey">Type of the property which is used for the ordering</typeparam>
		/// <param name="orderBy">Property to sort by</param>
		/// <returns>Query with the orderBy condition</returns>
		/// <code language="cs">
		/// <![CDATA[
		///	context.Files.Select().OrderByDescending(f => f.ID).Execute();
		/// ]]></code>
		/// <code language="vb">
		/// <![CDATA[
		///	context.Files.Select().OrderByDescending(Function(f) f.ID).Execute()
		/// ]]></code>
		public virtual OzQuery<T> OrderByDescending<Tkey>(Expression<Func<T,Tkey>> orderBy) { return this; }

		
		/// <summary>
		/// Sort query in an ascending manner
		/// </summary>
		/// <typeparam name="TKey">Sorting Criteria Property Type</typeparam>
		/// <param name="thenBy">Ordering property</param>
		/// <returns>Ordering query</returns>
		/// <code language="cs">
		/// <![CDATA[
		///	context.Files.Select().OrderBy(f => f.ID).ThenBy(f => f.Name).Execute();
		/// ]]></code>
		/// <code language="vb">
		/// <![CDATA[
		///	context.Files.Select().OrderBy(Function(f) f.ID).ThenBy(Function(f) f.Name).Execute()
		/// ]]></code>
		public virtual OzQuery<T> ThenBy<TKey>(Expression<Func<T,TKey>> thenBy) { return this; }
		
		
		/// <summary>
		/// Sort query in a descending manner
		/// </summary>
		/// <typeparam name="Tkey">Sorting Criteria Property Type</typeparam>
		/// <param name="thenBy">Ordering property</param>
		/// <returns>Ordering query</returns>
		/// <code language="cs">
		/// <![CDATA[
		///	context.Files.Select().OrderByDescending(f => f.ID).ThenByDescending(f => f.Name).Execute();
		/// ]]></code>
		/// <code language="vb">
		/// <![CDATA[
		///	context.Files.Select().OrderByDescending(Function(f) f.ID).ThenByDescending(Function(f) f.Name).Execute()
		/// ]]></code>
		public virtual OzQuery<T> ThenByDescending<Tkey>(Expression<Func<T,Tkey>> thenBy) { return this; }

		/// <summary>
		/// Grouping query
		/// </summary>
		/// <typeparam name="Tkey">Grouping criteria property type</typeparam>
		/// <param name="groupBy">Property to group</param>
		/// <returns>Grouping query</returns>
		/// <code language="cs">
		///	context.Files.Select().GroupBy(f => f.RecentFileStorageResult).Execute();
		/// </code>
		/// <code language="vb">
		/// <![CDATA[
		///	context.Files.Select().GroupBy(Function(f) f.RecentFileStorageResult).Execute()
		/// ]]></code>
		public virtual OzQuery<T> GroupBy<Tkey>(Expression<Func<T,Tkey>> groupBy) { return this; }

		/// <summary>
		/// Select first or default value of a given property
		/// </summary>
		/// <typeparam name="TResult">Return value type</typeparam>
		/// <param name="where">Condition</param>
		/// <param name="property">Property to be selected</param>
		/// <returns>First or default value of the given property after the where condition is executed over all elements</returns>
		/// <code language="cs">
		/// <![CDATA[
		///	context.Files.SingleOrDefault(
		///										f => f.RecentFileStorageResult.Name == name.Trim(), 
		///	  								    f => f.ID);
		/// ]]></code>
		/// <code language="vb">
		/// <![CDATA[
		///	context.Files.SingleOrDefault(
		///										Function(f) f.RecentFileStorageResult.Name == name.Trim(), 
		///	  								    Function(f) f.ID)
		/// ]]></code>
		public virtual TResult SingleOrDefault<TResult>(Expression<Func<T,bool>> where, Expression<Func<T,TResult>> property)
		{
			// Where and Limit run on this same query and their returned query is chained, so any
			// filter or limit an override stores stays on the query for later calls; Limit(1) asks
			// for at most one value.
			List<TResult> r = this.Where(where).Limit(1).Select<TResult>(property);
			if (r.Count > 0) return r[0];
			// No match gives default(TResult), e.g. 0 for int and null for a reference type.
			return default(TResult);
		}

		/// <summary>
		/// Sum of a query based on an item property (with integer type)
		/// </summary>
		/// <param name="condition">Property to sum by</param>
		/// <returns>Value of the property sum</returns>
		/// <code language="cs">
		/// <![CDATA[
		///	context.Files.Sum(f => f.LastAccessed);
		/// ]]></code>
		/// <code language="vb">
		/// <![CDATA[
		///	context.Files.Sum(Function(f) f.LastAccessed)
		/// ]]></code>
		public virtual int Sum(Expression<Func<T,int>> condition) { return 0; }
		
		/// <summary>
		/// Sum of a query based on an item property (with double type)
		/// </summary>
		/// <param name="condition">Property to sum by</param>
		/// <returns>Value of the property sum</returns>
		/// <code language="cs">
		/// <![CDATA[
		///	context.Files.Sum(f => f.LastAccessed);
		/// ]]></code>
		/// <code language="vb">
		/// <![CDATA[
		///	context.Files.Sum(Function(f) f.LastAccessed)
		/// ]]></code>
		public virtual double Sum(Expression<Func<T,double>> condition) { return 0.0; }

		/// <summary>
		/// Average of a query based on an item property (with double type)
		/// </summary>
		/// <param name="condition">Property to average by</param>
		/// <returns>Value of the property average</returns>
		/// <code language="cs">
		/// <![CDATA[
		///	context.Files.Average(f => f.LastAccessed);
		/// ]]></code>
		/// <code language="vb">
		/// <![CDATA[
		///	context.Files.Average(Function(f) f.LastAccessed)
		/// ]]></code>
		public virtual double Average(Expression<Func<T,double>> condition) { return 0.0; }

		/// <summary>
		/// First item of the query
		/// </summary>
		/// <returns>First object in the sequence</returns>
		/// <code language="cs">
		/// <![CDATA[
		///	context.Files.First();
		/// ]]></code>
		/// <code language="vb">
		/// <![CDATA[
		///	context.Files.First()
		/// ]]></code>
		public virtual T First() { return default(T); }


		/// <summary>
		/// Minimum value of the given property after the selection query execution
		/// </summary>
		/// <typeparam name="TResult">Returning value type</typeparam>
		/// <param name="condition">Selected property from the item</param>
		/// <returns>Minimum value of the property</returns>
		/// <code language="cs">
		/// <![CDATA[
		///	context.Files.Min(f => f.Created);
		/// ]]></code>
		/// <code language="vb">
		/// <![CDATA[
		///	context.Files.Min(Function(f) f.Created)
		/// ]]></code>
		public virtual TResult Min<TResult>(Expression<Func<T,TResult>> condition) { return default(TResult); }

		/// <summary>
		/// Maximum value of the given property after the selection query execution
		/// </summary>
		/// <typeparam name="TResult">Returning value type</typeparam>
		/// <param name="condition">Selected property from the item</param>
		/// <returns>Maximum value of the property</returns>
		/// <code language="cs">
		/// <![CDATA[
		///	context.Files.Max(f => f.Created);
		/// ]]></code>
		/// <code language="vb">
		/// <![CDATA[
		///	context.Files.Max(Function(f) f.Created)
		/// ]]></code>
		public virtual TResult Max<TResult>(Expression<Func<T,TResult>> condition) { return default(TResult); }

		
		/// <summary>
		/// Length of the query
		/// </summary>
		public virtual int Length { get { return 0; } }


		/// <summary>
		/// Count of the items in the query after the condition was executed
		/// </summary>
		/// <param name="condition">Condition to count by</param>
		/// <returns>Count after the condition execution on a query</returns>
		/// <code language="cs">
		/// <![CDATA[
		///	context.Files.Count(f => f.LastAccessed == DateTime.Now);
		/// ]]></code>
		/// <code language="vb">
		/// <![CDATA[
		///	context.Files.Count(Function(f) f.LastAccessed == DateTime.Now)
		/// ]]></code>
		public virtual int Count(Expression<Func<T,bool>> condition) { return 0; }


		/// <summary>
		/// Check if an item is contained within the query set by a given property and a condition
		/// </summary>
		/// <param name="condition">Condition to define a property to be searched for</param>
		/// <returns>True if the item is present in the query result. Otherwise or if there is no result returns false.</returns>
		/// <code language="cs">
		/// <![CDATA[
		///	context.Files.Contains(f => f.Name == "test");
		/// ]]></code>
		/// <code language="vb">
		/// <![CDATA[
		///	context.Files.Contains(Function(f) f.Name == "test")
		/// ]]></code>
		public virtual bool Contains(Expression<Func<T,bool>> condition) { return this.Where(condition).First() != null; }

		/// <summary>
		/// Select first objects of the query.
		/// </summary>
		/// <param name="count">Number of items to return</param>
		/// <returns>OzQuery with the limit condition appended</returns>
		public OzQuery<T> Limit(int count) { return this.Limit(0, count); }
		
		/// <summary>
		/// Range of items that the query returns. Eg. get 50 - 60 items of the query result (Start=50, Count=10)
		/// </summary>
		/// <param name="startIndex">First index of the range</param>
		/// <param name="count">Number of items </param>
		/// <param name="length">Length of the totally selected set without limit</param>
		/// <returns></returns>
		public virtual OzQuery<T> Limit(int startIndex, int count, int? length = null) { return this; }

		/// <summary>
		/// Range of the objects that can be selected. Fillable just by OzItemFilter. Overrides the <see cref="Limit(int, int, Nullable{int})"/> method.
		/// </summary>
		/// <param name="filter">OzItemFilter with the start index, total number of elements and count </param>
		/// <returns></returns>
		public virtual OzQuery<T> Limit(OzItemFilter<T> filter)
		{
			// filter.Total is passed as the length; SelectItems sets it just before calling this.
			return Limit(filter.Start, filter.Count, filter.Total);
		}

		/// <summary>
		/// Enumerator implementation of the query
		/// </summary>
		public List<T> EnumerableQuery()
		{
			// Unlike Query, this returns the GetItems list itself when no reordering happens, and
			// null when GetItems returns null.
			return SortingElements(GetItems());
		}

		/// <summary>
		/// Appending the Take(count) or Limit(Count) query with limiting condition and negative start index
		/// </summary>
		/// <param name="count">Items to get from the result set</param>
		/// <returns>Query with the negative startIndex range condition count to length</returns>
		public OzQuery<T> Last(int count)
		{
			// Counts back from Length: with Length 100 and count 10 the range is Limit(90, 10); a
			// count above Length gives a negative start.
			int index = this.Length - count;
			// The return value of Limit is dropped, so this relies on Limit changing this query in
			// place.
			this.Limit(index, count);
			return this;
		}

		#region SelectItems with OzItemFilter

		/// <summary>
		/// Getting items from a query based on an <see cref="OzItemFilter{T}"/> filter.
		/// </summary>
		/// <param name="filter"></param>
		/// <returns></returns>
		public virtual List<T> SelectItems(OzItemFilter<T> filter)
		{
			// No filter means every item, reordered by SortedIDList.
			if (filter == null)
				return this.Query();

			// The where clause is applied before Total is read, so Total counts matches rather
			// than all items; e.g. 230 matches shown as items 50 to 60 still give Total 230.
			Expression<Func<T, bool>> where = GetWhereClause(filter);
			if (where != null)
				this.Where(where);

			// Store total query length
			filter.Total = this.Length;

			// Order
			Expression<Func<T, object>> orderby = GetOrderClause(filter);
			if (orderby != null)
			{
				// Only Ascending and Descending are handled; any other direction value leaves the
				// query unordered.
				switch (filter.Order.Direction)
				{
					case OzOrderDirection.Ascending:
						this.OrderBy(orderby);
						break;
					case OzOrderDirection.Descending:
						this.OrderByDescending(orderby);
						break;
				}
			}

			// The page is taken after filtering and ordering, so Start and Count index the ordered
			// matches.
			this.Limit(filter);

			// Query then applies any SortedIDList reordering to what the overrides return.
			return this.Query();
		}

		/// <summary>
		/// Method to build a where clause of a linq query from the <see cref="OzItemFilter{T}"/> filter.
		/// </summary>
		/// <param name="filter"></param>
		/// <returns></returns>
		public Expression<Func<T, bool>> GetWhereClause(OzItemFilter<T> filter)
		{
			// Starts from the filter's own combined expression, which is returned unchanged when
			// SearchText is null or empty.
			var whereClause = filter.CombinedExpression();
			if (!string.IsNullOrEmpty(filter.SearchText))
			{
				// The entity description of T is built on each call and handed to SelectWhere
				// along with the filter.
				OzEntityDescription oed = OzEntityDescription.Create(typeof(T));
				Expression where = SelectWhere(filter, oed);
				// The as-cast gives null when SelectWhere returns null, as the base version does,
				// or an expression of another type; what happens with a null operand depends on
				// And.
				whereClause = whereClause.And(where as Expression<Func<T, bool>>);
			}
			return whereClause;
		}

		/// <summary>
		/// Method to get an order clause from an <see cref="OzItemFilter{T}"/> filter.
		/// This method should be overridden in a derived class, where the filter is evaluated.
		/// </summary>
		/// <param name="filter"></param>
		/// <returns></returns>
		protected virtual Expression<Func<T, object>> GetOrderClause(OzItemFilter<T> filter)
		{
			// Null here makes SelectItems skip ordering.
			return null;
		}

		/// <summary>
		/// Method to build a where clause of a linq query from the <see cref="OzItemFilter{T}"/> filter.
		/// This method should be overridden in a derived class, where the filter is evaluated.
		/// </summary>
		/// <param name="filter"></param>
		/// <param name="ed"></param>
		/// <returns></returns>
		protected virtual Expression SelectWhere(OzItemFilter filter, OzEntityDescription ed)
		{
			// Null here reaches the And call in GetWhereClause as a null operand.
			return null;
		}

		#endregion

		/// <summary>
		/// Order the query set by the id list alignment. If the elements are not resorted, the order would make no sense.
		/// </summary>
		/// <param name="items"></param>
		/// <returns></returns>
		protected List<T> SortingElements(List<T> items)
		{
			// Items come back unchanged, as the same list object, when there is no ID list, no
			// items, IsSortedFlag is set or the ID list is empty.
			if (SortedIDList == null || items == null)
				return items;

			if (IsSortedFlag || SortedIDList.Count == 0)
				return items;

			// Works on a copy that loses each item once it is placed, so an item is placed at most
			// once; e.g. IDs ["b", "a"] with items a, b, c give b, a, c.
			var temp = items.ToList();
			List<T> result = new List<T>();
			foreach (var i in SortedIDList)
			{
				foreach (var o in temp)
				{
					if (o.ID == i)
					{
						result.Add(o);
						// Removing from temp inside its own foreach works only because the break
						// leaves that loop at once.
						temp.Remove(o);
						break;
					}
				}
			}
			// IDs with no matching item are skipped, and unlisted items follow in their original
			// order.
			result.AddRange(temp); // To add all the other items which were not ID resorted
			return result;
		}

		/// <summary>
		/// Resort the selecter set of elements by the id list
		/// </summary>
		/// <param name="items">Set of elements to resort</param>
		/// <param name="condition">Condition to select from resorted elements</param>
		/// <returns>Resorted and from given condition selected set of elements</returns>
		protected IEnumerable<T> SortingElementsWhere(IEnumerable<T> items, Func<T, bool> condition)
		{
			if (SortedIDList == null || items == null)
				return items == null ? items : items.Where(condition);
			if (IsSortedFlag || SortedIDList.Count == 0)
				return items.Where(condition);

			// Join keeps the order of SortedIDList, but unlike SortingElements it drops items
			// whose ID is not listed and yields an item once for each time its ID is listed.
			return from a in SortedIDList 
				   join o in items on a equals o.ID 
				   where condition(o) select o; 
		}

		#region SortAsPredicate
		/// <summary>
		/// Enables you to sort items inside array with the given predicate
		/// </summary>
		/// <param name="info">The name of the property to sort</param>
		/// <returns>Ordered list</returns>
		protected Expression<Func<T, object>> GetPredicateFromProperty(PropertyInfo info, ParameterExpression parameterExp)
		{
			// A value-type expression cannot be the body of a lambda typed to return object, so
			// Expression.Lambda would throw; converting the body to object boxes the value.
			bool isProbablyValueType = info.PropertyType.IsValueType;
			Expression propertyAccessExpression = null;

			// The property is found by name on parameterExp, so info must name a property of the
			// parameter's type, or Expression.Property throws.
			MemberExpression memberExp = System.Linq.Expressions.Expression.Property(parameterExp, info.Name);
			if (isProbablyValueType)
			{
				// ( item => ( object ) item.ID )
				UnaryExpression boxingExp = System.Linq.Expressions.Expression.Convert(memberExp, typeof(System.Object));
				propertyAccessExpression = boxingExp;
			}
			else
			{
				// ( item => item.ID )
				propertyAccessExpression = memberExp;
			}
			return Expression.Lambda<Func<T, object>>(propertyAccessExpression, parameterExp);
		}
		#endregion
	}
}
