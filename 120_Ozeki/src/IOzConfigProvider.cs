namespace Ozeki
{
    /// <summary>
    /// Marks an item whose details page gets a "Configure" tab; the tab holds the form built from
    /// the item's own configuration members.
    /// </summary>
    public interface IOzConfigProvider
    {
    }
}
