using System.Text.Json;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

public class WebGuiReplyTests
{
    // WebGui.js reads a reply as a JSON list of {type, id, data}, applied in the order added.
    [Fact]
    public void ReplyIsTheJsonListTheBrowserScriptApplies()
    {
        var resp = new OzHttpResp();
        resp.AddAjaxUpdate("gpc1", "<div id=\"gpc1\">old</div>");
        resp.ExecuteInCurrentResponse("first();");
        resp.AddStyle("gpc2", "color: red;");
        resp.AddAjaxUpdate("gpc1", "<div id=\"gpc1\">new</div>");
        resp.NavigateTo("/?a=Home");

        var items = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(resp.ToJson());

        Assert.Equal(new[] { "Execute", "Style", "Update", "Execute" }, items.Select(x => x["type"]));
        Assert.Equal(new[] { null, "gpc2", "gpc1", null }, items.Select(x => x["id"]));
        Assert.Equal("<div id=\"gpc1\">new</div>", items[2]["data"]);
        Assert.Equal("color: red;", items[1]["data"]);
        Assert.Equal("window.location.href=\"/?a=Home\";", items[3]["data"]);
    }
}
