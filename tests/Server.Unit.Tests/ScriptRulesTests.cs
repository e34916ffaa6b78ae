using System.Collections.Concurrent;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

// C# and Visual Basic scripts (049) and the Robot Developer (126), compiled by Roslyn.
[Collection("Connection manager")]
public class ScriptRulesTests
{
    public ScriptRulesTests()
    {
        new Loader_Compiler().CreateTypes(null);
    }

    // The admin's C# script connection with its default script: a message routed to it is
    // logged by the script and answered to its sender.
    [Theory]
    [InlineData(typeof(OzC_ASP_CSharp))]
    [InlineData(typeof(OzC_ASP_VisualBasic))]
    public void ScriptConnectionRepliesToTheSender(Type type)
    {
        var script = (OzC_ASP_CSharp)Activator.CreateInstance(type);
        script.Name = "autoreply_" + type.Name;
        script.Start();
        var sent = new BlockingCollection<OzMessage>();
        script.Msg.RegisterOutInterceptor(new OzMessageInterceptor("test", t => { sent.Add(t.Message); return true; }));

        script.Connect();
        Assert.Equal(OzConnectionState.Connected, script.ConnectionState);
        script.In(new OzMessageDeliveryTask(new OzMessage("tester@localhost", "+3611", script.ID, "+3622", "ping")));

        Assert.True(sent.TryTake(out var reply, 20000));
        Assert.Equal("Thank you for the message!", reply.Text);
        Assert.Equal("tester@localhost", reply.ToConnection);
        Assert.Equal("+3611", reply.ToAddress);
        script.Disconnect();
    }

    // A script that does not compile leaves the connection disconnected and logs the error.
    [Fact]
    public void ScriptWithErrorsDoesNotConnect()
    {
        var script = new OzC_ASP_CSharp { Name = "broken" };
        script.ConnectionConfig.Script = "namespace Ozeki { public class Program { public void Receive(Message msg) { Reply(msg, 1 +); } } }";
        script.Connect();
        Assert.NotEqual(OzConnectionState.Connected, script.ConnectionState);
    }

    // A Visual Basic error is told at its line in the user's code (the program's own Imports
    // line stands before it).
    [Fact]
    public void VisualBasicErrorsTellTheUsersLine()
    {
        var executor = new SolvaVexExecutorOzeki { CompilerType = OzCompilerType.VisualBasic };
        executor.Compile("Namespace Ozeki\n    Public Class Program\n        Public Sub Receive(ByVal msg As Message)\n            Log(msg.Txt)\n        End Sub\n    End Class\nEnd Namespace", null, out var errors);
        Assert.Contains(errors, e => e.Contains("(4,") && e.Contains("BC30456"));
    }

    // The Formula modifier of a route sets the message text to what its C# code returns.
    [Fact]
    public void FormulaModifierChangesTheMessage()
    {
        var formula = new OzPCI_Formula { CodeEditor = "return msg.Text.ToUpper() + \" from \" + msg.FromAddress;" };
        Assert.True(formula.ShouldApply());
        var msg = new OzMessage("a@localhost", "+1", "b@localhost", "+2", "hello");

        formula.Process(msg, out var result);

        Assert.Equal(OzRoutingModifier_ResultType.Accept, result);
        Assert.Equal("HELLO from +1", msg.Text);
    }

    // "Check syntax" of the formula: nothing on success, the compiler's errors on failure.
    [Fact]
    public void FormulaSyntaxCheckReportsErrors()
    {
        var provider = new OzCSharpCodeProvider_Formula();
        provider.Compile("return msg.Text;", out var ok);
        Assert.Null(ok);

        provider.Compile("return msg.Txt;", out var errors);
        Assert.Contains(errors, e => e.Contains("CS1061") && e.Contains("Txt"));
    }

    // Robot Developer: the user opens a C# file in the editor page and runs it; its Log shows
    // among the run's events. A syntax error is told with its line in the user's code.
    [Fact]
    public void RobotDeveloperRunsTheProgramAndShowsErrorLines()
    {
        OzAppRobotDeveloper.Instance.Start();
        var events = new ConcurrentQueue<string>();
        var errors = new ConcurrentQueue<string>();
        EventHandler<OzEventArgs<List<string>>> onEvents = (s, e) => e.Item.ForEach(events.Enqueue);
        EventHandler<OzEventArgs<List<string>>> onErrors = (s, e) => e.Item.ForEach(errors.Enqueue);
        SolvaVexExecutor_Robot.Instance.OnDisplayEvents += onEvents;
        SolvaVexExecutor_Robot.Instance.OnDisplayErrors += onErrors;
        string file = Path.Combine(Path.GetTempPath(), "robot_" + Guid.NewGuid().ToString("N") + ".cs");
        string program = "using System;\nnamespace Ozeki\n{\n    public class Program\n    {\n        public void Start()\n        {\n            Log(\"hi\");\n        }\n    }\n}\n";
        try
        {
            File.WriteAllText(file, program);
            var page = new Page_Home_RobotController(file);
            page.Run();
            Assert.Contains("*** Log: hi", events);
            Assert.Empty(errors);
            page.Stop();
            page.Dispose();

            File.WriteAllText(file, program.Replace("Log(\"hi\");", "Log(\"hi\")"));
            page = new Page_Home_RobotController(file);
            page.Compile();
            Assert.Contains(errors, e => e.StartsWith("Source1.cs(8,") && e.Contains("error CS1002"));
            page.Dispose();
        }
        finally
        {
            SolvaVexExecutor_Robot.Instance.OnDisplayEvents -= onEvents;
            SolvaVexExecutor_Robot.Instance.OnDisplayErrors -= onErrors;
            File.Delete(file);
        }
    }

    // The editor page's result area, as a browser shows it: after Compile the browser's next poll
    // brings "Compiled successfully" into it.
    [Fact]
    public void RobotDeveloperCompileResultReachesTheBrowser()
    {
        OzAppRobotDeveloper.Instance.Start();
        string file = Path.Combine(Path.GetTempPath(), "robot_" + Guid.NewGuid().ToString("N") + ".cs");
        File.WriteAllText(file, "using System;\nnamespace Ozeki\n{\n    public class Program\n    {\n        public void Start()\n        {\n        }\n    }\n}\n");
        var page = new Page_Home_RobotController(file);
        try
        {
            var result = (OzGPC)typeof(Page_Home_RobotController).GetField("_compileResult", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(page);
            var session = new OzHttpSession("robot");
            Assert.Contains("Ready.", result.EvaluteToString(new OzHttpRequestParams(null, page, session, new Dictionary<string, string>(), new OzHttpResp(), page.ID)));

            page.Compile();
            var poll = new OzHttpRequestParams(null, page, session, new Dictionary<string, string>(), new OzHttpResp(), page.ID);
            result.IndexAjax_UpdateIfNecessary(poll);
            Assert.Contains("Compiled successfully", poll.Response.ToJson());
        }
        finally
        {
            page.Dispose();
            File.Delete(file);
        }
    }
}
