using System.Reflection;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

public class SystemAppsRulesTests
{
    // The Diagnostics app's menu: visible folders with visible pages (labels default to the names).
    [Fact]
    public async Task AppMenuOfNestedVisiblePagesIsBuiltOnce()
    {
        var app = OzSiteMap.Instance.AddChild("MenuTestApp", OzVisibility.Hidden, "");
        app.Prefix = "MenuTestApp";
        app.AddChild("File").AddChildType("Hardware", typeof(OzGPC_List), OzVisibility.Visible, "x.svg");

        var build = Task.Run(() => { var menu = new OzGPC_AppMenu(app); menu.RegenerateMenu(null); return menu.GetHTML(); });
        Assert.Same(build, await Task.WhenAny(build, Task.Delay(10000)));

        string html = await build;
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(html, ">File<"));
        Assert.Contains(">Hardware<", html);
    }

    // The diagnostics feature's resource-usage logging writes the item managers' CSV.
    [Fact]
    public void ResourceUsageLoggingWritesTheItemManagersCsv()
    {
        OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzHeartBeatEntry), OzHeartBeatEntryManager.Instance);
        string dir = Path.Combine(ZenbeNex.DataDir, "Diagnostics", "ItemManagers");
        var before = Directory.Exists(dir) ? Directory.GetFiles(dir).ToHashSet() : new HashSet<string>();

        typeof(OzFeatureDiagnostics).GetMethod("logResourceUsage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(OzFeatureDiagnostics.Instance, null);

        // The export writes on a task of its own.
        string[] lines = Array.Empty<string>();
        for (int i = 0; i < 100 && !lines.Any(l => l.StartsWith("Scheduled jobs,")); i++)
        {
            Thread.Sleep(100);
            string csv = Directory.Exists(dir) ? Directory.GetFiles(dir, "ItemManagers_*.csv").SingleOrDefault(f => !before.Contains(f)) : null;
            if (csv != null)
                lines = File.ReadAllLines(csv);
        }
        Assert.Equal("Type name,Type,Count", lines[0]);
        Assert.Contains(lines, l => l.StartsWith("Scheduled jobs,Ozeki.OzHeartBeatEntry,"));
    }
}
