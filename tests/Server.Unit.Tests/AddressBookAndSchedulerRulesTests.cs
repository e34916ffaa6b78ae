using System.Reflection;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

public class AddressBookAndSchedulerRulesTests
{
    [Fact]
    public void ContactsComeBackFromTheBooksFolderWithTheirNumbers()
    {
        string dir = Path.Combine(Path.GetTempPath(), "oz-abook-" + Guid.NewGuid().ToString("N"));
        try
        {
            var book = new OzAddressBook_Standard { Name = "VIP" };
            book.MakePersistent(new OzPersistenceFileConfig(dir, "abook_"));
            book.Add(new OzContact { Name = "Alice", PhoneNumber = "+36201111111" });
            var bob = new OzContact { Name = "Bob" };
            book.Add(bob);
            bob.Email = "bob@example.com"; // a detail added later is stored with the contact too

            // What a restart does: a book read back and made persistent on its folder.
            var again = new OzAddressBook_Standard { Name = "VIP" };
            again.MakePersistent(new OzPersistenceFileConfig(dir, "abook_"));
            var contacts = again.Select().Query().OrderBy(c => c.Name).ToList();

            Assert.Equal(new[] { "Alice", "Bob" }, contacts.Select(c => c.Name));
            Assert.Equal("+36201111111", contacts[0].PhoneNumber);
            Assert.Equal("bob@example.com", contacts[1].Email);
        }
        finally
        {
            try { Directory.Delete(dir, true); } catch { }
        }
    }

    [Fact]
    public void ContactNeedsANameAndAPhoneNumberOrAddressOfTheRightForm()
    {
        Assert.True(Valid(nameof(OzContact.Name), "Alice"));
        Assert.False(Valid(nameof(OzContact.Name), ""));
        Assert.True(Valid(nameof(OzContact.PhoneNumber), "+36 (20) 111-1111"));
        Assert.True(Valid(nameof(OzContact.PhoneNumber), ""));
        Assert.False(Valid(nameof(OzContact.PhoneNumber), "12a"));
        Assert.True(Valid(nameof(OzContact.Email), ""));
        Assert.False(Valid(nameof(OzContact.Email), "alice"));
    }

    private static bool Valid(string property, string value)
    {
        var attribute = typeof(OzContact).GetProperty(property).GetCustomAttribute<OzA_Validator>();
        var validator = (OzValidator)Activator.CreateInstance(attribute.Type);
        return validator.IsValid(null, null, value, out _);
    }

    [Fact]
    public void WithoutALicenseABookTakesTenContacts()
    {
        string dir = Path.Combine(Path.GetTempPath(), "oz-licenses-" + Guid.NewGuid().ToString("N"));
        FieldInfo instance = typeof(OzLicenseCodeManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
        object saved = instance.GetValue(null);
        try
        {
            instance.SetValue(null, OzLicenseCodeManager.CreateInstance(dir));
            var book = new OzAddressBook_Standard { Name = "Limited" };
            for (int i = 1; i <= 10; i++)
                Assert.True(book.TryAdd(new OzContact { Name = "c" + i }, out _));

            Assert.False(book.TryAdd(new OzContact { Name = "c11" }, out string error));
            Assert.Contains(nameof(OzConstraint_AddressBookLimit), error);
            Assert.Equal(10, book.Count);
        }
        finally
        {
            instance.SetValue(null, saved);
            try { Directory.Delete(dir, true); } catch { }
        }
    }

    // Create new > CSV addressbook: the form makes its upload input (with the extension as its
    // one init parameter); the file input posts the chosen file's name, which the form takes as
    // the file uploaded last.
    [Fact]
    public void CsvBookFormTakesTheUploadedFile()
    {
        var form = OzFormFactory.CreateForm(new OzAddressBook_CSV());
        var uploader = Assert.IsType<OzGPC_UploaderWithExtension>(form.InputLines["Upload"].Input);
        string path = Path.Combine(ZenbeNex.DataDir, "Temp", "Upload", Guid.NewGuid().ToString("N"), "book.csv");
        uploader.Upload(path, null);

        Assert.True(uploader.TryParse(null, form, "book.csv", out object value));
        Assert.Equal(path, value);
    }

    // A book added to the books hears that it was added: a book made from an uploaded file
    // (CSV, XLSX ...) imports its file then.
    [Fact]
    public void BookAddedToTheBooksIsToldItWasAdded()
    {
        var books = OzAddressbookManager.FindOrCreateAddressbookManager("added" + Guid.NewGuid().ToString("N")[..6]);
        var book = new OzAddressBook_CSV { Name = "csv" + Guid.NewGuid().ToString("N")[..6] };
        var events = new List<OzUpdateEventType>();
        book.OnUpdated += (s, e) => events.Add(e.UpdateEventType);
        try
        {
            Assert.True(books.Add(book, out string error), error);
            Assert.Contains(OzUpdateEventType.Added, events);
        }
        finally
        {
            books.Remove(book);
        }
    }

    // Create new > XLSX address book: the book imports its uploaded .xlsx (first row the column
    // names) when it is added, through the XLSX provider of the export/import factory.
    [Fact]
    public void XlsxBookImportsTheContactsOfItsUploadedFile()
    {
        string path = Path.Combine(ZenbeNex.DataDir, "Temp", "Upload", Guid.NewGuid().ToString("N"), "book.xlsx");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.Move(SmsMessengerTests.Xlsx(new[] { "Name", "Phone", "Email" }, new[] { "Ann", "+36201111111", "ann@example.com" }, new[] { "Bob", "+36202222222", "" }), path);
        var books = OzAddressbookManager.FindOrCreateAddressbookManager("xlsx" + Guid.NewGuid().ToString("N")[..6]);
        var book = new OzAddressBook_XLSX { Name = "xlsx" + Guid.NewGuid().ToString("N")[..6], Upload = path };
        OzFeatureBackground.Instance.Start(); // the added book loads its folder on the disk thread
        try
        {
            Assert.True(books.Add(book, out string error), error);
            AppConnectionTests.WaitFor(() => book.Count == 2);
            var contacts = book.Select().Query().OrderBy(c => c.Name).ToList();
            Assert.Equal(new[] { "Ann", "Bob" }, contacts.Select(c => c.Name));
            Assert.Equal("+36201111111", contacts[0].PhoneNumber);
            Assert.Equal("ann@example.com", contacts[0].Email);
        }
        finally
        {
            books.Remove(book);
        }
    }

    // Refresh of a CSV book: the import may finish before Import returns, and the book still
    // says the refresh succeeded.
    [Fact]
    public void CsvBookRefreshThatFinishesAtOnceSaysItSucceeded()
    {
        string path = Path.Combine(ZenbeNex.DataDir, "Temp", "Upload", Guid.NewGuid().ToString("N"), "book.csv");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, "Name;Phone\nAnn;+36201111111\n");
        var book = new OzAddressBook_CSV { Name = "csv", Upload = path };
        var states = new List<OzAddressBookRefreshArgs.State>();
        book.OnRefreshed += (s, e) => states.Add(e.RefreshState);

        Task.Factory.StartNew(book.Refresh, CancellationToken.None, TaskCreationOptions.None, new InlineScheduler()).Wait();

        Assert.Equal(1, book.Count);
        Assert.Equal(new[] { OzAddressBookRefreshArgs.State.Success }, states);
    }

