using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// The Windows part of the program's start. Work meant for the main thread goes to the main
    /// window when one is set (a form), else to the synchronization context of the thread that
    /// reached the entry point. A service or window host (from the Windows desktop parts) runs the
    /// program through Host; without one it runs in the console.
    /// </summary>
    public class OzProgramInitializer_Windows : ProgramInit
    {
        /// <summary>
        /// The window that owns the main thread, e.g. the tray icon's form.
        /// </summary>
        public static object MainWindow;

        /// <summary>
        /// Runs the program when it is not started in the console (a Windows service or the
        /// WPF/WinForms host); returns when the program ends.
        /// </summary>
        public static Action<string[]> Host;

        /// <summary>
        /// The WPF application that hosts the program's windows, when it runs with one.
        /// </summary>
        public dynamic WpfApplicationHost;

        private SynchronizationContext _mainContext;

        public static void TakeOver()
        {
            ProgramInit.SetInstance(new OzProgramInitializer_Windows());
        }

        protected OzProgramInitializer_Windows()
        {
        }

        public override void EntryPointReached(string[] args, ZaltaVel applicationKernel)
        {
            _mainContext = SynchronizationContext.Current;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        /// <summary>
        /// Failures while logging are swallowed, so reporting an unhandled exception cannot throw.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                OzFeatureLogging.LogGlobalException((Exception)e.ExceptionObject);
            }
            catch
            {
            }
        }

        public override void ParseSpecificCommandLineParameters(string[] args)
        {
            if (Array.IndexOf(args, "/service") >= 0)
            {
                Mode = OzRunMode.Service;
            }
        }

        public override void InnerMain(string[] args, ZaltaVel applicationKernel)
        {
            if (Host != null)
            {
                Host(args);
                return;
            }
            StartConsole.OpenConsole(args);
        }

        public override void InvokeSyncActionOnMainThread(Action action)
        {
            if (MainWindow is ISynchronizeInvoke window && window.InvokeRequired)
            {
                window.Invoke(action, null);
                return;
            }
            if (_mainContext != null && SynchronizationContext.Current != _mainContext)
            {
                _mainContext.Send(_ => action(), null);
                return;
            }
            action();
        }

        public override void InvokeAsyncActionOnMainThread(Action action)
        {
            if (MainWindow is ISynchronizeInvoke window)
            {
                window.BeginInvoke(action, null);
                return;
            }
            if (_mainContext != null)
            {
                _mainContext.Post(_ => action(), null);
                return;
            }
            ThreadPool.QueueUserWorkItem(_ => action());
        }

        public override void Cleanup()
        {
        }

        /// <summary>
        /// Any failure, including not being allowed to create the event source, is swallowed so
        /// that logging never breaks the caller.
        /// </summary>
        public override void WriteEventLog(string log)
        {
            try
            {
                const string source = "OZEKI";
                const string logName = "Application";
                if (!EventLog.SourceExists(source)) EventLog.CreateEventSource(source, logName);
                EventLog.WriteEntry(source, log, EventLogEntryType.Information);
            }
            catch
            {
            }
        }
    }
}
