/*
 * Represents a message template as a named value with a segmentation flag. The fixed templates are
 * public static fields, and reflection over those fields lists their names and finds a template by
 * name.
 */
namespace garviNia
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;

    public enum SerializeType
    {
        XML,
        AMPERSAND
    }

    /// <summary>
    /// Works like an enumeration of reference instances; no Equals override is shown, so two
    /// instances with the same Value are different objects.
    /// </summary>
    public sealed class Template
    {
        /// <summary>
        /// All six predefined templates are created through the one-argument constructor, so their
        /// SendSegmented is false.
        /// </summary>
        public static readonly Template None = new Template("None");
        public static readonly Template InfoBlast = new Template("InfoBlast");
        public static readonly Template Bezeq = new Template("Bezeq");
        public static readonly Template Rest = new Template("Rest");
        public static readonly Template GalrotroHu = new Template("GalrotroHu");
        public static readonly Template GalrotroWeb2Sms = new Template("GalrotroWeb2Sms");
        public Boolean SendSegmented { get; private set; }
        public string Value { get; private set; }

        public Template(string value) : this(value, false)
        {
        }

        public Template(string value, Boolean sendSegmented)
        {
            this.Value = value;
            this.SendSegmented = sendSegmented;
        }

        /// <summary>
        /// Reads every public static field and casts it to Template, so adding a public static
        /// field of another type here would make this throw InvalidCastException. The names come
        /// back as a List&lt;string&gt;.
        /// </summary>
        public static ICollection GetValues()
        {
            Type type = typeof(Template);
            FieldInfo[] fieldInfos = type.GetFields(BindingFlags.Public | BindingFlags.Static);
            var values = new System.Collections.Generic.List<string>();
            foreach (var item in fieldInfos)
            {
                values.Add(((Template)type.GetField(item.Name).GetValue(null)).Value);
            }
            return values;
        }

        /// <summary>
        /// Matches Value exactly and case-sensitively. Parse("Rest") returns the shared Rest
        /// instance, while Parse("rest") returns a new Template with Value "rest" and SendSegmented
        /// false, which is not reference-equal to Rest.
        /// </summary>
        public static Template Parse(string str)
        {
            Type type = typeof(Template);
            FieldInfo[] fieldInfos = type.GetFields(BindingFlags.Public | BindingFlags.Static);
            foreach (var fieldInfo in fieldInfos)
            {
                Template item = ((Template)type.GetField(fieldInfo.Name).GetValue(null));
                if (item.Value == str)
                {
                    return item;
                }
            }
            return new Template(str);
        }
    }
}
