/*
 * Navigation panel whose pages come from the static NavPages list, the Servers and Authentication
 * Providers pages. The constructor sets a 380px menu, auto-width content, an inherited background
 * and the blue navigation style.
 */
using System;
using System.Collections.Generic;
using Ozeki;

namespace Ozeki
{
    public class Page_NG_Advanced : Page_NavigationPanel
    {
        public const string PAGE_ID = "Page_NG_Services";
        public static List<Type> NavPages = new List<Type>()
        {
            typeof(Page_Servers),
            typeof(Page_AuthenticationProviders),
        };

        protected override IEnumerable<Type> GetPagesList { get { return NavPages; } }

        public Page_NG_Advanced()
        {
            ID = PAGE_ID;
            MenuWidth = "380px";
            ContentContainer.CSS.Box.Width = "auto";
            ContentContainer.CSSUpdate();
            CSS.Background.Background = "inherit";
            CSSUpdate();
            AddClass("NavigationPanelBlue");
        }
    }
}
