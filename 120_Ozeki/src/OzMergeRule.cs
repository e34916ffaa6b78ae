namespace Ozeki
{
    /// <summary>
    /// How an item list is merged into a combined list: its items are added (Union), only the
    /// common items are kept (Intersect), or its items are taken out (Except).
    /// </summary>
    public enum OzMergeRule
    {
        [OzA_NiceTypeName("Or")]
        Union = 0,

        [OzA_NiceTypeName("And")]
        Intersect = 1,

        [OzA_NiceTypeName("Not")]
        Except = 2
    }
}
