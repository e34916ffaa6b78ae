/*
 * Builds, by reflection, a table mapping for a type that carries OzA_SQLTable: the table name, the
 * default order column, and one column entry per property marked with OzA_SQLColumn. If the type
 * is an IOzPowerHost, it is instantiated and the properties of each of its power types are added
 * as well, except those named ID or Name. Each column gets a converter chosen by property type:
 * enum properties are parsed from text, and others are passed through or converted, with
 * conversion failures turned into defaults.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Ozeki
{
    public class OzSQLTableInfo
    {
        public Type Type;
        public string TableName;
        public string DefaultOrderColumn;
        public OzSQLColumnInfo Primary;
        public List<OzSQLColumnInfo> Columns;

        static void createColumnInfo(Type ownerType, PropertyInfo prop, OzSQLTableInfo tableInfoOwner)
        {
            createColumnInfo_Column(ownerType, prop, tableInfoOwner);
        }

        static void createColumnInfo_Column(Type ownerType, PropertyInfo prop, OzSQLTableInfo tableInfoOwner)
        {
            // Attributes are looked up with inheritance, and only the first one found is used.
            var attrs = ((OzA_SQLColumn[])prop.GetCustomAttributes(typeof(OzA_SQLColumn), true));

            if (attrs.Length == 0)
            {
                return;
            }

            var attr = attrs[0];

            var cInfo = new OzSQLColumnInfo();
            cInfo.ownerType = ownerType;
            cInfo.SQL_Attr = attr;
            cInfo.PropertyInfo = prop;

            if (prop.PropertyType.IsEnum)
            {
                cInfo.SetMethod = (propertyvalue, propInfo) => SetEnum(propertyvalue, propInfo);
            }
            else
            {
                cInfo.SetMethod = (propertyvalue, propInfo) => Set(propertyvalue, propInfo);
            }
                

            // If more than one property carries the primary column attribute, the last one
            // processed becomes Primary, and all of them stay in Columns.
            if (cInfo.SQL_Attr is OzA_SQLPrimaryColumn)
            {
                tableInfoOwner.Primary = cInfo;
            }

            tableInfoOwner.Columns.Add(cInfo);
        }

        /// <summary>
        /// Null or empty input gives null. Other text is parsed with Enum.Parse, which accepts
        /// member names and numeric text and throws for unknown names; nothing here catches that
        /// exception.
        /// </summary>
        private static object SetEnum(object propertyValue, PropertyInfo info)
        {
            if (propertyValue == null)
                return null;

            var s = propertyValue.ToString();

            if (string.IsNullOrEmpty(s))
                return null;

            var e = Enum.Parse(info.PropertyType, s);

            return e;
        }

        /// <summary>
        /// A value already of the property's type is returned unchanged. A null value makes GetType
        /// throw, so it ends in the catch block and yields the type's default.
        /// </summary>
        private static object Set(object propertyValue, PropertyInfo info)
        {
            try
            {
                if (info.PropertyType.IsAssignableFrom(propertyValue.GetType()))
                {
                    return propertyValue;
                }

                // An empty string for a DateTime, bool or int property gives default(DateTime),
                // false or 0 instead of a failed conversion.
                if (info.PropertyType == typeof(DateTime))
                {
                    if (propertyValue == null || string.IsNullOrEmpty(propertyValue.ToString()))
                        return default(DateTime);
                }

                if (info.PropertyType == typeof(bool))
                {
                    if (propertyValue == null || string.IsNullOrEmpty(propertyValue.ToString()))
                        return false;
                }

                if (info.PropertyType == typeof(int))
                {
                    if (propertyValue == null || string.IsNullOrEmpty(propertyValue.ToString()))
                        return 0;
                }

                // For example, "42" for an int property gives 42. "abc" throws a FormatException,
                // and the catch block turns that into 0.
                return Convert.ChangeType(propertyValue, info.PropertyType);
            }
            catch (Exception)
            {
                // Value types get their default through Activator.CreateInstance, and reference
                // types get null.
                if (info.PropertyType.IsValueType)
                {
                    return Activator.CreateInstance(info.PropertyType);
                }
                else
                {
                    return null;
                }
            }
        }

        public OzSQLTableInfo()
        {
            Columns = new List<OzSQLColumnInfo>();
        }

        public static OzSQLTableInfo Create(Type type)
        {
            if (type == null)
            {
                return null;
            }

            var attrs = ((OzA_SQLTable[])type.GetCustomAttributes(typeof(OzA_SQLTable), true));

            if (attrs == null || attrs.Length == 0)
            {
                return null;
            }

            var attr = attrs[0];

            var rv = new OzSQLTableInfo();
            rv.Type = type;
            rv.TableName = attr.Name;
            rv.DefaultOrderColumn = attr.DefaultOrder;

            // Own columns come first, and power columns are appended after them.
            addColumns(type, rv, false);
            addPowerColumns(type, rv);

            return rv;
        }
        
        private static void addColumns(Type type, OzSQLTableInfo tableInfoOwner, bool ignoreNameAndID = false)
        {
            foreach (var prop in type.GetProperties())
            {
                if (ignoreNameAndID)
                {
                    // The name checks ignore case, so properties called Id or name on a power type
                    // are skipped too.
                    if (prop.Name.ToUpperInvariant() == "ID")
                    {
                        continue;
                    }

                    if (prop.Name.ToUpperInvariant() == "NAME")
                    {
                        continue;
                    }
                }

                createColumnInfo(type, prop, tableInfoOwner);
            }
        }

        private static void addPowerColumns(Type type, OzSQLTableInfo tableInfoOwner)
        {
            if (!typeof(IOzPowerHost).IsAssignableFrom(type))
            {
                return;
            }

            // The host type must have a public parameterless constructor; otherwise
            // Activator.CreateInstance throws here.
            var powerHost = Activator.CreateInstance(type) as IOzPowerHost;

            var powers = powerHost.PowerHost.GetPowers();

            foreach (var power in powers)
            {
                // Columns added from a power type record that power type as ownerType, not the
                // host type.
                addColumns(power, tableInfoOwner, true);
            }
        }

        public override string ToString()
        {
            // Falls back to the type name when no table name was set.
            return TableName ?? base.ToString();
        }
    } // OzSQLTableInfo
}