    // Runs every task at once on the thread that starts it.
    private sealed class InlineScheduler : TaskScheduler
    {
        protected override void QueueTask(Task task) => TryExecuteTask(task);
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => TryExecuteTask(task);
        protected override IEnumerable<Task> GetScheduledTasks() => Enumerable.Empty<Task>();
    }

    // The Home page rebuilt for the next user of its session shows their boxes in place of the
    // last user's, not beside them.
    [Fact]
    public void HomePageShownToASecondUserHoldsOnlyTheirBoxes()
    {
        // As the address book feature sets them at start.
        OzEntityDescription.Create(typeof(OzAddressBook)).TypeSelector = typeof(OzGPC_EntityTypeSelector_AddressBook);
        OzEntityDescription.Create(typeof(OzAddressBookWithAttachment)).TypeSelector = typeof(OzGPC_EntityTypeSelector_AddressBook_Import);
        var page = new Page_Addressbook_Home(true);
        foreach (string name in new[] { "homeuser1", "homeuser2" })
        {
            var user = new AppConnectionTests.Phone { Name = name + Guid.NewGuid().ToString("N")[..6] };
            OzConnectionManager.Instance.Add(user);
            page.IndexB(new OzHttpRequestParams(null, page, new OzHttpSession("hometab") { UserID = user.ID }, new Dictionary<string, string>(), new OzHttpResp(), page.ID));
        }

        Assert.Equal(2, page.Count);
    }

