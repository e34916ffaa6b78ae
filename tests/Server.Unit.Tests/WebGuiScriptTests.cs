using System.Text.RegularExpressions;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// A control's browser event calls a function of the script its page names (or of WebGui.js):
/// a call of an undefined function stops the event's script there, before its report to the
/// server, so the control does nothing.
/// </summary>
[Collection("Connection manager")]
public class WebGuiScriptTests
{
    static string Script(string name)
    {
        using var s = typeof(OzGPC).Assembly.GetManifestResourceStream("Ozeki." + name);
        Assert.NotNull(s);
        return new StreamReader(s).ReadToEnd();
    }

    static void AssertCallsDefined(string html, string script, params string[] functions)
    {
        foreach (string f in functions)
        {
            Assert.Contains(f + "(", html);
            Assert.Contains("function " + f + "(", Script(script));
        }
    }

    // The recycle bin's, a drive's, a chat message's right-click menu.
    [Fact]
    public void RightClickOpensTheMenuThroughContextMenuJs()
    {
        var list = new OzGPC_ContextMenuList(new OzGPC_Label("icon"), new OzGPC_ContextMenu("m"));
        AssertCallsDefined(list.GetHTML(), "ContextMenu.js", "OzContextMenuFunction");
    }

    // A connection's Events: Clear empties the lines.
    [Fact]
    public void LogviewerClearCallsLogviewerJs()
    {
        var log = new OzGPC_Logviewer();
        AssertCallsDefined(log.GetHTML(), "Logviewer.js", "RemoveAllLine");
    }

    [Fact]
    public void ClusterStartCircleCallsClusterStartJs()
    {
        var startStop = new OzGPC_ClusterStartStop();
        AssertCallsDefined(startStop.GetHTML(), "ClusterStart.js", "ClusterStartClick");
    }

    // A route's From / To list: its cog opens the connection type filter ("Any connection").
    [Fact]
    public void ConnectionFilterCogOpensThroughWebGuiJs()
    {
        var combo = new OzGPC_ComboBox_Connection_Filtered();
        AssertCallsDefined(combo.GetHTML() + combo.OnLoad, "WebGui.js", "ToggleMultiCheckBox", "InitMultiCheckBoxOut");
        combo.Dispose();
    }

    // A connection group's Members (Control Panel > Create new Connection > Messaging connection >
    // Connection Group): the user opens the type filter with the cog, checks a type, picks a
    // connection and clicks Add; the member Add lists (the combo's name and the ID) is what the
    // form's TryParse reads.
    [Fact]
    public void ConnectionGroupMembersAddThroughWebGuiJsIsWhatTheFormReads()
    {
        var member = new OzC_TesterConnection { Name = "groupmember" + Guid.NewGuid().ToString("N")[..6] };
        var selector = new OzGPC_ConnectionSelector { Name = "ConfigMembers" };
        selector.Manager.Add(member);
        try
        {
            selector.SetValue(new OzGroupConnectionList(new List<OzC> { member }), null);
            // The type box the user unchecked before (kept in the session) is unchecked on load.
            var session = new OzHttpSession("group");
            session.AddOrUpdatePersistentSessionData("ConnectionComboSessionFiltered", "Tester connection");
            selector.IndexB(new OzHttpRequestParams(null, selector, session, new Dictionary<string, string>(), new OzHttpResp(), selector.ID));
            string html = selector.GetHTML() + selector.OnLoad;
            AssertCallsDefined(html, "WebGui.js", "ConnectionGroupMultiCheckBox", "ConnectionGroupTypeCheck", "AddConnectionGroupButtonClick",
                "AddConnectionGroupFromCombo", "ConnectionGroupTypeFirstUnCheck", "InitConnectionGroupMultiCheckBoxOut", "OnLoadSetConnectionGroupComboValue");
            // The type boxes show or hide a connection by the type its option names.
            Assert.Contains("value=\"" + member.ID + "\" data-itemtype='Tester connection'", html);
            string combo = Regex.Match(html, "<select id=\"" + selector.Combo.ID + "\" name=\"([^\"]*)\"").Groups[1].Value;
            selector.TryParse(null, null, new Dictionary<string, string> { [combo] = member.ID, [combo + member.ID] = member.ID }, null, null, out object members, new List<OzInvalidValue>());
            Assert.Equal(new OzC[] { member }, (IEnumerable<OzC>)members);
        }
        finally
        {
            selector.Manager.Remove(member);
            selector.Dispose();
        }
    }

    // Leaving a number picker (a camera's, a certificate's) reports its number.
    [Fact]
    public void NumberPickerReportsItsNumberThroughWebGuiJs()
    {
        var picker = new OzGPC_NumberPickerInt("Days", 5, 1, 10);
        AssertCallsDefined(picker.GetHTML(), "WebGui.js", "NumberPickerChange", "NumberCheckRange");
    }

    // An address book's Refresh button (SQL, LDAP, combined, file books) shows its loading image
    // and reports the click.
    [Fact]
    public void AddressBookRefreshButtonCallsRefreshAndLoadingButtonJs()
    {
        var refresh = new OzGPC_RefreshAndLoadingButton(new OzAddressbook_Combined());
        AssertCallsDefined(refresh.GetHTML(), "RefreshAndLoadingButton.js", "RefreshAndLoadingButton");
    }

    // A book's Contacts page holds its contact form beside the book's own (hidden) form, both with
    // a Name box: a form's Ok posts the boxes of its own generated form, so the server reads the
    // typed name (the box named form name + attribute name).
    [Fact]
    public void FormOkPostsTheBoxesOfItsOwnGeneratedForm()
    {
        string form = OzFormFactory.CreateForm(new OzContact()).GetHTML();
        Assert.Matches("(?s)class='GeneratedForm'>.*name=\"Name\".*value=\"Ok\"", form);
        Assert.Contains("closest('.GeneratedForm')", Script("WebGui.js"));
    }

    // A form made without the factory (a device list's add form) keeps the buttons its
    // constructor made: its Cancel still reaches the form.
    [Fact]
    public void CancelOfAFormMadeWithoutTheFactoryReachesTheForm()
    {
        var form = new OzGPC_GForm(new OzGForm_Style { ButtonType = OzButtonSet.OkCancel });
        bool cancelled = false;
        form.OnCancel += (_, _) => cancelled = true;
        form.Cancel.JS.CallOnClick(new OzAjaxUpdateArgs());
        Assert.True(cancelled);
    }

    // A notification hint's close glyph is the cross, not its entity's text.
    [Fact]
    public void StatusHintCloseGlyphIsACross()
    {
        string html = new OzGPC_StatusHint().GetHTML();
        Assert.Contains(">&#10006;<", html);
    }

    // The Robot Developer's connection panel titles its grid with a link to the connections.
    [Fact]
    public void RobotDeveloperConnectionsTitleIsALink()
    {
        var grid = (OzGPC_Grid<OzC>)new OzGPC_SolutionExplorer().ItemsCopy[0];
        string html = grid.Title.GetHTML();
        Assert.Contains("<a href='?a=Connections'", html);
    }
}
