namespace Ozeki
{
    /// <summary>
    /// File names of the style sheets (embedded resources) that pages name.
    /// </summary>
    public static class ResCSS
    {
        public const string OzAppHelpSearch_css = "OzAppHelpSearch.css";
        public const string RemoteAccessPage_css = "RemoteAccessPage.css";
    }
}
