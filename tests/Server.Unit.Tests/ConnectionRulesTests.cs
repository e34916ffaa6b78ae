using System.Reflection;
using Ozeki;
using Xunit;

// The program's managers, router and message monitor are one per process: the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Server.Unit.Tests;

[Collection("Connection manager")]
public class ConnectionRulesTests
{
    // A connection that binds later (as SMPP, e-mail or OZX do): PerformConnect only starts the
    // work; the connection reports itself when the other side has answered.
    class BindLaterConnection : OzC
    {
        public int ConnectAttempts, Releases;
        public override OzMessagingModeType MessagingMode => OzMessagingModeType.NonMessaging;
        public override OzThreadingModel ThreadModel() => OzThreadingModel.Disabled;
        protected override void PerformConnect() => ConnectAttempts++;
        protected override void PerformDisconnect() => Releases++;
        public void Bound() => CallOnConnected();
        public void BindFailed() => CallOnDisconnected();
    }

    class AtOnceConnection : OzC
    {
        public override OzMessagingModeType MessagingMode => OzMessagingModeType.NonMessaging;
        public override OzThreadingModel ThreadModel() => OzThreadingModel.Disabled;
    }

    public ConnectionRulesTests()
    {
        // The connections tell the connection manager about their state; the test gives them a
        // private, in-memory one instead of the program's manager kept on disk.
        typeof(OzConnectionManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Activator.CreateInstance(typeof(OzConnectionManager), nonPublic: true));
    }

    [Fact]
    public void BindLaterConnectionIsConnectedOnlyWhenItReportsIt()
    {
        var c = new BindLaterConnection { Name = "smpp" };
        int connected = 0, disconnected = 0;
        c.OnConnected += (s, e) => connected++;
        c.OnDisconnected += (s, e) => disconnected++;

        c.Connect();
        Assert.Equal(OzConnectionState.Connecting, c.ConnectionState);
        c.Connect(); // a second request while the bind is under way starts no second bind
        Assert.Equal(1, c.ConnectAttempts);
        Assert.Equal(0, connected);

        // The bind fails: down again, but the wish to be connected stays for the next attempt.
        c.BindFailed();
        Assert.Equal(OzConnectionState.Disconnected, c.ConnectionState);
        Assert.Equal(OzDesiredConnectionState.Connected, c.DesiredConnectionState);

        c.Connect();
        c.Bound();
        c.Bound();
        Assert.Equal(OzConnectionState.Connected, c.ConnectionState);
        Assert.Equal(1, connected);

        c.Disconnect();
        Assert.Equal(OzConnectionState.Disconnected, c.ConnectionState);
        Assert.Equal(OzDesiredConnectionState.Disconnected, c.DesiredConnectionState);
        Assert.Equal(2, disconnected);
        c.Dispose();
    }

    // A connection whose connect failed is retried by its Keep connection power (SQL messaging on
    // a database that refuses the login) or by its own work (the SMPP client's keep-alive layer);
    // deleted, it logged "Reconnect requested" every 16 s.
    [Fact]
    public void DeletedConnectionWhoseConnectFailedIsNotRetried()
    {
        var c = new BindLaterConnection { Name = "retried" };
        c.PowerHost.CreatePower<OzPowerKeepConnection>().KeepConnectionConfig.ReconnectPeriod_Sec = 0;
        OzConnectionManager.Instance.Add(c);
        c.Connect();
        c.BindFailed();

        OzConnectionManager.Instance.Remove(c);
        Thread.Sleep(4500); // the power looks every 2 s

        Assert.Equal((1, 1), (c.ConnectAttempts, c.Releases));
    }

    [Fact]
    public void ConnectionWithoutBindIsConnectedAtOnceAndDisconnectsBack()
    {
        var c = new AtOnceConnection { Name = "plain" };
        c.Connect();
        Assert.Equal(OzConnectionState.Connected, c.ConnectionState);
        c.Disconnect();
        Assert.Equal(OzConnectionState.Disconnected, c.ConnectionState);
        c.Dispose();
    }

    [Fact]
    public void ConnectOnStartupConnectsEveryConnectionButOneWhoseConfigurationIsInError()
    {
        var loaded = new AtOnceConnection { Name = "loaded" };
        var broken = new AtOnceConnection { Name = "broken" };
        broken.Config.ConfigurationState = OzConfigurationState.Error;

        OzConnectionManager.Instance.ConnectC(loaded);
        OzConnectionManager.Instance.ConnectC(broken);

        Assert.Equal(OzConnectionState.Connected, loaded.ConnectionState);
        Assert.Equal(OzConnectionState.Disconnected, broken.ConnectionState);
        loaded.Dispose();
        broken.Dispose();
    }

