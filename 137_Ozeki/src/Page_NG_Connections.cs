/*
 * Navigation panel over the service provider and user connection pages, with a 380px menu and the
 * blue style.
 */
using System;
using System.Collections.Generic;
using Ozeki;

namespace Ozeki
{
    public class Page_NG_Connections : Page_NavigationPanel
    {
        public const string PAGE_ID = "NGConnections_NavigationPanel";
        
        public static List<Type> NavPages = new List<Type>()
        {
            typeof(Page_NG_Connections_ServiceProviders),
            typeof(Page_NG_Connections_Users),
        };
        
        protected override IEnumerable<Type> GetPagesList { get { return NavPages; } }

        public Page_NG_Connections()
        {
            ID = PAGE_ID;
            MenuWidth = "380px";
            ContentContainer.CSS.Box.Width = "auto";
            ContentContainer.CSSUpdate();
            AddClass("NavigationPanelBlue");
        }
        
        /// <summary>
        /// Builds the selection parameter from the page's position in NavPages, so
        /// Page_NG_Connections_Users gives NGConnections_NavigationPanel_SelectedPanel=1; a type
        /// not in the list gives -1.
        /// </summary>
        public static string GetNodeUrl(Type page)
        {
            int index = NavPages.IndexOf(page);
            return PAGE_ID+"_SelectedPanel="+index;
        }
    }
}
