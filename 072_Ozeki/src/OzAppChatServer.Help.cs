namespace Ozeki
{
    public partial class OzAppChatServer
    {
        /// <summary>
        /// The chat domain help page, reached by its name (PageName_ChatDomainHelp) from the
        /// Chat Server's pages rather than from the menu.
        /// </summary>
        private void createHelpPage()
        {
            AppSitemap.AddChildType(PageName_ChatDomainHelp, typeof(Page_ChatServer_ChatDomainHelp), OzVisibility.Hidden, "Info.svg");
        }
    }
}
