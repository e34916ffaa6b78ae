/*
 * Records how one property maps to a table column: the type that declared it, its column
 * attribute, the reflected property, and a converter from a raw value to the property's type.
 * ToString and Equals both go through the column attribute.
 */
using System;
using System.Reflection;

namespace Ozeki
{
    public class OzSQLColumnInfo
    {
        public Type ownerType;
        public OzA_SQLColumn SQL_Attr;
        public PropertyInfo PropertyInfo;
        public Func<object, PropertyInfo, object> SetMethod;

        public override string ToString()
        {
            return SQL_Attr.Name;
        }

        public override bool Equals(object obj)
        {
            var other = obj as OzSQLColumnInfo;

            if (other == null)
                return false;

            return 
                SQL_Attr.Equals(other.SQL_Attr);
        }

    }
} // Ozeki
