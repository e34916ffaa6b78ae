/*
 * Attribute giving a type or an enum member a readable name, with static helpers that read it
 * through reflection. Types fall back to Type.Name and enum values to ToString() when the
 * attribute is absent, and GetEnumFromAttributeName goes the other way, scanning an enum's fields
 * for the member whose attribute name matches.
 */
using System;
using System.Reflection;

namespace Ozeki
{
    [Serializable]
    public class OzA_NiceTypeName: Attribute
    {
        public string Name { get; protected set; }
        public string Plural { get; set; }
        public string LCFrist { get; set; }
        public string ShortName { get; set; }

        public OzA_NiceTypeName(string name)
        {
            Name = name;
        }

        public OzA_NiceTypeName(string name, string shortname, string plural)
        {
            Name = name;
            ShortName = shortname;
            Plural = plural;
        }

        public OzA_NiceTypeName()
        {
            Name = "";
        }

        public static OzA_NiceTypeName Get(Type type)
        {
            if (type == null)
                return null;

            // Inherited lookup, so a subclass without its own attribute gets its base class's
            // name.
            return type.GetCustomAttribute(typeof(OzA_NiceTypeName), true) as OzA_NiceTypeName;
        }

        public static string GetName(Object obj)
        {
            return GetName(obj.GetType());
        }

        /// <summary>
        /// E.g. a class marked [OzA_NiceTypeName("Serial port")] gives "Serial port", while an
        /// unmarked class gives its plain type name.
        /// </summary>
        public static string GetName(Type type)
        {
            OzA_NiceTypeName nice = Get(type);

            if (nice == null)
                return type.Name;

            return nice.Name;
        }

        public static string Get(Enum value)
        {
            OzA_NiceTypeName so = Get<OzA_NiceTypeName>(value);

            if (so != null)
                return so.Name;

            return value.ToString();
        }

        public static T Get<T>(Enum value) where T : Attribute
        {
            if (value == null)
                return default(T);

            // Looks up the field whose name is the value's ToString(); a flags combination or an
            // undefined value matches no field, so the result is default(T).
            FieldInfo info = value.GetType().GetField(value.ToString());

            if (info == null)
                return default(T);

            T[] attr = info.GetCustomAttributes(typeof(T), false) as T[];
            T result = default(T);

            // Only the first matching attribute is used when several are present.
            if (attr.Length > 0)
                result = attr[0];

            return result;
        }

        public static object GetEnumFromAttributeName(Type enumType, string name)
        {
            if (!enumType.IsEnum)
                return null;

            // Names compare exactly and the first field whose attribute matches wins; fields
            // without the attribute, including the enum's underlying value field, are skipped, and
            // a non-enum type or no match gives null.
            foreach (FieldInfo fieldInfo in enumType.GetFields())
            {
                try
                {
                    OzA_NiceTypeName niceAttribute = fieldInfo.GetCustomAttribute(typeof(OzA_NiceTypeName), false) as OzA_NiceTypeName;

                    if (niceAttribute == null)
                        continue;

                    if (niceAttribute.Name != name)
                        continue;

                    return Enum.Parse(enumType, fieldInfo.Name);
                }
                catch { }
            }

            return null;
        }

        public static T GetEnumFromAttributeName<T>(string name)
        {
            object obj = GetEnumFromAttributeName(typeof(T), name);

            // A miss yields default(T), which for an enum is its zero member, e.g.
            // LabelPosition.None, so a miss and a real None look the same.
            if (obj == null)
                return default(T);

            return (T)obj;
        }
    }
}
