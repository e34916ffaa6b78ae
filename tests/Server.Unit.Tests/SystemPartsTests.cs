using System.Diagnostics;
using System.Reflection;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// White Label (140), the web desktop's notification tray icon (034), the Linux service provider
/// (079, 175), the Raspberry Pi key provider (131) and MyOzeki's setup and user creator (099).
/// </summary>
public class SystemPartsTests
{
    // The admin's labels for an app (stored under its AppName) become the app's labels when the
    // White Label app starts; the app's About page shows the new name.
    [Fact]
    public void WhiteLabelsStoredLabelsRenameTheAppOnItsAboutPage()
    {
        OzAppMan_Installed.Instance.InstallIfNotInstalled(OzAppSecurity.Instance);
        // The entry an earlier start seeded for the app, edited as the admin does, else a new one.
        var store = OzConfigManager_WhiteLabelApps.Instance;
        OzAppLabeling labels = store.Select().Where(x => x.Name == OzAppSecurity.Instance.AppName).Query().FirstOrDefault();
        bool added = labels == null;
        if (added)
            store.Add(labels = new OzAppLabeling { Name = OzAppSecurity.Instance.AppName });
        string before = labels.ProductName;
        labels.ProductName = "Acme";
        try
        {
            OzAppWhiteLabel.Instance.SafeStart();

            Assert.Contains("About Acme", new Page_About(OzAppSecurity.Instance).GetHTML());
        }
        finally
        {
            labels.ProductName = before;
            if (added)
                store.Remove(labels.ID, true);
        }
    }

    // A notification the kernel adds shows as a hint in the tray icon the desktop's taskbar
    // builds from the registered type, and the same text is not shown twice in a row.
    [Fact]
    public void APendingNotificationShowsAsAHintInTheDesktopTrayIcon()
    {
        var icon = (OzGPC_TrayIconSystemNotification)Activator.CreateInstance(typeof(OzGPC_TrayIconSystemNotification));
        string text = "Disk almost full " + Guid.NewGuid().ToString("N");

        // Already expired, so the store drops it at the next login instead of keeping it.
        OzFeatureTrayIcon.Instance.AddPendingNotification(new OzPendingNotification { Title = text, Message = "80% used", TargetUser = "nobody", ValidUntil = OzDateTime.Now.AddDays(-1) });

        string html = icon.GetHTML();
        Assert.Contains(text, html);
        Assert.Contains("80% used", html);

        OzFeatureTrayIcon.Instance.ShowBalloonHint(new OzTrayStatusHint(text, "again"));
        Assert.DoesNotContain("again", icon.GetHTML());
    }

    // MyOzeki's setup (099) writes the PHP site's config.php with the system's time zone as PHP
    // names it (an IANA id); on Linux the system names its zone by IANA id already.
    [Fact]
    public void MyOzekiSetupWritesTheSystemsTimeZoneIntoThePhpConfig()
    {
        string wwwRoot = Path.Combine(Path.GetTempPath(), "u10-myozeki-" + Guid.NewGuid().ToString("N"));
        string configDir = Path.Combine(ZenbeNex.DataDir, "My", "c");
        // The data folder's own config files are put back as they were (those it had not, removed).
        var kept = new[] { "dirs.php", "config.php", "services.php", "admin.php" }
            .ToDictionary(f => f, f => File.Exists(Path.Combine(configDir, f)) ? File.ReadAllBytes(Path.Combine(configDir, f)) : null);
        try
        {
            OzMyOzekiSetup.Install(wwwRoot, out string error);

            Assert.Contains("$timezone = \"" + TimeZoneInfo.Local.Id + "\";", File.ReadAllText(Path.Combine(configDir, "config.php")));
        }
        finally
        {
            foreach (var f in kept)
                if (f.Value != null) File.WriteAllBytes(Path.Combine(configDir, f.Key), f.Value);
                else File.Delete(Path.Combine(configDir, f.Key));
            Directory.Delete(wwwRoot, true);
        }
    }

