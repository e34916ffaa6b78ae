/*
 * Tests for the starter: command-line parsing into the static mode, foreground and service-name
 * settings, and the boot loader merging boot.ini and the ini files under Boot into a compiled list
 * in the data folder. Both tests set the static state they depend on before calling in, because
 * OzProgram, BootLoader and ZenbeNex hold it across tests.
 */
using Ozeki;
using Xunit;

namespace Starter.Tests;

public class StarterTests
{
    [Fact]
    public void CommandLineChoosesModeAndServiceName()
    {
        // With no arguments the mode is the Windows service.
        OzProgram.ParseCommandLineParameters(new string[0]);
        Assert.Equal(OzRunMode.ServiceWindows, OzProgram.Mode);

        // The name value stops at the second '=', so only "Gateway" is kept.
        OzProgram.ParseCommandLineParameters(new[] { "/install", "/name=Gateway=x", "/foreground", "/quiet" });
        Assert.Equal(OzRunMode.Console, OzProgram.Mode);
        Assert.True(OzProgram.ForeGround);
        Assert.Equal("Gateway", OzProgram.ServiceName);

        // /linux selects the Linux service mode even alongside /help.
        OzProgram.ParseCommandLineParameters(new[] { "/help", "/linux" });
        Assert.Equal(OzRunMode.ServiceLinux, OzProgram.Mode);
    }

    [Fact]
    public void BootLoaderCompilesTheBootIniFiles()
    {
        var dir = Path.Combine(Path.GetTempPath(), "starter-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "Boot"));
        var app = Path.Combine(dir, "App.exe");
        // A '#' line is dropped, and a '!' line is kept but moved to the end of the compiled list.
        File.WriteAllLines(Path.Combine(dir, "boot.ini"), new[] { "#" + Path.Combine(dir, "Old.dll"), "!" + Path.Combine(dir, "Pinned.dll"), app });
        // The compiled list keeps neither the repeated App.exe nor Skipped.dll from this file.
        File.WriteAllLines(Path.Combine(dir, "Boot", "extra.ini"), new[] { app, Path.Combine(dir, "Skipped.dll"), Path.Combine(dir, "Extra.dll") });
        File.WriteAllLines(Path.Combine(dir, "ignore.ini"), new[] { Path.Combine(dir, "Skipped.dll") });
        // Pointing the starter assembly into the temp folder makes the boot loader read the ini
        // files written there.
        ZenbeNex.StarterAssemblyPath = Path.Combine(dir, "Starter.dll");
        BootLoader.Args = new string[0];

        // The entry assembly and the dlls named do not exist: the boot loader logs that and returns.
        BootLoader.Boot();

        var compiled = Path.Combine(ZenbeNex.DataDir, "boot.ini.Starter.compiled");
        Assert.Equal(new[] { app, Path.Combine(dir, "Extra.dll"), Path.Combine(dir, "Pinned.dll") }, File.ReadAllLines(compiled));
        // The main executable name is the first entry's file name without its extension.
        Assert.Equal("App", ZenbeNex.MainExeName());
    }

    // A boot.ini line without a folder, like the sample lines of BootLoader's header, is kept as written.
    [Fact]
    public void BootIniLineWithoutFolderIsKept()
    {
        var dir = Path.Combine(Path.GetTempPath(), "starter-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        var app = Path.Combine(dir, "App.exe");
        var line = "System.Runtime, Version=10.0.0.0, Culture=neutral, PublicKey=b03f5f7f11d50a3a";
        File.WriteAllLines(Path.Combine(dir, "boot.ini"), new[] { app, line });
        ZenbeNex.StarterAssemblyPath = Path.Combine(dir, "Starter.dll");
        BootLoader.Args = new string[0];

        BootLoader.Boot();

        Assert.Equal(new[] { app, line }, File.ReadAllLines(Path.Combine(ZenbeNex.DataDir, "boot.ini.Starter.compiled")));
    }
}
