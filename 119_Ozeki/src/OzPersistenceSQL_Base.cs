/*
 * Static helpers that build CREATE TABLE and INSERT statements from an OzSQLTableInfo. They take
 * column definitions from each column's SQL_Attr and format each value as an SQL literal according
 * to its OzDataType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;

using Ozeki;


namespace Ozeki
{
    public static class OzPersistenceSQL_Base
    {
        public const string DefaultCharSet = "CHARACTER SET=utf8;";

        /// <summary>
        /// Example: table t with columns a and b, where a is primary, gives "CREATE TABLE IF NOT
        /// EXISTS t (&lt;a def&gt;, &lt;b def&gt;, PRIMARY KEY (a)) CHARACTER SET=utf8;". Setting
        /// keys to false drops both the primary column and the constraint. A null or empty charset
        /// leaves off the suffix.
        /// </summary>
        public static string CreateTableQuery(string tableName, OzSQLTableInfo tableInfo, bool keys = true, string charsetParam = DefaultCharSet)
        {
            StringBuilder builder = new StringBuilder();

            builder.Append("CREATE TABLE IF NOT EXISTS ").Append(tableName).Append(" (");

            createColumnDefinitions(builder, tableInfo, keys);

            if (keys)
                addPrimaryKeyConstraint(builder, tableInfo);

            builder.Append(")");

            if (string.IsNullOrEmpty(charsetParam) == false)
            {
                builder.Append(" ");
                builder.Append(charsetParam);
            }
            return builder.ToString();
        }

        private static void createColumnDefinitions(StringBuilder builder, OzSQLTableInfo tableInfo, bool keys)
        {
            var columnDefinitions = tableInfo.Columns;
            if (keys == false)
                columnDefinitions = columnDefinitions.Where(x => x.SQL_Attr is OzA_SQLPrimaryColumn == false).ToList();
            // Each column definition is the text produced by SQL_Attr.ToString().
            string[] columns = columnDefinitions.Select(x => x.SQL_Attr.ToString()).ToArray();

            builder.Append(string.Join(", ", columns));
        }

        private static void addPrimaryKeyConstraint(StringBuilder builder, OzSQLTableInfo tableInfo)
        {
            var primary = tableInfo.Primary;
            // A table with no primary column gets no constraint, even when keys is true.
            if (primary == null) return;
            builder.Append(", PRIMARY KEY (").Append(primary.SQL_Attr.Name).Append(")");
        }

        /// <summary>
        /// Column names and value literals are collected in parallel. Example: Name (Varchar255,
        /// "O'Neil") and Age (Int, 5) give "INSERT INTO t (Name, Age) VALUES ('O''Neil', 5)".
        /// </summary>
        public static string GenerateInsertQuery(string tableName, OzSQLTableInfo sqlTableInfo, OzManagedItem managedItem, bool withPrimary = true)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("INSERT INTO ").Append(tableName).Append(" (");

            List<string> valuelist = new List<string>();
            int count = sqlTableInfo.Columns.Count;
            for (int i = 0; i < count; i++)
            {
                var sqlColumnInfo = sqlTableInfo.Columns[i];
                appendPropertyToQuery(managedItem, sqlColumnInfo, builder, withPrimary, valuelist);
            }
            // Removes the trailing ", " that appendPropertyToQuery leaves after the last column
            // name.
            builder.Length -= 2;

            builder.Append(") VALUES (");
            string commaseparatedValues = string.Join(", ", valuelist);
            builder.Append(commaseparatedValues).Append(")");

            return builder.ToString();
        }

        private static void appendPropertyToQuery(OzManagedItem managedItem, OzSQLColumnInfo sqlColumnInfo, StringBuilder sql, bool withPrimary, List<string> valuelist)
        {
            // Columns marked not IncludeInInsert are skipped, and so is the primary column when
            // withPrimary is false.
            if (sqlColumnInfo.SQL_Attr.IncludeInInsert == false) return;
            if (withPrimary == false && sqlColumnInfo.SQL_Attr is OzA_SQLPrimaryColumn) return;

            object value = getValue(managedItem, sqlColumnInfo);

            // A null value leaves the column out of the statement entirely.
            if (value == null)
                return;

            var v = GetValueToInsert(sqlColumnInfo.SQL_Attr, value);

            valuelist.Add(v);

            // The name is appended only after its value has been added, which keeps the name and
            // value lists aligned.
            sql.Append(sqlColumnInfo.SQL_Attr.Name).Append(", ");
        }

        private static object getValue(OzManagedItem managedItem, OzSQLColumnInfo sqlColumnInfo)
        {
            // If the item's type owns the property, it is read from the item directly. Otherwise
            // it is read from the item's power of the owning type, if the item hosts one; failing
            // that, null is returned and the column is skipped.
            if (sqlColumnInfo.ownerType.IsAssignableFrom(managedItem.GetType()))
                return sqlColumnInfo.PropertyInfo.GetValue(managedItem, null);
            if (!(managedItem is IOzPowerHost powerHostingThing))
                return null;

            var parentPower = powerHostingThing.PowerHost.GetPower(sqlColumnInfo.ownerType);
            if (parentPower == null)
                return null;

            return sqlColumnInfo.PropertyInfo.GetValue(parentPower, null);
        }

        public static string GetValueToInsert(OzA_SQLColumn attr, object value)
        {
            return GetValueToInsert(attr.DataType, value);
        }

        public static string GetValueToInsert(OzDataType type, object value)
        {
            switch (type)
            {
                case OzDataType.Varchar40:
                case OzDataType.Varchar255:
                case OzDataType.Varchar1024:
                case OzDataType.Varchar4096:
                case OzDataType.Text:
                case OzDataType.Binary:
                    // Text-like types become single-quoted escaped literals, and a null value
                    // becomes NULL.
                    if (value == null)
                        return "NULL";
                    return "'" + sqlEscape(value.ToString()) + "'";
                case OzDataType.DateTime:
                    try
                    {
                        object o = value;
                        // A string is parsed with DateTime.Parse. Any failure, including a value
                        // that is not a DateTime, produces DateTime.MinValue, formatted as
                        // '0001-01-01 00:00:00'.
                        if (value is string)
                        {
                            o = DateTime.Parse((string)value);
                        }
                        return "'" + ((DateTime)o).ToString("yyyy-MM-dd HH:mm:ss") + "'";
                    }
                    catch
                    {
                        return "'" + (DateTime.MinValue).ToString("yyyy-MM-dd HH:mm:ss") + "'";
                    }
                case OzDataType.Int:
                    {
                        // An empty string, or any value whose ToString() is empty, becomes 0.
                        if (value.ToString() == "")
                            return "0";
                        try
                        {
                            // ha hiba van, akkor integer vagy string, azt is probáljuk
                            int i;
                            // A boxed non-int such as a long makes the cast throw, and the catch
                            // then parses ToString(). Example: long 7 gives "7", while "abc" gives
                            // "0".
                            if (value is string && Int32.TryParse((string)value, out i))
                                return i.ToString();
                            return ((int)value).ToString();
                        }
                        catch
                        {
                            int i;
                            if (Int32.TryParse(value.ToString(), out i))
                                return i.ToString();
                            return "0";
                        }

                    }
                case OzDataType.Bool:
                    {
                        // The value must be a boxed bool; it becomes 1 or 0.
                        if ((bool)value)
                            return "1";
                        return "0";
                    }
                case OzDataType.Double:
                    // The value must be a boxed double, and CyneTraStrings.FromDoubleInvariant
                    // produces its literal.
                    return CyneTraStrings.FromDoubleInvariant((double)value);
                default:
                    // Any other type is written as a quoted, escaped string.
                    return "'" + sqlEscape(value.ToString()) + "'";
            }
        }

        /// <summary>
        /// Doubles single quotes and backslashes, so It's becomes It''s and a\b becomes a\\b.
        /// </summary>
        private static string sqlEscape(string value) => value.Replace("'", "''").Replace("\\", "\\\\");
    }
}
