using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

public class VisibilityAccessTests
{
    [Fact]
    public void PageVisibilityNamesWhoMayViewIt()
    {
        var app = new OzGSN("App");
        var forUsers = app.AddChild("Orders", OzVisibility.LoginRequired);
        var forGuests = app.AddChild("Availability", OzVisibility.Guest);

        // A visitor who is not logged in has no user ID.
        Assert.False(forUsers.CanView(null));
        Assert.True(forUsers.CanView("alice@localhost"));
        Assert.True(forGuests.CanView(null));
    }

    [Fact]
    public void APlainUserKeepsTheChatTabOfAnotherUsersDetailsPage()
    {
        var bob = new AppConnectionTests.Phone { Name = "bob" + Guid.NewGuid().ToString("N")[..6] };
        bob.PowerHost.CreatePower<OzPowerChat_Window>();
        var r = new OzHttpRequestParams(null, null, new OzHttpSession("alicetab") { UserID = "alice@localhost" }, new Dictionary<string, string>(), new OzHttpResp(), null);

        // The Chat tab's visibility is its quick button's: administrators only.
        var tabs = Assert.IsType<OzGPC_TabControl>(new OzGPC_EntityDetails(r, bob).RightPanel.Content);
        Assert.Contains(Enumerable.Range(0, tabs.TabItems.Count), i => tabs.GetTabContent(i) is OzGPC_SessionContainer<OzGPC_ChatForC>);
    }

    [Fact]
    public void AUsersOwnChatTabShowsItsConversationList()
    {
        var bob = new AppConnectionTests.Phone { Name = "bob" + Guid.NewGuid().ToString("N")[..6] };
        bob.PowerHost.CreatePower<OzPowerChat_Window>();
        OzChatAccountManager.Instance.FindOrCreateChatAccount(bob.ID, null);
        var r = new OzHttpRequestParams(null, null, new OzHttpSession("bobtab") { UserID = bob.ID }, new Dictionary<string, string>(), new OzHttpResp(), null);
        var tabs = Assert.IsType<OzGPC_TabControl>(new OzGPC_EntityDetails(r, bob).RightPanel.Content);
        var chat = Enumerable.Range(0, tabs.TabItems.Count).Select(i => tabs.GetTabContent(i)).OfType<OzGPC_ChatForDesktop>().Single();

        string html = chat.EvaluteToString(r);
        Assert.True(html.Contains("ChatForDesktopFriends"), html);
    }

    // Control Panel > Users > Authentication: the providers grid (Page_Manager of the providers)
    // draws a row for each provider, with its name and description.
    [Fact]
    public void TheAuthenticationProvidersGridListsTheProviders()
    {
        // Made at the program's start, the manager is the providers' default manager.
        _ = OzAuthenticationProviderManager.Instance;
        var grid = ((OzGPC_GWF<OzAuthenticationProvider>)new Page_Manager<OzAuthenticationProvider>().Page).Grid;
        grid.GenerateTable();

        string html = grid.Model.Table.GetHTML();
        Assert.Contains(">Local users<", html);
        Assert.Contains(">Basic authentication<", html);
    }
}