    [Fact]
    public void ForkedMessageKeepsTheIdButChangesOnItsOwn()
    {
        var m = new OzMessage("alice@localhost", "+1", "bob@localhost", "+2", "hello");
        m.AddTag("Conversation", "c1");
        m.AddSubmitReport(new OzSubmitReport("bob@localhost", OzSubmitReport.SubmitStatusType.Submitted));

        var f = m.Fork();
        Assert.Equal(m.ID, f.ID);
        Assert.Equal("hello", f.Text);
        Assert.True(f.IsSubmitted);

        f.AddTag("MessageIDOriginal", m.ID);
        f.ClearReports();
        f.CreateNewID();
        Assert.NotEqual(m.ID, f.ID);
        Assert.False(m.Tags.ContainsTag("MessageIDOriginal"));
        Assert.Single(m.GetSubmitReportListCopy());
        Assert.True(m.IsSubmitted);
    }

    // A create form posts every box, the ones the user left as the form showed them too; Name and
    // the E-mail (user id) box are one value, so the untouched box must not undo the typed one.
    [Fact]
    public void NameTypedOnTheNewUserFormIsTheUsersName()
    {
        var user = new OzUser();
        var form = new OzFormFactory("").Create(user, new OzGForm_Style { ButtonType = OzButtonSet.OkCancel }, null);
        form.ActionType = OzGPC_GForm.OzGFormActionType.New;
        OzC added = null;
        form.OnAdd += (_, e) => added = e.Item as OzC;
        var post = new Dictionary<string, string> { ["Name"] = "carol", ["Username"] = user.NameAtDomain };

        form.ModifySubmit(new OzAjaxUpdateArgs(new OzHttpRequestParams(null, form, new OzHttpSession("t1"), post, new OzHttpResp(), form.ID)));

        Assert.Equal(("carol", "carol@localhost"), (added?.Name, added?.ID));
    }

    // The Phone System's MySQL Calls extension logs while it is made, under the form's default
    // number; made with a typed name, it logs under that name.
    [Fact]
    public void ExtensionMadeOnItsFormLogsUnderTheTypedName()
    {
        var extension = new OzC_DBCalls_MySQL();
        var form = new OzFormFactory("").Create(extension, new OzGForm_Style { ButtonType = OzButtonSet.OkCancel }, null);
        form.ActionType = OzGPC_GForm.OzGFormActionType.New;
        var post = new Dictionary<string, string> { ["Name"] = "callsext" };

        form.ModifySubmit(new OzAjaxUpdateArgs(new OzHttpRequestParams(null, form, new OzHttpSession("t4"), post, new OzHttpResp(), form.ID)));

        Assert.Equal(("callsext@localhost", "callsext@localhost"), (extension.LogSource.Name, extension.M.LogSource.Name));
        Assert.Equal("callsext@localhost", extension.PowerHost.GetPower<OzPowerKeepConnection>().M.LogSource.Name);
    }

    // The Phone System's IVR extension takes its API password on its form (Advanced tab), before
    // it is added: saving the password there failed against the connection manager, and the
    // extension list showed the browser alert "The item is not in the list".
    [Fact]
    public void PasswordTypedOnANewExtensionsFormFailsNoUpdate()
    {
        var provider = new OzGFormProvider { ItemManager = OzConnectionManager.Instance };
        var form = (OzGPC_GForm)provider.GetFormForInsertWithObject(new Ozeki.PBX.OzC_PbxExtension_Ivr());
        var failed = new List<string>();
        OzConnectionManager.Instance.OnItemUpdateFailed += (s, e) => failed.Add(e.Message);
        OzC added = null;
        provider.OnDataForInsertAvailable += (s, e) => added = (OzC)e.Item;
        var post = new Dictionary<string, string> { ["Name"] = "ivrext", ["Password"] = "ivrpass" };

        form.ModifySubmit(new OzAjaxUpdateArgs(new OzHttpRequestParams(null, form, new OzHttpSession("t5"), post, new OzHttpResp(), form.ID)));

        Assert.Empty(failed);
        Assert.NotEmpty(added?.PowerHost.GetPower<OzPowerPassword>().PasswordHash ?? "");
    }

    // A connection's form shows its stored password as the placeholder text; a key that edits
    // nothing there (Tab, Shift, an arrow) reports that text, and the form's Ok keeps the password.
    [Fact]
    public void KeyThatEditsNothingInAStoredPasswordsBoxKeepsThePassword()
    {
        var box = new OzGPC_PasswordBox("Password", "secret1");
        Assert.Contains("_OzekiProtected_", box.GetHTML());
        var keyUp = new Dictionary<string, string> { ["ca"] = "OnKeyUp", ["Text"] = "_OzekiProtected_" };

        box.OnClientActionReceived(new OzHttpRequestParams(null, box, new OzHttpSession("t6"), keyUp, new OzHttpResp(), box.ID));

        Assert.True(box.TryParse(null, box, "_OzekiProtected_", out object posted));
        Assert.Equal("secret1", posted);
    }

