using System.Net;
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

    // The web GUI's page check asks the site map's groups as the menus do (OzGSN.CanView): a
    // logged-in user who is no administrator gets no page of an app for administrators only
    // (the SMS Gateway's Routing page, its users' details), not even an Ajax request of it.
    [Fact]
    public async Task AUserGetsNoPageOfAnAppForAdministratorsOnly()
    {
        string name = "AdminsApp" + Guid.NewGuid().ToString("N")[..6];
        OzGSN app = OzSiteMap.Instance.AddChild(name, OzVisibility.Hidden, "");
        app.Prefix = name;
        app.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
        app.AddChild("Routing", new OzGPC_Label("routes"), OzVisibility.Hidden);
        var session = new OzHttpSession { UserID = "bob@localhost" };
        OzHttpSessionManager.Instance.Add(session);
        int port = EmailServerTests.FreePort();
        using var web = new HttpListener();
        web.Prefixes.Add($"http://127.0.0.1:{port}/");
        web.Start();
        try
        {
            using var client = new HttpClient();
            var request = new HttpRequestMessage(HttpMethod.Post, $"http://127.0.0.1:{port}/{name}/?a=Routing") { Content = new StringContent("mode=AjaxUpdate", System.Text.Encoding.UTF8, "application/x-www-form-urlencoded") };
            request.Headers.Add("Cookie", OzHttpSession.CookieName + "=" + session.ID);
            var getting = client.SendAsync(request);
            Assert.True(new OzHttpResponseGenerator(new OzGPL_Main()).ProcessHttpRequest(new OzHttpListenerContextDotNet(await web.GetContextAsync())));
            Assert.Equal(HttpStatusCode.NotFound, (await getting).StatusCode);
        }
        finally
        {
            OzHttpSessionManager.Instance.Remove(session);
            OzSiteMap.Instance.RemoveChild(app);
        }
    }

    // A user is put into the System users group when it is made (OzUser's powers), so the pages
    // (and start menu entries) of an app for that group are the user's.
    [Fact]
    public void ANewUserMayViewThePagesOfAnAppForSystemUsers()
    {
        var user = new OzUser();
        OzConnectionManager.Instance.Add(user);
        user.Start(); // its powers are made as the program starts it
        try
        {
            var app = new OzGSN("UsersApp");
            app.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupSystemUsers);
            Assert.True(app.AddChild("Home").CanView(user.ID));
        }
        finally
        {
            user.PowerHost.GetPower<OzPowerGroupMember>()?.Remove(OzUserGroupManager.GroupName_SystemUsers);
            OzConnectionManager.Instance.Remove(user);
        }
    }

    // The Phone System's pages (extensions, outside lines, users, activation) are for
    // administrators: a user of the Chat group gets none of them.
    [Fact]
    public void AChatUserMayNotViewThePhoneSystemsPages()
    {
        var user = new OzUser();
        OzConnectionManager.Instance.Add(user);
        user.Start();
        user.PowerHost.GetPower<OzPowerGroupMember>().Add(OzUserGroupManager.Instance.GroupChat.ID);
        OzAppPbx.Instance.CreatePages();
        try
        {
            Assert.False(OzAppPbx.Instance.AppSitemap.CanView(user.ID));
        }
        finally
        {
            OzSiteMap.Instance.RemoveChild(OzAppPbx.Instance.AppSitemap);
            user.PowerHost.GetPower<OzPowerGroupMember>().Remove(OzUserGroupManager.Instance.GroupChat.ID);
            OzConnectionManager.Instance.Remove(user);
        }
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

    // A code of the authenticator app opens the second login step once: the same code sent
    // again within its 30 seconds is refused.
    [Fact]
    public void AnAuthenticatorCodeLogsInOnlyOnce()
    {
        var user = new OzUser { NameAtDomain = "totp" + Guid.NewGuid().ToString("N")[..6] + "@localhost" };
        user.PowerPassword.SetPassword("totppw");
        var authenticator = new OzTwoFactorTokenProviderAuthenticator();
        authenticator.TryStartSetup(user, out string secret, out _, out _);
        string code = new OtpNet.Totp(OtpNet.Base32Encoding.ToBytes(secret)).ComputeTotp();
        Assert.True(authenticator.TryFinishSetup(user, secret, code, out string error), error);

        Assert.True(authenticator.ValidateToken(user, "totppw", code, out error), error);
        Assert.False(authenticator.ValidateToken(user, "totppw", code, out _));
    }
}
