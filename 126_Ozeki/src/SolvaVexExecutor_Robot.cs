/*
 * Compiles and runs the user's robot script through a single executor instance. Run locks the app
 * instance while the base executor runs the source. The Execute override binds the compiled
 * program to an OzAppCallback for the app and starts it. Incoming messages reach the script
 * through OnMessageReceived on a background job. Stop ends the script and drops the callback,
 * after which messages are ignored. Errors and script events reach subscribers through the display
 * events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Ozeki
{
    public class SolvaVexExecutor_Robot : SolvaVexExecutorOzeki
    {
        private OzAppCallback _appCallBack;
        private static SolvaVexExecutor_Robot _instance;
        private static readonly object _sync = new object();
        /// <summary>
        /// Returned by Load when no sketch is saved or it is empty; it beeps, subscribes to a
        /// connection and answers "on" by sending "beep".
        /// </summary>
        private const string exampleCode = @"
using System;
using System.Media;

namespace Ozeki
{ 
    public class Program 
    { 
        public void Start()
        {
            SystemSounds.Beep.Play(); 
            Subscribe(""MyButton@localhost"");
        }

        public void Receive(Message msg)
        {
            SystemSounds.Beep.Play(); 
            switch (msg.Text)
            {
                case ""on"":
                    Send(""MyBuzzer@localhost"", ""beep"");
                    break;
            }
        }
    }
};
";

        /// <summary>
        /// Singleton pattern
        /// </summary>
        public static SolvaVexExecutor_Robot Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }
                // The second check inside the lock stops two threads from both creating the
                // executor.
                lock (_sync)
                {
                    if (_instance != null)
                    {
                        return _instance;
                    }
                    _instance = new SolvaVexExecutor_Robot();
                    return _instance;
                }
            }
        }

        private SolvaVexExecutor_Robot()
        {
            CompilerType = OzCompilerType.CSharp;
            // Creating the executor reads OzAppRobotDeveloper.Instance for its log source.
            LogSourceRef = OzAppRobotDeveloper.Instance.LogSource;
        }

        /// <summary>
        /// Compiled alongside the user's code. Subscribe and Unsubscribe find their target methods
        /// through GetMethod and invoke them on _myInstance. A null lookup does nothing, and the
        /// lookup repeats until Subscribe is found.
        /// </summary>
        const string injectSubscribe = @"
using System;
using System.Reflection;
using System.Collections.Generic;

namespace Ozeki
{
    public partial class Program
    {
        static MethodInfo SubscribeMethod;
        static MethodInfo UnsubscribeMethod;

        /// <summary>
        /// Subscribe for incoming messages
        /// </summary>
        /// <param name=""connection"">Messages from this connection will be received. You should specify the connection ID.</param>
        public static void Subscribe(string connection)
        {
            huntMethods();
            if (SubscribeMethod == null) return;
            SubscribeMethod.Invoke(_myInstance, new object[] { connection });
        }

        /// <summary>
        /// Cancels a subscription
        /// </summary>
        /// <param name=""subscription"">You should specify the same connection ID, you have used during Subscribe</param>
        public static void Unsubscribe(string subscription)
        {
            huntMethods();
            if (UnsubscribeMethod == null) return;
            UnsubscribeMethod.Invoke(_myInstance, new object[] { subscription });
        }

        static void huntMethods() {
            if (SubscribeMethod != null) return;
            SubscribeMethod = GetMethod(""Subscribe"");
            UnsubscribeMethod = GetMethod(""Unsubscribe"");
        }
    }
} 
";

        public override object Compile(string src, string filePath, out List<string> errors)
        {
            // The source is saved before compiling, so it is kept even when compilation fails.
            Save(src, filePath);
            return base.Compile(src, filePath, out errors);
        }

        protected override OzCSharpCodeProvider GetCodeProvider()
        {
            return new OzCSharpCodeProvider_Robot();
        }

        protected override string InjectAdditionalSources(string src, List<string> additionalSources)
        {
            src = base.InjectAdditionalSources(src, additionalSources);

            // Appended after the base's sources, so every script gets Subscribe and Unsubscribe.
            additionalSources.Add(injectSubscribe);

            return src;
        }

        protected override void AddReferencedAssemblies(List<string> assemblies)
        {
            if (assemblies == null) assemblies = new List<string>();
            // Assemblies listed on the Libraries page are added before the base adds its own.
            assemblies.AddRange(Page_Libraries.ReferencedAssemblies());
            base.AddReferencedAssemblies(assemblies);
        }

        private void writeLog(string appEvent)
        {
            CallOnDisplayEvents(appEvent);
        }

        public event EventHandler<OzEventArgs<List<string>>> OnDisplayEvents;
        public void CallOnDisplayEvents(string error)
        {
            // Null or empty text raises nothing; other text is wrapped in a one-item list.
            if (string.IsNullOrEmpty(error)) return;
            CallOnDisplayEvents(new List<string> { error });
        }

        public void CallOnDisplayEvents(List<string> error)
        {
            // Exceptions thrown by subscribers go to the handler and are logged as errors.
            OnDisplayEvents.Raise(null, new OzEventArgs<List<string>>(error),
                ex => OzLogger.Log(OzAppRobotDeveloper.Instance.LogSource, LogLevel.Error,
                    "Error while displaying events in code execution. " + ex));
        }

        public event EventHandler<OzEventArgs<List<string>>> OnDisplayAppMessages;
        public void CallOnDisplayMessages(string error)
        {
            if (string.IsNullOrEmpty(error)) return;
            CallOnDisplayAppMessages(new List<string> { error });
        }

        public void CallOnDisplayAppMessages(List<string> error)
        {
            OnDisplayAppMessages.Raise(null, new OzEventArgs<List<string>>(error),
                ex => OzLogger.Log(OzAppRobotDeveloper.Instance.LogSource, LogLevel.Error,
                    "Error while displaying app messages in code execution. " + ex));
        }

        public override void Stop()
        {
            // When nothing runs, Stop does nothing.
            if (RunningInstance == null || _appCallBack == null) return;

            // Queued outgoing messages are cleared before the script stops.
            OzAppRobotDeveloper.Instance.ClearOutbox();

            string error;
            _appCallBack.Stop(out error);
            CallOnDisplayErrors(error);
            // Clearing the callback makes OnMessageReceived ignore later messages.
            RunningInstance = null;
            _appCallBack = null;

            killAsDomain();
        }

        private static string path()
        {
            ZenbeNex.CreateDirIfNe(OzAppRobotDeveloper.Instance.DataDir);
            return Path.Combine(OzAppRobotDeveloper.Instance.DataDir, "sketch.cs");
        }

        public void Save(string src, string filePath)
        {
            // A null or empty filePath saves to the default sketch file.
            ZenbeNex.WriteFile(string.IsNullOrEmpty(filePath) ? path() : filePath, src);
        }

        public string Load()
        {
            string path2 = path();
            if (!File.Exists(path2))
            {
                return exampleCode;
            }
            string text = ZenbeNex.ReadFile(path2, null);
            if (!string.IsNullOrEmpty(text))
            {
                return text;
            }
            return exampleCode;
        }

        public override void OnMessageReceived(OzMessage msg)
        {
            if (_appCallBack == null) return;
            // Delivery runs as a background CPU job, so the caller returns before the script
            // handles the message; errors from Receive are displayed.
            OzFeatureBackground.Instance.Run("SolvaVexExecutor_Robot/OnMessageReceived", OzJobClass.CPU_Async,
                () =>
                {
                    string error;
                    _appCallBack.Receive(msg, out error);
                    CallOnDisplayErrors(error);
                });
        }

        public override void Run(string src, string filePath = null)
        {
            // Locking the app instance keeps two Run calls from overlapping.
            lock (OzAppRobotDeveloper.Instance)
            {
                base.Run(src, filePath);
            }
        }

        private static bool useAppDomains = false;

        protected override void Execute()
        {
            // With useAppDomains false, scripts run in the current domain.
            if (!useAppDomains)
            {
                executeSimple();
                return;
            }
            executeInAppDomain();
        }

        private void executeSimple()
        {
            execute(OzAppRobotDeveloper.Instance);
        }

        private void execute(OzAppRobotDeveloper robotControllerInstance)
        {
            // Each run creates a new callback wrapping the app; SetInstance receives it before
            // attachAndStart wires up logging and starts the program.
            _appCallBack = new OzAppCallback(robotControllerInstance);
            string error;
            InvokeMethod(RunningInstance, "SetInstance", new object[] { _appCallBack }, out error);
            CallOnDisplayErrors(error);
            attachAndStart();
        }

        private void attachAndStart()
        {
            // Events the script reports go to writeLog and on to OnDisplayEvents subscribers.
            _appCallBack.EventLogWriter = writeLog;
            _appCallBack.SetApp(RunningInstance);

            string startError;
            _appCallBack.Start(out startError);
            CallOnDisplayErrors(startError);
        }

        private void executeInAppDomain()
        {
            executionDomain = AppDomain.CreateDomain("RobotApp");
            executionDomain.SetData("robotController", OzAppRobotDeveloper.Instance);
            executeInitialized(); // .NET has no DoCallBack: it runs one application domain, and CreateDomain above throws there
        }

        private void executeInitialized()
        {
            var robotController = AppDomain.CurrentDomain.GetData("robotController") as OzAppRobotDeveloper;
            execute(robotController);
        }

        private AppDomain executionDomain;

        private void killAsDomain()
        {
            // Unloads only a domain that executeInAppDomain created.
            if (executionDomain != null)
            {
                AppDomain.Unload(executionDomain);
            }
        }
    }
}