    // Phone System > extension 1866 > Phone number and Name 1867 > Ok: the browser alerted "The
    // item is not in the list", and the extension stayed stored (and came back) as 1866.
    [Fact]
    public void ExtensionRenumberedOnItsFormIsKeptUnderItsNewNumberOnly()
    {
        string dir = Path.Combine(Path.GetTempPath(), "oz-conn-" + Guid.NewGuid().ToString("N"));
        var manager = new OzItemManager<OzC>();
        manager.MakePersistent(new OzPersistenceFileConfig(dir, "C_"));
        var phone = new Ozeki.PBX.OzC_PbxExtension_SipPhone { Name = "1866", ExtensionID = "1866" };
        manager.Add(phone);
        var provider = new OzGFormProvider { ItemManager = manager };
        var form = (OzGPC_GForm)provider.GetFormForUpdate(phone);
        // As the extension list does with its form's Ok.
        provider.OnUpdatedDataAvailable += (s, e) => manager.UpdateItem((OzC)e.Item);
        var failed = new List<string>();
        manager.OnItemUpdateFailed += (s, e) => failed.Add(e.Message);
        var post = new Dictionary<string, string> { ["Name"] = "1867", ["ExtensionPhoneNumber"] = "1867" };

        form.ModifySubmit(new OzAjaxUpdateArgs(new OzHttpRequestParams(null, form, new OzHttpSession("t6"), post, new OzHttpResp(), form.ID)));

        for (int i = 0; i < 50 && File.Exists(Path.Combine(dir, "C__1866@localhost")); i++) Thread.Sleep(100);
        Assert.Empty(failed);
        Assert.Equal((phone, null), (manager["1867@localhost"], manager["1866@localhost"]));
        Assert.Equal(new[] { "C__1867@localhost" }, Directory.GetFiles(dir).Select(Path.GetFileName));
        Directory.Delete(dir, true);
    }

    // An install list gives a lone type without a section title a section of its own, ahead of
    // the titled section, rather than a place in that section.
    [Fact]
    public void ALoneUntitledInstallTypeKeepsASectionOfItsOwn()
    {
        var list = new OzGPC_BlueInstallList();
        list.RegisterTypes(new List<Type> { typeof(OzC_HttpUser), typeof(OzC_ManagedMessaging) });
        Assert.Equal(new[] { 1, 2 }, list.Cast<OzGPC_List>().Select(x => x.Count));
    }

    // The OZX user's install form shows its name@domain box beside the Username box; left as it
    // was shown, the form saves the user under the typed username.
    [Fact]
    public void OzxUserInstalledWithATypedUsernameIsSaved()
    {
        var install = new OzGPC_InstallSolo();
        install.Show(typeof(OzC_NetworkUserOZX));
        var form = Assert.IsType<OzGPC_GForm>(install.Content);
        var user = (OzC)form.DataObject;
        var post = new Dictionary<string, string> { ["Name"] = user.Name, ["Username"] = "ozxtyped", ["NameAtDomain"] = user.NameAtDomain };

        form.ModifySubmit(new OzAjaxUpdateArgs(new OzHttpRequestParams(null, form, new OzHttpSession("t2"), post, new OzHttpResp(), form.ID)));

        Assert.IsType<OzC_NetworkUserOZX>(OzConnectionManager.Instance["ozxtyped@localhost"]);
    }

    // The route form's From list takes the connection the form posts; one that names no
    // connection is not replaced by the first connection of the list.
    [Fact]
    public void RouteFormFromAConnectionThatDoesNotExistIsNotFromTheFirstConnection()
    {
        foreach (string name in new[] { "first", "second" })
            OzConnectionManager.Instance.Add(new AtOnceConnection { Name = name });
        var form = new OzFormFactory("").Create(new OzRoutingRule(), new OzGForm_Style { ButtonType = OzButtonSet.OkCancel }, null);
        form.ActionType = OzGPC_GForm.OzGFormActionType.New;
        OzRoutingRule added = null;
        form.OnAdd += (_, e) => added = e.Item as OzRoutingRule;
        var post = new Dictionary<string, string> { ["Name"] = "r1", ["Source"] = "nosuch@localhost", ["Destination"] = "second@localhost" };

        form.ModifySubmit(new OzAjaxUpdateArgs(new OzHttpRequestParams(null, form, new OzHttpSession("t3"), post, new OzHttpResp(), form.ID)));

        Assert.Equal((null, "second@localhost"), (added?.SrcID, added?.DestID));
    }
}
