/*
 * Provides the help navigation panel, whose pages come from the static HelpPages list. Each
 * constructor call registers About and System Reset and skips duplicates, and GetNodeUrl turns a
 * page type into its selection parameter.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class Page_Help : Page_NavigationPanel
    {
        public static List<Type> HelpPages = new List<Type>();
        public const string PAGE_ID = "Help_NavigationPanel";

        protected override IEnumerable<Type> GetPagesList
        {
            get { return HelpPages; }
        }

        public Page_Help()
        {
            ID = PAGE_ID;
            registerHelpPages();
        }

        public static string GetNodeUrl(Type ozgpcPage)
        {
            // The URL uses the list index, so with About registered first, Page_SystemReset gets
            // "Help_NavigationPanel_SelectedPanel=1"; IndexOf returns -1 for a type that is not
            // listed.
            var index = HelpPages.IndexOf(ozgpcPage);
            return "Help_NavigationPanel_SelectedPanel=" + index;

        }
        private void registerHelpPages()
        {
            RegisterHelpPage(typeof(Page_About));
            RegisterHelpPage(typeof(Page_SystemReset));
        }

        public static void RegisterHelpPage(Type s)
        {
            lock (HelpPages)
            {
                if (!HelpPages.Contains(s))
                {
                    HelpPages.Add(s);
                }
            }
        }
    }
}
