namespace Ozeki
{
    /// <summary>
    /// Which rows a select-all action covers: every row of the filter, or the rows of the shown
    /// page.
    /// </summary>
    public enum OzGridSelection : byte
    {
        [OzA_NiceTypeName("All")]
        All = 0,

        [OzA_NiceTypeName("Page")]
        Page = 1,
    }
}
