namespace Ozeki
{
    using System.Collections.Generic;

    /// <summary>
    /// Nav page for Next Generation Connections.
    /// </summary>
    public class Page_NG_Connections : Page_NavigationPanel
    {
        public const string PAGE_ID = "NGConnections_NavigationPanel";
        public static List<System.Type> NavPages = new List<System.Type> { typeof(Page_NG_Connections_ServiceProviders), typeof(Page_NG_Connections_Users) };

        protected override IEnumerable<System.Type> GetPagesList
        {
            get { return NavPages; }
        }

        public Page_NG_Connections()
        {
            ID = PAGE_ID;

            //Adjusting the width of the menu column width
            this.MenuWidth = "380px";

            //No width set for the content
            ContentContainer.CSS.Box.Width = "auto";
            ContentContainer.CSSUpdate();

            // Applying the blue navigation panel style
            AddClass("NavigationPanelBlue");
        }

        /// <summary>
        /// The index comes from NavPages, so changing that list's order changes these URLs. A type
        /// not in the list gives -1.
        /// </summary>
        public static string GetNodeUrl(System.Type page)
        {
            int selected = NavPages.IndexOf(page);
            return PAGE_ID + "_SelectedPanel=" + selected;
        }
    }
}
