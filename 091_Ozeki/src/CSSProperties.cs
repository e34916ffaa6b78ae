/*
 * Base for typed wrappers over one CSSGenerator: subclasses map each property to a fixed CSS key,
 * and RemoveCSS clears one key per enum member.
 */
namespace Ozeki
{
    public class CSSProperties
    {
        protected CSSGenerator CSS { get; set; }

        public CSSProperties(CSSGenerator css)
        {
            CSS = css;
        }

        public T GetEnumValue<T>(string name)
        {
            var attributeName = CSS.GetProperty(name);
            // Missing or empty text yields default(T), which is the zero value when T is an enum.
            if (string.IsNullOrEmpty(attributeName))
            {
                return default;
            }
            return (T)OzA_NiceTypeName.GetEnumFromAttributeName(typeof(T), attributeName);
        }
    }

    public abstract class CSSProperties<T> : CSSProperties
    {
        public CSSProperties(CSSGenerator css) : base(css) { }
        public abstract void RemoveCSS(T properties);
    }
}
