using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

public class SiteMapRulesTests
{
    class TestLabeling : OzAppLabeling
    {
        public override string ProductName => "Test product";
        public override string Version => "1.2.3";
    }

    // The Chat Gateway's File > Compose opens a page of the app: its message composer.
    [Fact]
    public void GatewaysComposeLinkOpensItsComposer()
    {
        var app = OzAppChatGw.Instance;
        app.CreatePages();
        try
        {
            string href = app.CreateMenu().Children.Single(c => c.Name == "File").Children.Single().Href;
            var request = new OzGSNRequest(null, System.Net.WebUtility.UrlDecode(href["?a=".Length..]));
            Assert.Equal(OzAppGw.PageName_Gateway_Send, app.AppSitemap.FindPage(ref request)?.Name);
        }
        finally
        {
            OzSiteMap.Instance.RemoveChild(app.AppSitemap);
        }
    }

    // The Help app's toolbar and start menu open a tab of its About page by the tab's index.
    [Fact]
    public void HelpAppsTabLinksOpenTheirOwnTabsOnTheFirstStart()
    {
        OzAppHelp.AboutPages.Clear();
        var app = OzAppHelp.Instance;
        app.CreatePages();
        try
        {
            Assert.StartsWith("About&About_NavigationPanel_SelectedPanel=1&", app.PageName_HelpRemoteAccess);
            Assert.StartsWith("About&About_NavigationPanel_SelectedPanel=2&", app.PageName_Help_Connections);
        }
        finally
        {
            OzSiteMap.Instance.RemoveChild(app.AppSitemap);
        }
    }

    [Fact]
    public void PageAddedWithInitParameterIsServedBuiltWithIt()
    {
        // An application puts its About page under Help, built with the application's labeling.
        var root = new OzGSN(OzSiteMap.PageName_Home);
        root.AddChild("Help").AddChildTypeWithInitParam("About", typeof(Page_About), new OzAppLabeling[] { new TestLabeling() }, OzVisibility.Visible, "Info.svg");

        var request = new OzGSNRequest(null, "About");
        OzGSN node = root.FindPage(ref request);
        var container = Assert.IsAssignableFrom<OzGPC_SessionContainer>(node.GetHome());

        OzGPC page = container.GetGPC(new OzHttpRequestParamsBasic { Session = new OzHttpSession("session1") });
        Assert.IsType<Page_About>(page);
        string html = page.GetHTML();
        Assert.Contains("About Test product", html);
        Assert.Contains("Version: 1.2.3", html);
    }
}
