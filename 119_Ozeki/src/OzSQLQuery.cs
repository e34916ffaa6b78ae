/*
 * Turns query-building calls into SQL clause fragments stored in a keyed dictionary, assembles
 * them in a fixed clause order, runs the statement through DB.ExecuteAndWait, and turns the string
 * rows into items. Where, OrderBy, ThenBy, GroupBy, Limit and Select record their fragment here
 * and then also call the base class, so the base query keeps its own copy of the operation. Lambda
 * expressions become SQL text through OzSQLExpressionEvaluator. When it yields nothing,
 * SelectItems and Select fall back to loading rows and applying the expression in memory through
 * OzMemoryQuery. Row values are mapped to properties by column position in TableInfo.Columns,
 * including properties owned by powers of a power host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Advanced query towards database
    /// This can store one query
    /// But can produce multiple different queries
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class OzSQLQuery<T> : OzQuery<T> where T : OzManagedItem, new()
    {
        public static string SelectQuery = null;
        OzC_Database DB;
        /// <summary>
        /// Maps a clause keyword (SELECT, JOIN, WHERE, GROUP BY, ORDER BY, THEN BY, LIMIT) to its
        /// SQL fragment. The append methods read it each time a statement is built, so every
        /// fragment stays on the query for all later executions.
        /// </summary>
        Dictionary<string, object> queryParts;

        /// <summary>
        /// When set, it is attached to every item built by CreateInstance.
        /// </summary>
        public OzItemManager<T> ItemManager;
        /// <summary>
        /// The order of its Columns fixes which position in a result row feeds which property.
        /// </summary>
        OzSQLTableInfo TableInfo;
        string TableName;
        OzEntityDescription EntityDescription;


        /// <summary>
        /// Materialises the current query, then applies the whole filter in memory instead of in
        /// SQL.
        /// </summary>
        protected List<T> SelectItemsAfterQuery(OzItemFilter<T> filter)
        {
            OzMemoryQuery<T> q = new OzMemoryQuery<T>(Query());
            return q.SelectItems(filter); ;
        }

        protected List<TResult> SelectAfterQuery<TResult>(Expression<Func<T, TResult>> expression)
        {
            OzMemoryQuery<T> q = new OzMemoryQuery<T>(Query());
            return q.Select(expression); ;
        }

        /// <summary>
        /// Clause order is fixed: SELECT, FROM, JOIN, WHERE, GROUP BY, ORDER BY, LIMIT. GROUP BY is
        /// emitted before ORDER BY, so a query that sets both gets them in that order.
        /// </summary>
        private string generateQueryFromParts()
        {
            StringBuilder queryBuilder = new StringBuilder();
            appendSelect(queryBuilder);
            appendFrom(queryBuilder);
            appendJoin(queryBuilder);
            appendWhere(queryBuilder);
            appendGroupBy(queryBuilder);
            appendOrderBy(queryBuilder);
            appendLimit(queryBuilder);
            return queryBuilder.ToString();
        }

        /// <summary>
        /// An explicit column list wins, then a stored SELECT part, then "*". For example, Sum
        /// passes "SUM(x) as SUM", while a plain query after Select() uses the stored column list.
        /// </summary>
        private void appendSelect(StringBuilder builder, string columnames = "*")
        {
            object selectObj = null;
            if (columnames != "*")
            {
                selectObj = columnames;
            }
            else if (!(queryParts.TryGetValue("SELECT", out selectObj)))
            {
                selectObj = columnames;
            }
            builder.Append("SELECT ");
            builder.Append(selectObj);
        }

        private void appendFrom(StringBuilder builder)
        {
            builder.Append(" FROM ");
            builder.Append(this.TableName);
        }
        /// <summary>
        /// The fragment is appended as stored, with no separating space, so the stored text must
        /// carry its own leading separator.
        /// </summary>
        private void appendJoin(StringBuilder builder)
        {
            object joinObj = null;
            if (queryParts.TryGetValue("JOIN", out joinObj))
            {
                builder.Append(joinObj);
            }
        }
        /// <summary>
        /// THEN BY is emitted only after an ORDER BY. For example, ORDER BY "Name ASC" with THEN BY
        /// "Age DESC, Id ASC" produces " ORDER BY Name ASC, Age DESC, Id ASC", and a ThenBy without
        /// an OrderBy never reaches the SQL.
        /// </summary>
        private void appendOrderBy(StringBuilder builder)
        {

            object orderByObj = null;
            if (queryParts.TryGetValue("ORDER BY", out orderByObj))
            {
                builder.Append(" ORDER BY " + orderByObj);
                object thenBy = null;
                if (queryParts.TryGetValue("THEN BY", out thenBy))
                {
                    builder.Append(", " + thenBy);
                }
            }
        }
        private void appendGroupBy(StringBuilder builder)
        {
            object groupByObj = null;
            if (queryParts.TryGetValue("GROUP BY", out groupByObj))
            {
                builder.Append(" GROUP BY " + groupByObj);
            }
        }

        private void appendLimit(StringBuilder builder)
        {
            object limitObj = null;
            if (queryParts.TryGetValue("LIMIT", out limitObj))
            {
                builder.Append(" LIMIT " + limitObj);
            }
        }

        private void appendWhere(StringBuilder builder)
        {
            object whereObj = null;
            if (queryParts.TryGetValue("WHERE", out whereObj))
            {
                builder.Append(" WHERE " + whereObj);
            }
        }

        /// <summary>
        /// Counts by fetching every matching row and taking the row count, not by COUNT(*). A null
        /// command or null Results gives 0.
        /// </summary>
        public override int QueryCountFast()
        {
            string sql = generateQueryFromParts();
            if (string.IsNullOrEmpty(sql))
            {
                return 0;
            }
            OzSQLCommand res = DB.ExecuteAndWait(sql);
            if (res == null || res.Results == null)
            {
                return 0;
            }
            return res.Results.Length;
        }

        /// <summary>
        /// A null command or null Results gives an empty list rather than null.
        /// </summary>
        protected override List<T> GetItems()
        {
            string sql = generateQueryFromParts();
            if (string.IsNullOrEmpty(sql))
            {
                return base.GetItems();
            }

            OzSQLCommand res = DB.ExecuteAndWait(sql);
            if (res == null || res.Results == null)
            {
                return new List<T>();
            }
            return createItemInstances(res);
        }

        private List<T> createItemInstances(OzSQLCommand result)
        {
            List<T> list = new List<T>();

            foreach(string[] eresult in result.Results)
            {
                // Rows with no cells produce no item.
                if(eresult.Length == 0) { continue; }
                T item = CreateInstance(eresult);
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Leaves LIMIT 1 and the condition recorded on this query. Count goes through Length,
        /// which does not emit LIMIT, so the result is the full match count compared with zero.
        /// </summary>
        public override bool Contains(Expression<Func<T, bool>> condition)
        {
            Limit(1);
            return Count(condition) > 0;
        }

        /// <summary>
        /// Each query part except WHERE is stored with Dictionary.Add, so calling Limit, OrderBy,
        /// GroupBy or Select a second time on the same query throws on the duplicate key.
        /// </summary>
        public override OzQuery<T> Limit(int startIndex, int count, int? length = null)
        {

            // A negative start is clamped to 0. Start 0 with count 10 stores 10 and gives " LIMIT
            // 10", while start 20 with count 10 stores "20, 10" and gives " LIMIT 20, 10".
            if(startIndex < 0) { startIndex = 0; }
            if(startIndex > 0)
            {
                queryParts.Add("LIMIT", startIndex.ToString() + ", " + count.ToString());
            }
            else
            {
                queryParts.Add("LIMIT", count);
            }

            return base.Limit(startIndex, count, length);
        }

        public  T CreateInstance(string[] queryResult)
        {
            // Field initialisers do not run either, so item state comes only from the mapped
            // columns and from InitLoadedOrCreatedIfNotConstructed.
            object item = FormatterServices.GetUninitializedObject(typeof(T)); // without constructor calling
            Type type = typeof(T);
            SetInstanceValue(type, item, queryResult);
            if (ItemManager != null)
            {
                ((OzManagedItem)item).M.SetItemManager(ItemManager);
            }
            return item as T;
        }

        private void SetInstanceValue(Type type, object item, string[] queryResult)
        {
            setInstanceValue(queryResult, item);
        }

        private void setInstanceValue(string[] queryResult, object item)
        {
            int i = 0;
            // Walks the columns in TableInfo order, so queryResult[i] must come from a SELECT
            // whose column order matches, as buildColumnames produces.
            foreach (OzSQLColumnInfo info in TableInfo.Columns)
            {
                try
                {
                    if (info.PropertyInfo.GetSetMethod() == null)
                    {
                        continue;
                    }
                    string value = queryResult[i];
                    setPropertyValue(item, info, value);
                }
                catch (Exception)
                {
                }
                finally
                {
                    // The index advances in finally for every column, including read-only ones and
                    // failed conversions, which keeps it aligned. For columns Id (no setter), Name
                    // and Age with row ["5","Ann","30"], Id is skipped, Name gets "Ann" and Age
                    // gets the value from "30". A short row throws inside the try and leaves that
                    // property unset.
                    i++;
                }
            }
            ((OzManagedItem)item).InitLoadedOrCreatedIfNotConstructed();
        }

        /// <summary>
        /// Converts the raw string with the column's SetMethod. It then writes to the item directly
        /// only when the column's owner type equals the item's exact runtime type; otherwise the
        /// column is treated as belonging to a power.
        /// </summary>
        private void setPropertyValue(object item, OzSQLColumnInfo c, string value)
        {
            object fieldValue = c.SetMethod.Invoke(value, c.PropertyInfo);
            if (item.GetType() == c.ownerType)
            {
                c.PropertyInfo.SetValue(item, fieldValue);
                return;
            }
            if (!typeof(IOzPowerHost).IsAssignableFrom(item.GetType()))
            {
                return; // only ozpowerhost objects can have properties in power. just specific powers of specefic power host class... 
            }
            IOzPowerHost host = (IOzPowerHost)item;
            // Powers are started on first need, so GetPower can look up the power of the column's
            // owner type. When no power of that type exists, the value is dropped.
            if (!host.PowerHost.PowersCreated)
            {
                host.InitAndStartPowers();
            }
            OzPower power = host.PowerHost.GetPower(c.ownerType);
            if (power == null)
            {
                return;
            }
            c.PropertyInfo.SetValue(power, fieldValue);
        }

        /// <summary>
        /// Table name, columns and entity description are all derived from T, and an empty clause
        /// dictionary starts the query unfiltered.
        /// </summary>
        public OzSQLQuery(OzC_Database DB)
        {
            this.TableInfo = OzSQLEntityDescription.Create(typeof(T));
            this.TableName = TableInfo.TableName;
            this.EntityDescription = OzEntityDescription.Create(typeof(T));
            this.DB = DB;
            this.queryParts = new Dictionary<string, object>();
        }

        /// <summary>
        /// The table name and column info come from the caller, and rows are still mapped by this
        /// tableInfo's column order.
        /// </summary>
        public OzSQLQuery(string tableName, OzSQLTableInfo tableInfo, OzC_Database DB)
        {
            this.TableName = tableName;
            this.TableInfo = tableInfo;
            this.EntityDescription = OzEntityDescription.Create(typeof(T));
            this.DB = DB;
            this.queryParts = new Dictionary<string, object>();
        }

        public override int Sum(Expression<Func<T, int>> expression)
        {
            return GetSUMExpressionQuery<int>(expression);
        }

        public override double Sum(Expression<Func<T, double>> expression)
        {
            return GetSUMExpressionQuery<double>(expression);
        }

        private TResult GetSUMExpressionQuery<TResult>(Expression<Func<T, TResult>> expression)
        {
            return GetExpressionQuery<TResult>("SUM", expression);
        }

        public override TResult Min<TResult>(Expression<Func<T, TResult>> expression)
        {
            return GetExpressionQuery<TResult>("MIN", expression);
        }

        public override TResult Max<TResult>(Expression<Func<T, TResult>> expression)
        {
            return GetExpressionQuery<TResult>("MAX", expression);
        }


        public override double Average(Expression<Func<T, double>> expression)
        {
            return GetExpressionQuery<double>("AVG", expression);
        }

        /// <summary>
        /// Builds "SELECT FUNC(column) as FUNC" with the current JOIN, WHERE, GROUP BY, ORDER BY
        /// and LIMIT, then reads the value by the FUNC alias. Any failure, including a null result,
        /// returns default(TResult).
        /// </summary>
        private TResult GetExpressionQuery<TResult>(string mathFunction, Expression<Func<T, TResult>> expression)
        {
            try
            {
                // The aggregated expression is translated with foreign set to false, as GroupBy
                // and Where also do. Ordering and Select pass true.
                string columnNames = GetEvaulatorWhere(expression.Body, expression, false);
                StringBuilder builder = new StringBuilder();
                appendSelect(builder, mathFunction + "(" + columnNames + ") as " + mathFunction);
                appendFrom(builder);
                appendJoin(builder);
                appendWhere(builder);
                appendGroupBy(builder);
                appendOrderBy(builder);
                appendLimit(builder);
                string sql = builder.ToString();
                OzSQLCommand result = DB.ExecuteAndWait(sql);
                return (TResult)Convert.ChangeType(result.ResultFirstLine[mathFunction], typeof(TResult));
            }
            catch
            {

            }
            return default(TResult);
        }

        public override OzQuery<T> OrderBy<Tkey>(Expression<Func<T, Tkey>> orderBy)
        {
            // The SQL ORDER BY is recorded first and the base ordering after it. If the evaluator
            // returns no column name, only the base ordering is kept.
            OrderBy(orderBy, true);
            return base.OrderBy(orderBy);
        }

        public override OzQuery<T> OrderByDescending<Tkey>(Expression<Func<T, Tkey>> orderBy)
        {
            OrderBy(orderBy, false);
            return base.OrderByDescending(orderBy);
        }

        /// <summary>
        /// A second OrderBy on the same query throws because ORDER BY is added, not replaced. Asc
        /// chooses between the "ASC" and "DESC" suffixes.
        /// </summary>
        private void OrderBy<Tkey>(Expression<Func<T, Tkey>> orderBy, bool asc)
        {
            string columnName = GetEvaulatorWhere(orderBy.Body, orderBy, true);
            if (string.IsNullOrEmpty(columnName))
            {
                return;
            }
            string ascDesc = "";
            if (asc)
            {
                ascDesc = "ASC";
            }
            else
            {
                ascDesc = "DESC";
            }
            this.queryParts.Add("ORDER BY", columnName + " " + ascDesc);
        }
        public override OzQuery<T> ThenBy<TKey>(Expression<Func<T, TKey>> thenBy)
        {
            this.ThenBy(thenBy, true);
            return base.ThenBy(thenBy);

        }
        public override OzQuery<T> ThenByDescending<Tkey>(Expression<Func<T, Tkey>> thenBy)
        {

            this.ThenBy(thenBy, false);
            return base.ThenByDescending(thenBy);
        }
        /// <summary>
        /// The first call adds THEN BY and later calls append to it. For example, ThenBy(Age) then
        /// ThenByDescending(Id) stores "Age ASC, Id DESC". Unlike OrderBy, repeated calls do not
        /// throw.
        /// </summary>
        private void ThenBy<Tkey>(Expression<Func<T, Tkey>> thenBy, bool asc)
        {
            string columnName = GetEvaulatorWhere(thenBy.Body, thenBy, true);
            if (string.IsNullOrEmpty(columnName))
            {
                return;
            }
            object orderBy = null;
            if (this.queryParts.TryGetValue("THEN BY", out orderBy))
            {
                string orderByStr = orderBy.ToString();
                string ascDesc = "";
                if (asc)
                {
                    ascDesc = "ASC";
                }
                else
                {
                    ascDesc = "DESC";
                }
                this.queryParts["THEN BY"] = orderByStr + ", " + columnName + " " + ascDesc;
                return;
            }
            string ascDesc2 = "";
            if (asc)
            {
                ascDesc2 = "ASC";
            }
            else
            {
                ascDesc2 = "DESC";
            }
            this.queryParts.Add("THEN BY", columnName + " " + ascDesc2);
        }

        public override OzQuery<T> GroupBy<Tkey>(Expression<Func<T, Tkey>> groupBy)
        {
            // An empty translation records no GROUP BY, but the base grouping is still applied.
            string columnName = GetEvaulatorWhere(groupBy.Body, groupBy, false);
            if (!string.IsNullOrEmpty(columnName))
            {
                this.queryParts.Add("GROUP BY", columnName);
            }
            return base.GroupBy(groupBy);
        }

        /// <summary>
        /// Uses the evaluator only to test whether the filter's combined expression can be
        /// expressed in SQL. An untranslatable filter, or SortMode AfterQuery, is handled in
        /// memory, and everything else, including a null filter, goes to base.SelectItems.
        /// </summary>
        public override List<T> SelectItems(OzItemFilter<T> filter)
        {
            if (filter != null && filter.SortMode == OzSortMode.AfterQuery)
            {
                return SelectItemsAfterQuery(filter);
            }
            else if (filter != null)
            {
                Expression<Func<T, bool>> expression = filter.CombinedExpression();
                if (expression == null)
                {
                    return base.SelectItems(filter);
                }
                string whereClause = GetEvaulatorWhere(expression, null, false);
                if (string.IsNullOrEmpty(whereClause))
                {
                    return SelectItemsAfterQuery(filter);
                }
            }
            return base.SelectItems(filter);
        }

        /// <summary>
        /// Joins the SQL column names in TableInfo order, for example "Id,Name,Age". This is the
        /// order that setInstanceValue expects when it maps cells by position.
        /// </summary>
        private string buildColumnames()
        {
            List<string> columnNames = new List<string>();
            foreach (OzSQLColumnInfo info in TableInfo.Columns)
            {
                columnNames.Add(info.SQL_Attr.Name);
            }
            return CyneTraStrings.JoinFromList(",", columnNames);
        }

        public override OzQuery<T> Select()
        {
            // Once stored, appendSelect uses this list instead of "*". A second Select() throws on
            // the duplicate key.
            this.queryParts.Add("SELECT", buildColumnames());
            return base.Select();
        }

        /// <summary>
        /// Builds its own statement with the translated columns and the stored JOIN, WHERE, GROUP
        /// BY, ORDER BY and LIMIT. An untranslatable expression falls back to loading the items and
        /// projecting them in memory.
        /// </summary>
        public override List<TResult> Select<TResult>(Expression<Func<T, TResult>> expression)
        {
            string columnNames = GetEvaulatorWhere(expression.Body, expression, true);
            if (string.IsNullOrEmpty(columnNames))
            {
                return SelectAfterQuery<TResult>(expression);
            }
            StringBuilder builder = new StringBuilder();
            appendSelect(builder, columnNames);
            builder.Append(" FROM ").Append(this.TableName);
            appendJoin(builder);
            appendWhere(builder);
            appendGroupBy(builder);
            appendOrderBy(builder);
            appendLimit(builder);
            string sql = builder.ToString();
            OzSQLCommand result = DB.ExecuteAndWait(sql);
            List<TResult> returnList = new List<TResult>();
            if (result == null)
            {
                return returnList;
            }
            Type resultType = typeof(TResult);
            if (result.Results != null)
            {
                foreach (string[] item in result.Results)
                {
                    this.BuildReturnList<TResult>(resultType, item, returnList);
                }
            }
            return returnList;
        }

        private void BuildReturnList<TResult>(Type resultType, string[] item, List<TResult> returnList)
        {
            // Only the first cell of each row is read and converted from its string form. A
            // conversion failure is not caught here and reaches the caller.
            TResult itemResult = (TResult)Convert.ChangeType(item[0], resultType);
            if (itemResult == null)
            {
                return;
            }
            returnList.Add(itemResult);
        }

        /// <summary>
        /// Builds a text-search predicate that ORs
        /// property.ToString().ToLower().Contains(SearchText) over the columns. Columns typed as
        /// the item type and primary-key columns are skipped, and a column that fails to build is
        /// skipped silently. The property text is lowered but SearchText is used as given. If no
        /// column qualifies, the result is null.
        /// </summary>
        protected override Expression SelectWhere(OzItemFilter filter, OzEntityDescription ed)
        {
            ConstantExpression someValue = Expression.Constant(filter.SearchText, typeof(string));
            Expression<Func<T, bool>> orAtEnd = null;

            foreach (OzSQLColumnInfo info in TableInfo.Columns)
            {
                try
                {
                    PropertyInfo prop = info.PropertyInfo;
                    Type propType1 = prop.PropertyType;
                    if (propType1 == ItemType)
                    {
                        continue;
                    }
                    if (info.SQL_Attr is OzA_SQLPrimaryColumn)
                    {
                        continue;
                    }
                    ParameterExpression predExpr1 = Expression.Parameter(ed.T, "type");
                    MemberExpression propExp2 = Expression.Property(predExpr1, prop.Name);
                    orAtEnd = Expression.Lambda<Func<T, bool>>(GetExpression(propType1, propExp2, someValue), predExpr1).Or(orAtEnd);
                }catch(Exception)
                {

                }
            }
            return orAtEnd;
        }

        /// <summary>
        /// Chains ToString, then lower-casing, then Contains with the search text, using the
        /// query's stored method infos.
        /// </summary>
        private Expression GetExpression(Type type, MemberExpression propertyExp, ConstantExpression someValue)
        {
            MethodInfo currentEntityPropertyToString = to_string_method;
            return Expression.Call(
              Expression.Call(Expression.Call(propertyExp, currentEntityPropertyToString), to_lower), contains_method,
              someValue);
        }

        /// <summary>
        /// Resolves the filter's property name through the list attribute names of the entity
        /// description, then finds the column whose property has the same name. It returns null
        /// when there is no direction, no name, no matching list property, or no matching column.
        /// </summary>
        protected override Expression<Func<T, object>> GetOrderClause(OzItemFilter<T> filter)
        {
            if (filter.Order == null || filter.Order.Direction == OzOrderDirection.None)
            {
               return null;
            }
            if (string.IsNullOrEmpty(filter.Order.PropertyName))
            {
                return null;
            }
            OzEntityDescription ed = OzEntityDescription.Create(ItemType);
            string orderPropertyName = filter.Order.PropertyName;
            OzPropertyDesc prop = ed.ListProperties.FirstOrDefault(x => x.ListAttr.Name == orderPropertyName);
            if (prop == null)
            {
                return null;
            }
            foreach (OzSQLColumnInfo info in TableInfo.Columns)
            {
                if (info.PropertyInfo.Name != prop.Info.Name)
                {
                    continue;
                }
                ParameterExpression thisType = Expression.Parameter(ItemType, "type");
                return GetPredicateFromProperty(info.PropertyInfo, thisType);
            }
            return null;
        }
        public override int Count(Expression<Func<T, bool>> condition)
        {
            // The condition is ANDed into the stored WHERE and stays there for later calls on this
            // query.
            Where(condition);
            return Length;
        }

        public override int Length
        {
            // Counts with COUNT(*) using only JOIN and WHERE, so GROUP BY, ORDER BY and LIMIT do
            // not limit the count. The value is read from the COUNT alias, or from the first cell
            // when no first-line map exists. A failed command or any exception gives 0.
            get
            {
                try
                {
                    StringBuilder countExpression = new StringBuilder();
                    string select = "SELECT COUNT(*) AS COUNT" + " FROM " + TableName;
                    countExpression.Append(select);
                    appendJoin(countExpression);
                    appendWhere(countExpression);
                    OzSQLCommand result = DB.ExecuteAndWait(countExpression.ToString());
                    if (result != null && result.IsSuccess == true)
                    {
                        string ret = "0";
                        if (result.ResultFirstLine == null)
                        {
                            ret = result.Results[0][0];
                        }
                        else
                        {
                            ret = result.ResultFirstLine["COUNT"].ToString();
                        }
                        return int.Parse(ret);
                    }
                    return 0;
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Successive translated conditions are nested with AND. For example, a, then b, then c
        /// gives "((a) AND (b)) AND (c)". An untranslatable or null condition adds nothing to the
        /// SQL but is still passed to the base.
        /// </summary>
        public override OzQuery<T> Where(Expression<Func<T, bool>> condition)
        {
            string whereClause = null;
            if (condition != null)
            {
                whereClause = GetEvaulatorWhere(condition.Body, null, false);
            }
            if (!string.IsNullOrEmpty(whereClause))
            {
                if (this.queryParts.TryGetValue("WHERE", out object existingWhere))
                {
                    this.queryParts["WHERE"] = "(" + existingWhere + ") AND (" + whereClause + ")";
                }
                else
                {
                    this.queryParts.Add("WHERE", whereClause);
                }
            }
            return base.Where(condition);
        }
       
        public override T First()
        {
            // Records LIMIT 1 on this query before running it, and returns null when no row comes
            // back.
            List<T> items = Limit(1).Query();
			if (items.Count > 0)
			{
                return items[0];
            }
            return null;
        }

        private string GetEvaulatorWhere(Expression expression, Expression parent, bool foreign)
        {
            // A new evaluator is built for each expression, carrying the table name, the column
            // info and the foreign flag chosen by the caller.
            OzSQLExpressionEvaluator<T> evaluator = new OzSQLExpressionEvaluator<T>(this.TableName, this.TableInfo, this, foreign);
            return evaluator.BuildWhereClause(expression, parent);

        }
    }
}
