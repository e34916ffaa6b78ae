/*
 * Pairs a property with the table mapping of its type. The one-argument constructor builds that
 * mapping through OzSQLTableInfo.Create, which gives null when the property type has no
 * OzA_SQLTable attribute.
 */
using System.Reflection;

namespace Ozeki
{
    public class OzSQLTablePropertyInfo
    {
        public PropertyInfo PropertyInfo;
        public OzSQLTableInfo TableInfo;

        public OzSQLTablePropertyInfo(PropertyInfo prop, OzSQLTableInfo tableInfo)
        {
            PropertyInfo = prop;
            TableInfo = tableInfo;
        }

        public OzSQLTablePropertyInfo(PropertyInfo prop)
        {
            PropertyInfo = prop;
            TableInfo = OzSQLTableInfo.Create(prop.PropertyType);
        }
    } // OzSQLTablePropertyInfo
}
