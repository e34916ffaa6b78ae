namespace Ozeki
{
    /// <summary>
    /// CSS class names the help pages put on their elements.
    /// </summary>
    public static class cls
    {
        public const string HelpSearch = "HelpSearch";
        public const string HelpSearchLeftContent = "HelpSearchLeftContent";
        public const string HelpSearchTitle = "HelpSearchTitle";
        public const string HelpSearchInput = "HelpSearchInput";
        public const string HelpSearchFrame = "HelpSearchFrame";
        public const string ConnectionHelpTabItem = "ConnectionHelpTabItem";
    }
}
