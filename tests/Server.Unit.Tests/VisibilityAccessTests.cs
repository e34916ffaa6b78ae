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
}
