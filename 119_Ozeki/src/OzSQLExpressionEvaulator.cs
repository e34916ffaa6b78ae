/*
 * Turns values taken from LINQ expression trees into SQL literals for building queries.
 * GetValue(Type, object) picks an OzDataType from the CLR type and formats the value through
 * OzPersistenceSQL_Base.GetValueToInsert. GetValue(MemberExpression) evaluates a captured member
 * by compiling a small lambda, and returns null for members read from the lambda's own parameter.
 * GetInfoType uses that evaluation to decide whether the member's own type or the enclosing
 * member's declared type applies.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace Ozeki
{
    public static class OzSQLExpressionEvaulator
    {
        public static object GetValue(Type type, object value)
        {
            // A managed item is compared by its ID, formatted as a varchar, whatever the declared
            // type is.
            if (value is OzManagedItem)
            {
                var item = value as OzManagedItem;
                string s = item.ID;
                return OzPersistenceSQL_Base.GetValueToInsert(OzDataType.Varchar255, s);
            }

            if (type == typeof(string))
            {
                return OzPersistenceSQL_Base.GetValueToInsert(OzDataType.Varchar255, value);
            }
            if (type == typeof(int))
            {
                return OzPersistenceSQL_Base.GetValueToInsert(OzDataType.Int, value);
            }
            if (type == typeof(double))
            {
                return OzPersistenceSQL_Base.GetValueToInsert(OzDataType.Double, value);
            }
            if (type == typeof(bool))
            {
                return OzPersistenceSQL_Base.GetValueToInsert(OzDataType.Bool, value);
            }
            if (type == typeof(DateTime))
            {
                return OzPersistenceSQL_Base.GetValueToInsert(OzDataType.DateTime, value);
            }

            // Enums are formatted as Int.
            if (IsNumericType(type) || type.IsEnum)
            {
                return OzPersistenceSQL_Base.GetValueToInsert(OzDataType.Int, value);
            }

            // Any value declared as object becomes the literal NULL, whatever it holds.
            if (type == typeof(object))
            {
                return "NULL";
            }

            // Other types are returned unformatted.
            return value;
        }

        /// <summary>
        /// Checks the runtime type of o, so o must not be null. It is true for eleven numeric type
        /// codes, including Decimal, Double and Single.
        /// </summary>
        public static bool IsNumericType(this object o)
        {
            TypeCode tc = Type.GetTypeCode(o.GetType());
            switch (tc)
            {
                case TypeCode.Byte:
                case TypeCode.Decimal:
                case TypeCode.Double:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.SByte:
                case TypeCode.Single:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                    return true;
                default:
                    return false;
            }
        }

        public static object GetValue(MemberExpression member)
        {
            if (member == null)
                return null;
            // A member of the lambda's parameter, such as a.ID in a => a.ID == key, names a row
            // column rather than a value, so it yields null. The captured key is evaluated to its
            // current value.
            if (member.Expression != null && (member.Expression.NodeType == ExpressionType.Parameter || member.Expression.NodeType == ExpressionType.TypeAs))
                return null;
            var objectMember = Expression.Convert(member, typeof(object));
            var getterLambda = Expression.Lambda<Func<object>>(objectMember);
            try
            {
                // The lambda is compiled on every call. A throwing getter yields null, so null
                // here can mean either a real null or a value that could not be read.
                var getter = getterLambda.Compile();
                return getter();
            }
            catch
            {
                return null;
            }
        }

        public static Type GetInfoType(MemberExpression member,Expression parent)
        {
            try
            { 
                // A member with a value uses its own type. Otherwise the declared type comes from
                // parent, which must be a MemberExpression. If parent is not one, the failed cast
                // ends in the catch, which returns member.Type.
                if (GetValue(member) != null)
                {
                    return member.Type;
                }
                else
                {
                    var n = parent.GetType();
                    if (member.Member is FieldInfo)
                        return ((parent as MemberExpression).Member as FieldInfo).FieldType;

                    if (member.Member is PropertyInfo)
                        return ((parent as MemberExpression).Member as PropertyInfo).PropertyType;
                }

            }
            catch
            {
                return member.Type;
            }
            // Reached only when the value is null and the member is neither a field nor a
            // property.
            return null;
        }
    }
}
