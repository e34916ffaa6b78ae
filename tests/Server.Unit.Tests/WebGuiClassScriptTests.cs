using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// The class script RefreshClass queues for a component no browser has seen (a file grid row
/// refreshes its classes from its base constructor, before its own classes are added) sets the
/// classes the component has when the script goes out.
/// </summary>
public class WebGuiClassScriptTests
{
    [Fact]
    public void AQueuedClassScriptSetsTheClassesTheComponentHasWhenSent()
    {
        var row = new OzGPC_Label("a.txt");
        row.Class = "GridTRHover";
        row.RefreshClass();
        row.Class = "OzFileRowContextMenu OzContextFile";

        var r = new OzHttpRequestParams(null, row, new OzHttpSession("classscript"), new Dictionary<string, string> { ["browsertabid"] = "T1" }, new OzHttpResp(), null);
        row.IndexAjax_UpdateIfNecessary(r);

        Assert.Contains(r.Response.GetAjaxUpdateItems(), x => x.Data == "var e = document.getElementById('" + row.ID + "'); if (e) e.className = 'OzFileRowContextMenu OzContextFile';");
    }

    // The Hardware page removes the node of a drive that went away and selects its first node.
    [Fact]
    public void ANavigationPanelSelectsAnotherNodeAfterItsSelectedNodeIsRemoved()
    {
        var panel = new OzGPC_NavigationPanel();
        var first = panel.AddNode("CPU", new OzGPC_Label("cpu"));
        var drive = panel.AddNode("Disk", new OzGPC_Label("disk"));
        panel.SelectNode(drive);
        panel.RemoveNode(drive);

        panel.SelectNode(first);

        Assert.Equal(0, panel.SelectedIndex);
        Assert.Contains("PanelNodeActive", first.Class);
    }

    // The user settings page shown to the next user of its session holds their details in place
    // of the last user's, beside the password page.
    [Fact]
    public void UserSettingsShownToASecondUserHoldOnlyTheirDetails()
    {
        var page = new Page_UserSettings();
        foreach (string name in new[] { "settings1", "settings2" })
        {
            var user = OzUserManager.Instance.CreateUser(name + Guid.NewGuid().ToString("N")[..6]);
            page.IndexB(new OzHttpRequestParams(null, page, new OzHttpSession("settingstab") { UserID = user.ID }, new Dictionary<string, string>(), new OzHttpResp(), page.ID));
        }

        Assert.Equal(2, page.Nodes.Count);
    }

    // A toolbar container of two rows shows an icon put into its second row.
    [Fact]
    public void AToolbarContainerShowsAnIconAddedToOneOfItsRows()
    {
        var toolbar = new OzGPC_ToolbarContainer(2);
        toolbar.Rows[1].Add(new OzGPC_ToolbarIcon_Compose());

        Assert.Equal(2, toolbar.Count);
        Assert.Contains("Compose", toolbar.GetHTML(null));
    }

    // A search field keeps the records that hold the text typed into it.
    [Fact]
    public void ASearchFieldKeepsTheRecordsHoldingItsText()
    {
        var field = new OzGPC_SearchField(new OzGPC_Label("Search"), new OzGPC_TextBox());
        field.Text = "ann";

        var found = field.GetFilteredArray(new Dictionary<int, string[]> { [1] = new[] { "Anna" }, [2] = new[] { "Bob" } });

        Assert.Equal(new[] { 1 }, found.Keys);
    }

    // A dictionary editor made from a dictionary of numbers shows one row per key.
    [Fact]
    public void ADictionaryEditorMadeFromNumbersShowsARowPerKey()
    {
        var editor = new OzGPC_DictionaryEditor<string, int>(new Dictionary<string, int> { ["max"] = 5, ["min"] = 1 });

        Assert.Equal(2, editor.Records.Count);
    }

    class SessionContainers : OzGPC_SessionContainer_Manager { }

    // Logins and logouts come more often than the idle sweep's wait; the sweep still runs.
    [Fact]
    public void TheIdleSweepOfSessionContainersRunsWhileSessionsAreDeleted()
    {
        var manager = new SessionContainers();
        int sweeps = 0;
        manager.CleanupTimer.Elapsed += (s, e) => Interlocked.Increment(ref sweeps);
        manager.CleanupTimer.Interval = 400;
        for (int i = 0; i < 10; i++)
        {
            var session = new OzHttpSession();
            OzHttpSessionManager.Instance.Add(session);
            OzHttpSessionManager.Instance.Remove(session);
            Thread.Sleep(100);
        }
        manager.Dispose();

        Assert.True(sweeps > 0);
    }

    public class DayWithTypes
    {
        public List<string> DayTypeOptions() => new() { "Holiday", "Workday" };
    }

    // A form that loads a day twice shows its two day types once, not twice.
    [Fact]
    public void ACheckboxListFilledFromItsOwnerShowsEachOptionOnce()
    {
        var list = new OzGPC_CheckboxList_WithOptions("DayTypeOptions");
        var prop = new OzPropertyTreeItem(null) { ParentObject = new DayWithTypes() };

        list.SetValue(new List<string> { "Holiday" }, prop);
        list.SetValue(new List<string> { "Workday" }, prop);

        Assert.Equal(2, list.Records.Count);
    }

    // An image moved and resized in the sketch editor is drawn at its new place after a reload.
    [Fact]
    public void AnImageMovedAndResizedInTheSketchEditorKeepsItsNewPlaceAndSize()
    {
        var image = new Ozeki.SVG.OzSVG_SVGImage(new XDSVGImage("a.png", new XDPoint(1, 2), 10, 20));

        image.CallOnTransformationEventOccured(new Ozeki.SVG.OzSVGTransformationEventArgs(new Dictionary<string, string>
        { ["x"] = "5", ["y"] = "6", ["width"] = "30", ["height"] = "40", ["transform"] = "1,0,0,1,3,4" }), Ozeki.SVG.OzSVG.SVGTransformationEvent.RESIZE);

        Assert.Equal((8.0, 10.0, 30, 40), (image.Image.Position.X, image.Image.Position.Y, image.Image.Width, image.Image.Height));
    }
}
