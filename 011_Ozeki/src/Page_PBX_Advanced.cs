/*
 * Navigation panel page for the advanced PBX settings. Its menu pages come from the static
 * NavPages type list: servers, authentication providers, blacklist and SIP registrations.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
	[OzA_Icon("smart_icon.svg")]
    [OzA_NiceTypeName("Ozeki PBX Advanced")]
    [OzA_Description("Manage your pbx system advanced settings")]
	public class Page_PBX_Advanced : Page_NavigationPanel
    {
        #region Constants
        /// <summary>
        /// Must equal PBXPanelAdvancedID in OzAppPbx, or the Features tab links will not preselect
        /// a panel.
        /// </summary>
        public const string PAGE_ID = "PBX_Advanced_NavigationPanel";
        #endregion Constants

        /// <summary>
        /// This list is public and static, so a type added to it shows up in every panel built
        /// afterwards.
        /// </summary>
        public static List<Type> NavPages = new List<Type>() { typeof(Page_Servers), typeof(Page_AuthenticationProviders), typeof(Page_Blacklist), typeof(Page_SipRegistrations) };
        protected override IEnumerable<Type> GetPagesList { get { return NavPages; } }

		public Page_PBX_Advanced()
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
