namespace Ozeki
{
    /// <summary>
    /// Whether a custom predicate applies to the shown page of rows or to every row.
    /// </summary>
    public enum PredicateType : byte
    {
        [OzA_NiceTypeName("Page")]
        Page = 0,

        [OzA_NiceTypeName("All")]
        All = 1,
    }
}
