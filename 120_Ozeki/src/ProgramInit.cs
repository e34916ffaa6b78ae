using System;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// The platform's part of the program's start. Program.Main installs one subclass (Windows or
    /// Linux) with SetInstance; OzProgram then calls Main with the kernel. Main gives the kernel to
    /// the boot loader and either opens the console, which starts the kernel and waits until it
    /// stops, or leaves the run to the platform's InnerMain (a service or a window).
    /// </summary>
    public abstract class ProgramInit
    {
        public static ProgramInit Instance { get; private set; }

        public static void SetInstance(ProgramInit instance)
        {
            Instance = instance;
        }

        public OzRunMode Mode { get; set; }

        public string[] Args { get; private set; } = new string[0];

        public ZaltaVel Kernel { get; private set; }

        /// <summary>
        /// Set by "/run", "/foreground", "/minimized" or "/console": the kernel runs in this
        /// process's console.
        /// </summary>
        public bool RunInConsole { get; protected set; }

        /// <summary>
        /// The console echoes the log, unless "/quiet" was given.
        /// </summary>
        public bool LogToConsole { get; set; }

        public bool DebugMode { get; protected set; }

        public Action HomeButtonClickedAction { get; private set; }

        public string HomeButtonCaption { get; private set; }

        public void Main(string[] args, ZaltaVel applicationKernel)
        {
            Args = args ?? new string[0];
            Kernel = applicationKernel;
            WriteEventLog("ProgramInit Main");

            EntryPointReached(Args, applicationKernel);
            ParseCommandLineParameters(Args);
            ParseSpecificCommandLineParameters(Args);

            BootLoader.Args = Args;
            BootLoader.Kernel = applicationKernel;

            try
            {
                if (RunInConsole)
                {
                    StartConsole.OpenConsole(Args);
                }
                else
                {
                    InnerMain(Args, applicationKernel);
                }
            }
            finally
            {
                Cleanup();
            }
        }

        protected virtual void ParseCommandLineParameters(string[] args)
        {
            RunInConsole = args.Any(a => a == "/run" || a == "/foreground" || a == "/minimized" || a == "/console");
            DebugMode = args.Contains("/debug") || args.Contains("debug");
            LogToConsole = RunInConsole && !args.Contains("/quiet");
        }

        public virtual void SetOnHomeButtonClickedAction(Action action)
        {
            HomeButtonClickedAction = action;
        }

        public virtual void ShowHomeButton(string caption)
        {
            HomeButtonCaption = caption;
        }

        public abstract void WriteEventLog(string log);

        public abstract void InvokeSyncActionOnMainThread(Action action);

        public abstract void InvokeAsyncActionOnMainThread(Action action);

        /// <summary>
        /// First thing Main does, before the command line is read.
        /// </summary>
        public abstract void EntryPointReached(string[] args, ZaltaVel applicationKernel);

        public abstract void ParseSpecificCommandLineParameters(string[] args);

        /// <summary>
        /// Runs the program when it is not run in the console; returns when the program ends.
        /// </summary>
        public abstract void InnerMain(string[] args, ZaltaVel applicationKernel);

        /// <summary>
        /// Last thing Main does, also after a failure.
        /// </summary>
        public abstract void Cleanup();
    }
}
