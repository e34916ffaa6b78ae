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

    // The File Manager's grid shows a folder's items; a file renamed on disk is renamed in the
    // drive's tree by its watcher, and the folder tells its grid of the update.
    [Fact]
    public void AFileRenamedOnDiskIsRenamedInItsFoldersList()
    {
        string root = Directory.CreateTempSubdirectory("fm-drive-").FullName;
        Directory.CreateDirectory(Path.Combine(root, "fm"));
        File.WriteAllText(Path.Combine(root, "fm", "a.txt"), "a");
        var drive = new OzFM_Drive(null) { Name = root, AbsolutePath = root };
        drive.FM_Refresh();
        OzFM folder = drive.Single(x => x.Name == "fm");
        var updated = new System.Collections.Concurrent.ConcurrentQueue<string>();
        folder.OnItemUpdated += (s, e) => updated.Enqueue(e.Item.Name);
        drive.CreateFileSystemWatcher();
        try
        {
            File.Move(Path.Combine(root, "fm", "a.txt"), Path.Combine(root, "fm", "b.txt"));
            AppConnectionTests.WaitFor(() => !updated.IsEmpty);
            Assert.Equal(new[] { "b.txt" }, updated);
            Assert.Equal(new[] { "b.txt" }, folder.Select(x => x.Name));
        }
        finally
        {
            drive.DisposeFileSystemWatcher();
            Directory.Delete(root, true);
        }
    }

    // An app stopped and started again (Services: Stop, then Start) runs its start again: the
    // File Manager puts back the download filter that its stop took off the web server.
    [Fact]
    public void FileManagerStartedAgainAfterAStopServesDownloadsAgain()
    {
        var app = OzAppFileManager.Instance;
        app.Start();
        app.SafeStart(); // the apps feature's start calls it for every app
        app.Stop();
        Assert.DoesNotContain(OzHttpRequestFilterStatic_FileDownload.Instance, OzWebserverGui.Instance.GetFiltersCopy());

        app.Start();
        app.SafeStart();
        Assert.Contains(OzHttpRequestFilterStatic_FileDownload.Instance, OzWebserverGui.Instance.GetFiltersCopy());
    }

    // The Snap page (File Manager > a .snap file, or the Snap app's Open) loads the project its
    // link names, and no other file of the server.
    [Fact]
    public void SnapLoadsTheProjectItsLinkNamesButNoOtherFile()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(dir, "robot.snap"), "<project name=\"robot\"/>");
        File.WriteAllText(Path.Combine(dir, "notes.txt"), "shopping list");
        string Open(string name)
        {
            var link = new Dictionary<string, string> { ["File"] = "File__" + CyneTraStrings.EncodeToBase64String(Path.Combine(dir, name)) };
            var r = new OzHttpRequestParams(null, null, new OzHttpSession("snap" + name), link, new OzHttpResp(), null);
            new OzGPC_Snap().IndexB(r);
            return string.Join(" ", r.OnLoads);
        }
        try
        {
            Assert.Contains(CyneTraStrings.EncodeToBase64String("<project name=\"robot\"/>"), Open("robot.snap"));
            Assert.DoesNotContain(CyneTraStrings.EncodeToBase64String("shopping list"), Open("notes.txt"));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
