using System.Reflection;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

[Collection("Connection manager")]
public class MessagingAppsRulesTests
{
    static T NewManager<T>() => (T)Activator.CreateInstance(typeof(T), nonPublic: true);

    // The licenses of a test: an empty folder of its own in place of the program's licenses.
    static void WithOwnLicenses(Action test)
    {
        string dir = Path.Combine(Path.GetTempPath(), "oz-licenses-" + Guid.NewGuid().ToString("N"));
        FieldInfo instance = typeof(OzLicenseCodeManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
        object saved = instance.GetValue(null);
        try
        {
            instance.SetValue(null, OzLicenseCodeManager.CreateInstance(dir));
            test();
        }
        finally
        {
            instance.SetValue(null, saved);
            try { Directory.Delete(dir, true); } catch { }
        }
    }

    static void WaitFor(Func<bool> done)
    {
        for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
    }

    // The job's manager: the dialer jobs of the Bulk Messenger app, kept in memory.
    class JobManager : OzItemManager<OzDialerJob>, IOzAppAttachment
    {
        public OzApp OwnerApp => FenreRaBulkMessenger.Instance;
    }

    [Fact]
    public void SmsRoutedFromALoopbackConnectionShowsOnTheWallAsTheTrialNotice() => WithOwnLicenses(() =>
    {
        OzAppSMSWall wall = OzAppSMSWall.Instance;
        OzAppSMSWall.SMSWallConfig ??= new OzConf_SMSWallGeneral();
        OzAppSMSWall.SMSWallConfig.ModerationConfig.ModerationDelay = 0;
        var loopback = new OzC_LoopbackConnection { Name = "loop" };
        var rules = NewManager<OzRoutingRuleManager>();
        rules.Add(new OzRoutingRule("wall", loopback, wall, OzRoutingAction.Move, false, false));
        OzRouter.UpdateCache(rules);

        var routed = OzRouter.RouteMessage(loopback, new OzMessageDeliveryTask(new OzMessage(loopback.ID, "+36201111111", null, "+36209999999", "Hello wall")));
        Assert.Equal(wall.ID, routed.Single().Message.ToConnection);

        OzWallSmsMessage shown = null;
        EventHandler<OzEventArgs<OzWallSmsMessage>> display = (s, e) => shown = e.Item;
        OzWallSmsMessageManager.Instance.OnDisplayMessage += display;
        try
        {
            wall.SafeStart(); // what the program does on start: the app installs its 7-day trial
            Assert.Equal(OzProcResult.Success, wall.In(routed.Single()));
            WaitFor(() => shown != null);

            // Not activated: the wall shows the trial notice in place of the message, marked trial.
            Assert.True(shown.IsTrial);
            Assert.Equal("TRIAL", shown.From);
            Assert.Contains("trial version", shown.MessageText);
        }
        finally
        {
            OzWallSmsMessageManager.Instance.OnDisplayMessage -= display;
        }
    });

    // With "Display sender address" set, the wall's restyled balloons show the sender above them, and without it they hide it.
    [Fact]
    public void AWallBalloonShowsItsSenderWhenTheSenderAddressIsDisplayed()
    {
        OzAppSMSWall.SMSWallConfig ??= new OzConf_SMSWallGeneral();
        var balloon = new OzGPC_DisplayMessage(new OzWallSmsMessage { From = "+36201111111" }, "Hello wall");

        balloon.RefreshBallon(OzGPC_ChatBalloon.ArrowDirection.Left, true);
        Assert.Equal(OzVisibility.Visible, balloon.Header.Visibility);
        balloon.RefreshBallon(OzGPC_ChatBalloon.ArrowDirection.Right, false);
        Assert.Equal(OzVisibility.Hidden, balloon.Header.Visibility);
    }

    // On a first start the wall's three default welcome lines are all kept, each in its order.
    [Fact]
    public void TheWallsThreeDefaultWelcomeLinesAreAllKept()
    {
        var manager = NewManager<OzWelcomeMessageManager>();
        manager.Add(manager.CreateDefaultEntries());
        Assert.Equal(new[] { 1, 2, 3 }, manager.Select().Query().Select(x => x.Order).OrderBy(x => x));
    }

    [Fact]
    public void TheWallsTrialLastsSevenDaysAndIsNoActivation() => WithOwnLicenses(() =>
    {
        string product = OzAppSMSWall.Instance.ProductCode;
        Assert.Equal(OzLicenseState.NotLicensed, OzLicenseCodeManager.Instance.GetLicenseState(product));

        // The app's start installs the trial it finds missing, as the program's start does.
        typeof(OzAppSMSWall).GetMethod("StartApp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(OzAppSMSWall.Instance, null);

        OzLicenseCode trial = OzLicenseCodeManager.Instance.GetBestLicenseCode(product);
        Assert.True(trial.IsTrial);
        Assert.Equal(DateTime.Now.Date.AddDays(7), trial.ValidUntil);
        Assert.Equal(OzLicenseState.Trial, OzLicenseCodeManager.Instance.GetLicenseState(product));
    });

    static OzDialerJob Job(string name, OzAddressBook book, OzC connection)
    {
        var job = new OzDialerJob { Name = name };
        job.Job.AddressBook = book;
        job.Job.ContentToDeliver = new OzSMSMessage_TextMessage { MessageText = "Hi" };
        job.Job.ConnectionDevice = connection;
        job.M.SetItemManager(new JobManager());
        return job;
    }

    [Fact]
    public void BulkJobSendsTheTextToEachNumberOfTheBookWithTheTrialSignature() => WithOwnLicenses(() =>
    {
        var book = new OzAddressBook_Standard { Name = "Two" };
        book.Add(new OzContact { Name = "Alice", PhoneNumber = "+36201111111" });
        book.Add(new OzContact { Name = "Bob", PhoneNumber = "+36202222222" });
        var sms = new OzC_LoopbackConnection { Name = "bulk" };
        var job = Job("Hi", book, sms);

        var sent = new List<OzMessage>();
        OzPowerMessaging messaging = FenreRaBulkMessenger.Instance.Msg ?? FenreRaBulkMessenger.Instance.PowerHost.CreatePower<OzPowerMessaging>();
        EventHandler<OzEventArgs<OzMessageDeliveryTask, OzRefBool>> capture = (s, e) => { lock (sent) sent.Add(e.Item1.Message); e.Item2.Value = true; };
        messaging.OnSubmitRequest += capture;
        try
        {
            job.generateTasksNow();
            Assert.Equal(2, job.TaskCount);
            OzFeatureBackground.Instance.Start(); // the job sends from a background thread
            job.Start();
            WaitFor(() => { lock (sent) return sent.Count == 2; });
        }
        finally
        {
            job.Stop();
            messaging.OnSubmitRequest -= capture;
        }

        Assert.Equal(new[] { "+36201111111", "+36202222222" }, sent.Select(m => m.ToAddress).OrderBy(a => a));
        Assert.All(sent, m => Assert.Equal((sms.ID, "Hi"), (m.ToConnection, m.Text)));
        Assert.All(sent, m => Assert.Equal("Sent by my Ozeki (www.messenger-portal.example)", m.Tags.GetTag("Signature")));
    });

    [Fact]
    public void ABulkJobsSmsReachesItsSmsConnectionWithTheTrialSignatureAtTheEnd() => WithOwnLicenses(() =>
    {
        var book = new OzAddressBook_Standard { Name = "One" };
        book.Add(new OzContact { Name = "Alice", PhoneNumber = "+36201111111" });
        var sms = new OzC_SMSClient_SMPP { Name = "bulk" };
        var job = Job("Hi", book, sms);
        job.generateTasksNow();
        var task = job.TaskManager.Select().Query().Single();

        sms.In(task); // not connected: the submit fails, after the text is made
        Assert.EndsWith("\nSent by my Ozeki (www.messenger-portal.example)", task.Message.Text);
    });

    [Fact]
    public void AJobOfAPlainTextTemplateMakesATaskForEachNumber() => WithOwnLicenses(() =>
    {
        var book = new OzAddressBook_Standard { Name = "Two" };
        book.Add(new OzContact { Name = "Alice", PhoneNumber = "+36201111111" });
        book.Add(new OzContact { Name = "Bob", PhoneNumber = "+36202222222" });
        var job = Job("Hi", book, new OzC_LoopbackConnection { Name = "bulk" });
        job.Job.ContentToDeliver = new OzTextMessage { MessageText = "Hi" }; // the templates page's "Text message"

        job.generateTasksNow();
        Assert.Equal(2, job.TaskCount);
    });

    [Fact]
    public void WithoutALicenseAJobOfMoreThanTenTasksIsRefused() => WithOwnLicenses(() =>
    {
        var book = new OzAddressBook_Standard { Name = "Twelve" };
        for (int i = 1; i <= 6; i++)
        {
            var contact = new OzContact { Name = "c" + i, PhoneNumber = "+3620111000" + i };
            book.Add(contact);
            contact.Add(new OzContactDetail_PhoneNumber { DataValue = "+3620222000" + i });
        }
        var sms = new OzC_LoopbackConnection { Name = "bulk" };

        var tooBig = Job("Twelve", book, sms);
        tooBig.generateTasksNow();
        Assert.Equal(0, tooBig.TaskCount);
        Assert.False(tooBig.IsInitialized); // Start does nothing

        book.Remove(book.Select().Query().First()); // 10 numbers: within the limit
        var within = Job("Ten", book, sms);
        within.generateTasksNow();
        Assert.Equal(10, within.TaskCount);
    });

    // The job form's editor hands the new job a request of the typed name; the job's log file,
    // set up when the job was made, is named after it.
    [Fact]
    public void AJobMadeOnItsFormLogsIntoAFileOfItsTypedName()
    {
        var job = new OzDialerJob();

        job.Job = new OzDialerJobRequest { Name = "Typed job" };

        Assert.Equal("Typed job", job.Name);
        Assert.StartsWith("Typed job_", job.LogSource.Name);
    }

    [Fact]
    public void TheSendPagesGridListsAFinishedJobWithItsReportsBesideTheOthers() => WithOwnLicenses(() =>
    {
        var book = new OzAddressBook_Standard { Name = "One" };
        book.Add(new OzContact { Name = "Alice", PhoneNumber = "+36201111111" });
        var jobs = new JobManager();
        var finished = Job("Finished" + Guid.NewGuid().ToString("N")[..6], book, new OzC_LoopbackConnection { Name = "bulk" });
        finished.Job.Created = DateTime.Now; // the newest: the grid's first row
        jobs.Add(finished);
        jobs.Add(Job("Running", book, new OzC_LoopbackConnection { Name = "bulk" }));
        jobs.Add(Job("NotStarted", book, new OzC_LoopbackConnection { Name = "bulk" }));
        // Its reports are written, as at the end of its run.
        finished.generateTasksNow();
        typeof(OzDialerJob).GetMethod("createReports", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(finished, null);
        try
        {
            WaitFor(() => finished.ReportPathCsvLink != null);
            Assert.NotNull(finished.ReportPathCsvLink);

            // As the Send page (Page_DialerJobs) makes its grid.
            var grid = (OzGPC_Grid<OzDialerJob>)jobs.Admin(OzEntityDescription<OzDialerJob>.GetCopy, OzAdminType.Grid);
            grid.GenerateTable();

            var rows = grid.Model.Table.RecordsCopy;
            Assert.Equal(3, rows.Count);
            var links = rows.Single(r => r.Record.ID == finished.ID).Model.Data.Select(d => d.Element).OfType<OzGPC_Hyperlink>();
            Assert.True(links.Single(l => l.Href == finished.ReportPathCsvLink).Download);
        }
        finally
        {
            File.Delete(finished.ReportPathCsv);
            File.Delete(finished.ReportPathXml);
        }
    });

    // A finished job's CSV report, as its run writes it, has a row per message with its sender,
    // recipient, text and status.
    [Fact]
    public void AJobsCsvReportListsEachMessagesRecipientTextAndStatus() => WithOwnLicenses(() =>
    {
        var book = new OzAddressBook_Standard { Name = "One" };
        book.Add(new OzContact { Name = "Alice", PhoneNumber = "+36201111111" });
        var job = Job("Report" + Guid.NewGuid().ToString("N")[..6], book, new OzC_LoopbackConnection { Name = "bulk" });
        job.generateTasksNow();
        typeof(OzDialerJob).GetMethod("createReports", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(job, null);
        try
        {
            WaitFor(() => job.ReportPathCsvLink != null && File.ReadAllLines(job.ReportPathCsv).Length == 2);
            string[] lines = File.ReadAllLines(job.ReportPathCsv);
            string separator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            Assert.Equal(new[] { "Id", "From", "To", "Text", "Status" }, lines[0].Split(separator));
            Assert.Equal(new[] { "+36201111111", "Hi", "NotYetSubmitted" }, lines[1].Split(separator)[2..]);
        }
        finally
        {
            File.Delete(job.ReportPathCsv);
            File.Delete(job.ReportPathXml);
        }
    });

    // The job list's Open button links the job's details page by the job's id alone: the page
    // reads one "id" (a second one, its manager's, joined to it, found no job: a blank page).
    [Fact]
    public void AJobsOpenLinkNamesTheJobAlone()
    {
        new Loader_BulkMessenger().CreateTypes(null); // as the program's start
        var job = new OzDialerJob { Name = "Open" + Guid.NewGuid().ToString("N")[..6] };
        job.M.SetItemManager(new OzDialerJobManager<OzDialerJob>(FenreRaBulkMessenger.Instance));

        Assert.Equal("OzDialerJobDetails&id=" + job.ID, OzGPC_Button_DetailsBasic.GetUrl(job));
    }

    [Fact]
    public void AJobAddedToTheBulkMessengersJobsMakesItsTasks() => WithOwnLicenses(() =>
    {
        var book = new OzAddressBook_Standard { Name = "Pair" };
        book.Add(new OzContact { Name = "Alice", PhoneNumber = "+36201111111" });
        book.Add(new OzContact { Name = "Bob", PhoneNumber = "+36202222222" });
        var job = new OzDialerJob { Name = "Added" + Guid.NewGuid().ToString("N")[..6] };
        job.Job.AddressBook = book;
        job.Job.ContentToDeliver = new OzSMSMessage_TextMessage { MessageText = "Hi" };
        job.Job.ConnectionDevice = new OzC_LoopbackConnection { Name = "bulk" };
        var jobs = new OzDialerJobManager<OzDialerJob>(FenreRaBulkMessenger.Instance);
        OzFeatureBackground.Instance.Start(); // the job makes its tasks on a background thread
        try
        {
            jobs.Add(job);
            WaitFor(() => job.TaskCount == 2);
            Assert.Equal(2, job.TaskCount);
        }
        finally
        {
            jobs.Remove(job);
        }
    });

    // The Bulk Messenger's communication settings still load when their SMS connection was deleted.
    [Fact]
    public void CommunicationSettingsLoadWhenTheirSmsConnectionIsGone()
    {
        var stored = new OzConf_Communication("Communication settings") { DefaultSMSConnection_ID = "gone" + Guid.NewGuid().ToString("N")[..6] };
        var loaded = (OzConf_Communication)OzSerialize.Deserialize_Env_FromBytes(OzSerialize.Serialize_Env_ToBytes(stored), false, null, out string error);
        Assert.True(loaded != null, error);
        Assert.Equal(stored.DefaultSMSConnection_ID, loaded.DefaultSMSConnection_ID);
    }
}
