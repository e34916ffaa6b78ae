/*
 * Checks three rules through the types' public calls. First, which powers a connection gets from
 * type registrations and exclusions, depending on whether it is newly created or loaded. Second,
 * that renaming a queue moves the same queue, with its tasks and tags, to the new key. Third, that
 * an inbox's admin grid writes each message's sender, text and creation time into its HTML table.
 * Power registrations go through static calls on OzPowerHost, not through one instance.
 */
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

public class PowerAndQueueRulesTests
{
    /// <summary>
    /// The base connection type the tests derive from. SerialDevice inherits every registration
    /// made for it, and GuestDevice is the type given an exclusion.
    /// </summary>
    class Device : OzC
    {
        public override OzMessagingModeType MessagingMode => OzMessagingModeType.NonMessaging;
        public override OzThreadingModel ThreadModel() => OzThreadingModel.Disabled;
    }

    class SerialDevice : Device { }
    class GuestDevice : Device { }

    class ForcedPower : OzPower { }
    class DefaultPower : OzPower { }

    [Fact]
    public void RegisteredPowersComeToConnectionsOfTheTypeByMode()
    {
        // Both registrations name the base Device, so SerialDevice and GuestDevice get them
        // through inheritance. The mode decides whether a loaded connection still receives the
        // power.
        OzPowerHost.PowerRegistrationForType(typeof(Device), typeof(ForcedPower), OzPowerRegistrationMode.Forced);
        OzPowerHost.PowerRegistrationForType(typeof(Device), typeof(DefaultPower), OzPowerRegistrationMode.Default);
        // The exclusion names ForcedPower only, so GuestDevice keeps DefaultPower.
        OzPowerHost.PowerExclusionForType(typeof(GuestDevice), typeof(ForcedPower), OzPowerRegistrationMode.Default);

        // A new connection of a derived type gets both.
        var created = new SerialDevice();
        created.InitPowers();
        Assert.True(created.PowerHost.HasPower<ForcedPower>());
        Assert.True(created.PowerHost.HasPower<DefaultPower>());

        // A loaded one is forced to have the forced power only: it may have gone without the other.
        var loaded = new SerialDevice { CreateAction = OzCreateAction.Loaded };
        loaded.InitPowers();
        Assert.True(loaded.PowerHost.HasPower<ForcedPower>());
        Assert.False(loaded.PowerHost.HasPower<DefaultPower>());

        // An excluded type goes without it, whatever the registration's mode.
        var guest = new GuestDevice();
        guest.InitPowers();
        Assert.False(guest.PowerHost.HasPower<ForcedPower>());
        Assert.True(guest.PowerHost.HasPower<DefaultPower>());
    }

    [Fact]
    public void RenamedQueueKeepsItsMessagesUnderTheNewKey()
    {
        var qm = new OzQManager();
        qm.Setup(null);
        var folder = qm.CreateQ("Work", OzQType.In);
        folder.Tags.AddTag("Imap_Folder_Name", "Work");
        folder.Add(new OzMessageDeliveryTask(new OzMessage("a@x", "b@x", "first")));
        folder.Add(new OzMessageDeliveryTask(new OzMessage("a@x", "b@x", "second")));

        // RenameQ returns the queue now stored under the new name. The asserts show it is the same
        // object under that key, holding both tasks and the original tag value.
        var renamed = qm.RenameQ("Work", "Projects");

        Assert.False(qm.ContainsKey("Work"));
        Assert.Same(renamed, qm["Projects"]);
        // OrderBy makes the comparison independent of the order in which Query returns the tasks.
        Assert.Equal(new[] { "first", "second" }, renamed.Select().Query().Select(t => t.Message.Text).OrderBy(t => t));
        Assert.Equal("Work", renamed.Tags.GetTag("Imap_Folder_Name"));
        // A name with no queue gives null rather than throwing.
        Assert.Null(qm.RenameQ("Missing", "Other"));
    }

    [Fact]
    public void FolderGridShowsTheSenderTextAndTimeOfItsMessages()
    {
        var admin = new Device();
        admin.InitPowers();
        var qm = new OzQManager();
        qm.Setup(admin);
        qm.CreateQueues();
        var message = new OzMessage("+36201234567", "admin", "Hello folder");
        qm.In.Add(new OzMessageDeliveryTask(message));

        // As the Inbox folder page (OzGPC_MessageQueue) makes its grid.
        var grid = (OzGPC_Grid<OzMessageDeliveryTask>)qm.In.Admin(OzEntityDescription<OzMessageDeliveryTask>.GetCopy, OzAdminType.Grid);
        grid.GenerateTable();
        string html = grid.Model.Table.GetHTML();

        // Each value is searched for between > and <, so it must be a cell's whole text and not
        // part of a longer one.
        Assert.Contains(">+36201234567<", html);
        Assert.Contains(">Hello folder<", html);
        Assert.Contains(">" + message.CreateDate.ToString() + "<", html);
    }
}