    // A combined book's picker: Add takes the chosen book, then the next one offered.
    [Fact]
    public void CombinedBookPickerAddsOneBookAfterTheOther()
    {
        var items = new[] { "first", "second" }.Select(n => new OzCombinedListItem(new OzAddressBook_Standard { Name = n })).ToList();
        var picker = new OzGPC_SelectCombinedItem();
        picker.Init(items);
        var add = (OzGPC_Button)typeof(OzGPC_SelectCombinedItem).GetField("_btnAdd", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(picker);

        add.JS.CallOnClick(new OzAjaxUpdateArgs());
        add.JS.CallOnClick(new OzAjaxUpdateArgs());

        Assert.All(items, i => Assert.True(i.IsSelected));
    }

    // Create new > Combined address book: the form merges the chosen books into the new book before
    // it is added to the books; it keeps them in its folder under the data folder (not under the
    // working folder) and finds them there on the next start.
    [Fact]
    public void CombinedBookKeepsItsMergedContactsUnderTheDataFolder()
    {
        string tag = Guid.NewGuid().ToString("N")[..6];
        var source = new OzAddressBook_Standard { Name = "src" + tag };
        source.Add(new OzContact { Name = "Ann" });
        source.Add(new OzContact { Name = "Bob" });
        var combined = new OzAddressbook_Combined { Name = "comb" + tag };
        var books = OzAddressbookManager.FindOrCreateAddressbookManager("comb" + tag);
        OzFeatureBackground.Instance.Start(); // a book loads its folder on the disk thread
        try
        {
            Assert.True(OzAddressbookManager.Instance.Add(source, out string error), error);
            var or = combined.SelectedItems.Items.Single(i => i.ItemID == source.ID);
            or.Rule = OzMergeRule.Union;
            or.IsSelected = true;
            combined.SelectedItems.Merge();
            Assert.True(books.Add(combined, out error), error);

            string folder = Directory.GetDirectories(Path.Combine(ZenbeNex.DataDir, "AppData"), combined.ID, SearchOption.AllDirectories).Single();
            Assert.Equal(2, Directory.GetFiles(folder, "abook_*").Length);
            var again = new OzAddressbook_Combined { ID = combined.ID };
            again.MakePersistent(OzAppAddressBook.Instance);
            AppConnectionTests.WaitFor(() => again.Count == 2);
        }
        finally
        {
            books.Remove(combined);
            OzAddressbookManager.Instance.Remove(source);
            foreach (string id in new[] { source.ID, combined.ID })
                foreach (string folder in Directory.GetDirectories(Path.Combine(ZenbeNex.DataDir, "AppData"), id, SearchOption.AllDirectories))
                    Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void ARepeatedTaskFormWithNoMinuteTickedIsRefused()
    {
        // The form says "(Check at least one minute)"; its checkbox list gives an empty list then.
        var attribute = typeof(OzRepeatedTask).GetProperty(nameof(OzRepeatedTask.Minutes)).GetCustomAttribute<OzA_Validator>();
        var validator = (OzValidator)Activator.CreateInstance(attribute.Type);
        Assert.False(validator.IsValid(null, null, new OzStringList(), out _));
        Assert.True(validator.IsValid(null, null, new OzStringList { "5" }, out _));
    }

    [Fact]
    public void RepeatedTaskSendsOnceInTheFirstOfItsMinutesThatCameDue()
    {
        var sent = new List<OzMessage>();
        OzPowerMessaging messaging = OzAppScheduler.Instance.Msg ?? OzAppScheduler.Instance.PowerHost.CreatePower<OzPowerMessaging>();
        EventHandler<OzEventArgs<OzMessageDeliveryTask, OzRefBool>> capture = (s, e) => { sent.Add(e.Item1.Message); e.Item2.Value = true; };
        messaging.OnSubmitRequest += capture;
        try
        {
            var task = new OzRepeatedTask
            {
                Name = "ping", ToConnection = "sms1", MessageText = "ping",
                Minutes = new OzStringList { "1", "3" }, Hours = new OzStringList(), DayOfMonth = new OzStringList(),
                Months = new OzStringList(), DayOfWeek = new OzStringList()
            };
            var ten = new DateTime(2030, 1, 7, 10, 0, 0);

            task.Execute(ten, ten.AddMinutes(5)); // minutes 1 and 3 came due: sent once, at 10:01
            Assert.Single(sent);
            Assert.Equal("2030.01.07 10:01", task.LastExecutionTime);
            Assert.Equal(("sms1", "ping"), (sent[0].ToConnection, sent[0].Text));
            Assert.Equal(OzAppScheduler.Instance.ID, sent[0].FromConnection);

            task.Execute(ten.AddMinutes(1), ten.AddMinutes(2)); // the same minute again
            task.Execute(ten.AddMinutes(5), ten.AddMinutes(10)); // none of its minutes
            Assert.Single(sent);

            task.Hours.Add("11"); // other hours do not fire
            task.Execute(ten.AddMinutes(3), ten.AddMinutes(4));
            Assert.Single(sent);

            task.Minutes.Clear(); // no minutes named: every minute of 11 o'clock
            task.Execute(ten.AddHours(1), ten.AddHours(1).AddMinutes(1));
            Assert.Equal(2, sent.Count);

            task.Enabled = false;
            task.Execute(ten.AddHours(1).AddMinutes(2), ten.AddHours(1).AddMinutes(3));
            Assert.Equal(2, sent.Count);
        }
        finally
        {
            messaging.OnSubmitRequest -= capture;
        }
    }

    [Fact]
    public void TheSchedulersOnceAMinuteCheckKeepsItsSecondWhenTheHeartbeatSeesItLate()
    {
        // The heartbeat sees a due job up to a tick late; the next check must still come one
        // minute after the one that was due, or the checks drift until one window spans two
        // minutes and a task of the skipped minute never runs.
        OzThreadModule async = OzFeatureBackground.Instance.BackgroundThreadCPUAsync;
        OzHeartBeatEntry check = async.Schedule("AddressBookAndSchedulerRulesTests/check", () => { }, TimeSpan.FromMinutes(1));
        try
        {
            DateTime due = check.NextRun;
            check.Advance(due.AddMilliseconds(450));
            Assert.Equal(due.AddMinutes(1), check.NextRun);
        }
        finally
        {
            async.Unschedule(check);
        }
    }
}
