/*
 * Builds a navigation panel page whose sub-page list is assembled once and kept in a static cache
 * shared by every instance. The base class reads that list through GetPagesList. The constructor
 * sets the page ID, menu width, content width and background, then adds a CSS class.
 */
using System;
#region using directives

using System.Collections.Generic;



#endregion

namespace Ozeki
{
	/// <summary>
	/// SMS Gateway Advanced
	/// </summary>
	public class Page_SMSGw_Advanced : Page_NavigationPanel
	{
        #region Vars.Const
        public const string PAGE_ID = "Page_SMSGw_Services";

        /// <summary>
        /// Null until the first getNavPages call, then reused by every instance of this page.
        /// </summary>
        private static List<Type> _NavPages;
        #endregion

        #region Vars.Dyn
		#endregion

        #region Events

        #endregion

        #region Methods.Private 

        private List<Type> getNavPages()
        {
            if (_NavPages != null)
                return _NavPages;

            var result = new List<Type>();
            result.Add(typeof(Page_Servers));
            result.Add(typeof(Page_AuthenticationProviders));
            result.Add(typeof(Page_SubmitReferences));

            // Looked up by name at run time, so the HLR page is listed only when a type of that
            // name can be found; otherwise the list holds just the three fixed pages.
            var pageSMSHLR = OzReflection.FindTypeByName("Page_SMSHLR");            
            if (pageSMSHLR !=null)
                result.Add(pageSMSHLR);

            // Storing the list here lets later calls return early at the null check without
            // rebuilding it.
            _NavPages = result;
            return result;
        }
        #endregion
        #region Methods.Protected 
        #endregion

        #region Methods.Public 
        #endregion


        #region Inheritance

        protected override IEnumerable<Type> GetPagesList { get { return getNavPages(); } }
        #endregion

        #region Constructors
        public Page_SMSGw_Advanced()
        {
            ID = PAGE_ID;
            MenuWidth = "380px"; // must be applied before class

            // adjust content width
            ContentContainer.CSS.Box.Width = "auto"; 
            // Called after the width change so that the new box width is applied to the content
            // container.
            ContentContainer.CSSUpdate();

            CSS.Background.Background = "inherit";
            CSSUpdate();

            AddClass("NavigationPanelBlue");
        }
        #endregion
    }
}
