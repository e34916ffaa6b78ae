using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class Page_NG_Advanced : Page_NavigationPanel
    {
        public const string PAGE_ID = "Page_NG_Services";

        public static List<Type> NavPages = new List<Type>
        {
            typeof(Page_Servers),
            typeof(Page_AuthenticationProviders),
            typeof(Page_SubmitReferences),
#if HLR
            typeof(Page_SMSHLR)
#endif
        };

        protected override IEnumerable<Type> GetPagesList
        {
            get
            {
                return NavPages;
            }
        }

        public Page_NG_Advanced()
        {
            ID = PAGE_ID;
            base.MenuWidth = "380px";
            base.ContentContainer.CSS.Box.Width = "auto";
            base.ContentContainer.CSSUpdate();

            base.CSS.Background.Background = "inherit";
            base.CSSUpdate();

            AddClass("NavigationPanelBlue");
        }
    }
}
