/*
 * Navigation panel page whose panel list is the shared OzAppHelp.AboutPages list. GetNodeUrl turns
 * a page type's position in that list into the query fragment that selects its panel, and an
 * unregistered type gives index -1.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class Page_HelpApp_About : Page_NavigationPanel
    {
        public const string PAGE_ID = "About_NavigationPanel";

        protected override IEnumerable<System.Type> GetPagesList => OzAppHelp.AboutPages;

        public Page_HelpApp_About()
        {
            ID = PAGE_ID;
            DisableAjax();
        }

        public static string GetNodeUrl(System.Type page)
        {
            var index = OzAppHelp.AboutPages.IndexOf(page);
            return "About_NavigationPanel_SelectedPanel=" + index + CyneTraStrings.NoCacheRandomString();
        }
    }
}
