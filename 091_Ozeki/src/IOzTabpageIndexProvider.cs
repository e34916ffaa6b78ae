namespace Ozeki
{
    /// <summary>
    /// This interface provides an default index for tabpage.
    /// </summary>
    public interface IOzTabpageIndexProvider
    {
        /// <summary>
        /// Get the default index.
        /// </summary>
        /// <returns>Index number.</returns>
        int GetDefaultTabIndex();
    }
}
