namespace Ozeki
{
    /// <summary>
    /// This interface handles the tabs to be provided for download.
    /// </summary>
    public interface IOzTabpageProvider
    {
        /// <summary>
        /// Get the tabs.
        /// </summary>
        /// <param name="r">The HTTPP listener request parameters.</param>
        /// <returns>Returns the tabs for the tabpages.</returns>
        List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r);
    }
}