    // MyOzeki's user creator registers a user of the program, whose id is an address of the local
    // domain (the user form's own example: myuser@localhost), with the server's country: its keys
    // and registration under the registrations folder.
    [Fact]
    public void MyOzekiRegistersAUserOfTheLocalDomain()
    {
        string dir = Path.Combine(Path.GetTempPath(), "u10-myozeki-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "admin.php"), "<?php\n$adminuser=\"u10alice@localhost\";\n?>");
        File.WriteAllText(Path.Combine(dir, "config.php"), "<?php\n$siteid = \"" + OzAES.GenerateSymmetricKeyString(32) + "\";\n?>");
        var creator = OzMyOzekiUserCreator.Instance;
        (string reg, string conf, string data) = (creator.RegDir, creator.ConfigDir, creator.DataDir);
        creator.RegDir = Path.Combine(dir, "registrations");
        creator.ConfigDir = creator.DataDir = dir;
        var user = new OzUser { NameAtDomain = "u10alice@localhost", PasswordPlain = "secret" };
        try
        {
            Assert.True(creator.CreateMyOzekiUser(user, out string error), error);

            Assert.True(File.Exists(Path.Combine(dir, "registrations", CyneTraStrings.md5("u10alice@localhost"), "registration.txt")));
        }
        finally
        {
            (creator.RegDir, creator.ConfigDir, creator.DataDir) = (reg, conf, data);
            Directory.Delete(dir, true);
        }
    }

    // Services on Linux: a service's state is what `service --status-all` tells of it.
    [Fact]
    public void LinuxServiceStatusIsWhatServiceStatusAllTells()
    {
        var lines = Run("/bin/bash", "-c \"service --status-all\"").Split('\n').Where(l => l.Length > 8).ToList();
        string running = lines.Where(l => l.Contains("[ + ]")).Select(l => l.Substring(8).Trim()).FirstOrDefault();
        string stopped = lines.Where(l => l.Contains("[ - ]")).Select(l => l.Substring(8).Trim()).FirstOrDefault();

        if (running != null)
            Assert.Equal(OzServiceControllerStatus.Running, OzLinuxServiceManager.Instance.GetServiceStatus(new DormeTor { ServiceName = running }));
        if (stopped != null)
            Assert.Equal(OzServiceControllerStatus.Stopped, OzLinuxServiceManager.Instance.GetServiceStatus(new DormeTor { ServiceName = stopped }));
        Assert.True(running != null || stopped != null);
    }

    // The init.d script the provider writes names the service and its binary the way the
    // provider reads them back, and is a valid shell script.
    [Fact]
    public void TheServiceScriptIsReadBackAsTheServiceItWasWrittenFor()
    {
        OzEmbeddedResourceManager.Instance.CacheResourcesFromAssembly(typeof(OzLinuxServiceManager).Assembly);
        string script = OzLinuxServiceManager.CreateServiceScript(new DormeTor { ServiceName = "OzTest", BinaryPath = "/opt/oztest/Starter" });
        string path = Path.Combine(Path.GetTempPath(), "oztest-" + Guid.NewGuid().ToString("N"));
        OzLinuxServiceManager.WriteTextOnLinux(path, script);
        try
        {
            object[] args = { path, null, null, null };
            bool read = (bool)typeof(OzLinuxServiceManager).GetMethod("tryGetServiceInfo", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(OzLinuxServiceManager.Instance, args);

            Assert.True(read);
            Assert.Equal(new object[] { "oztest", "OzTest", "/opt/oztest/Starter" }, args.Skip(1));
            Assert.Equal("", Run("/bin/sh", "-n " + path));
        }
        finally
        {
            File.Delete(path);
        }
    }

    // On a Raspberry Pi the loader hands key making to the native provider; elsewhere it leaves
    // the RSA key provider as it was.
    [Fact]
    public void OnlyARaspberryPiGetsTheNativeKeyProvider()
    {
        OzRSAKeyProvider before = OzRSAKeyProvider.Instance;

        new Loader_Linux_Arm().CreateTypes(null);

        if (CyneTraWindows.IsRunningOnPi())
            Assert.IsType<OzRSAKeyProvider_Arm>(OzRSAKeyProvider.Instance);
        else
            Assert.Same(before, OzRSAKeyProvider.Instance);
    }

    private static string Run(string file, string args)
    {
        var p = Process.Start(new ProcessStartInfo(file, args) { RedirectStandardOutput = true, RedirectStandardError = true });
        string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
        p.WaitForExit();
        return output;
    }
}
