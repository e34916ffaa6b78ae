using Ozeki;
using Xunit;

// Both boot loader tests set the starter's static paths and read the one compiled boot ini.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Starter.Tests;

public class BootLoaderVersionTests
{
    [Fact]
    public void NormalEntryRisesToNewestVersionFolderAndPinnedEntryKeepsItsVersion()
    {
        var dir = Path.Combine(Path.GetTempPath(), "starter-test-" + Guid.NewGuid().ToString("N"));
        var lib = Path.Combine(dir, "Lib");
        // A.dll sits in v1.5, v9.0, v10.0 and a non-version folder; v11.0 has no A.dll. B.dll is newer in v10.0.
        foreach (var v in new[] { "v1.5", "v9.0", "v10.0", "tools" }) { Directory.CreateDirectory(Path.Combine(lib, v)); File.WriteAllText(Path.Combine(lib, v, "A.dll"), ""); }
        Directory.CreateDirectory(Path.Combine(lib, "v11.0"));
        File.WriteAllText(Path.Combine(lib, "v10.0", "B.dll"), "");
        var pinned = Path.Combine(lib, "v1.0", "B.dll");
        // The entry is named App.exe like in StarterTests: the starter keeps the first entry name it reads.
        var app = Path.Combine(dir, "App.exe");
        File.WriteAllLines(Path.Combine(dir, "boot.ini"), new[] { app, Path.Combine(lib, "v1.0", "A.dll"), Path.Combine(lib, "v1.5", "A.dll"), "!" + pinned });
        // The ignore list leaves '!' entries alone.
        File.WriteAllLines(Path.Combine(dir, "ignore.ini"), new[] { pinned });
        ZenbeNex.StarterAssemblyPath = Path.Combine(dir, "Starter.dll");
        BootLoader.Args = new string[0];

        BootLoader.Boot();

        // The second A.dll entry is dropped as a lower version of the first; the first rises to v10.0
        // (numeric, not text order); the pinned B.dll stays at v1.0.
        var compiled = Path.Combine(ZenbeNex.DataDir, "boot.ini.Starter.compiled");
        Assert.Equal(new[] { app, Path.Combine(lib, "v10.0", "A.dll"), pinned }, File.ReadAllLines(compiled));
    }
}
