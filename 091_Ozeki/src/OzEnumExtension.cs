namespace Ozeki
{
    public static class OzEnumExtension
    {
        /// <summary>
        /// The stylesheet or display name of an enum value (its OzA_NiceTypeName, else the member
        /// name); null for a null value, so setting a CSS property to null removes the rule.
        /// </summary>
        public static string Get(this Enum value)
        {
            return value == null ? null : OzA_NiceTypeName.Get(value);
        }
    }
}
