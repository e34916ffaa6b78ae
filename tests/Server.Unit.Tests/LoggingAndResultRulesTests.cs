using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

public class LoggingAndResultRulesTests
{
    [Fact]
    public void LinesLoggedByNameReachTheHookedLogSystem()
    {
        // The starter and the kernel share one OzLogger: once the system logger hooks it, lines
        // logged by source name (the boot loader's, the starter's) go to it too.
        var got = new List<OzLogMessage>();
        EventHandler<OzLoggerEventArgs> hook = (s, e) => { lock (got) got.Add(e.LogMessage); };
        OzLogger.OnLogWrite += hook;
        try
        {
            OzLogger.Log("UnitTestSource", LogLevel.Warning, "by name");
        }
        finally
        {
            OzLogger.OnLogWrite -= hook;
        }

        var line = Assert.Single(got, m => m.LogSource.Name == "UnitTestSource");
        Assert.Equal(LogLevel.Warning, line.LogLevel);
        Assert.Equal("by name", line.Message);
    }

    [Fact]
    public void HandlerResultMatchesUnderEveryNameOfItsMeaning()
    {
        // Parts test a handler's result under their own names for "handled" / "not handled".
        var c = new OzC { Name = "unit" };
        var system = OzMH_SystemMessages.In(c, "[OZEKI SYSTEM MESSAGE] PING", new OzMessage());
        var plain = OzMH_SystemMessages.In(c, "hello", new OzMessage());

        Assert.True(system == OzProcResult.MessageHandled && system == OzProcResult.PROCESS && system == OzProcResult.OK);
        Assert.True(plain == OzProcResult.NOPROCESS && plain == OzProcResult.MessageNotHandled);
        Assert.NotEqual(system, plain);
    }
}
