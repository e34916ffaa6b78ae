
/*
 * Navigation panel page listing the settings, servers and authentication provider pages. The list
 * of page types is built on first request and cached in a static field that all instances share.
 */
namespace Ozeki;

public class Page_AI_Advanced : Page_NavigationPanel
{
	public const string PAGE_ID = "Page_AI_Advanced";
	private static List<Type> _NavPages = null;
	private List<Type> getNavPages()
	{
		if (_NavPages != null) return _NavPages;

		var navPages = new List<Type>()
		{
			typeof(Page_AIStudio_Settings),
			typeof(Page_Servers),
			typeof(Page_AuthenticationProviders)
		};

		_NavPages = navPages;
		return navPages;
	}
	protected override IEnumerable<Type> GetPagesList
	{
		get { return getNavPages(); }
	}

	public Page_AI_Advanced()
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
