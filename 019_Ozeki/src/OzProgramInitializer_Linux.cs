/*
 * Plugs Linux start-up and shutdown behaviour into ProgramInit. The constructor, reached through
 * TakeOver, registers the Linux device-description, hardware-ID and boot-loader helpers.
 * EntryPointReached then starts a SIGTERM listener and hooks logging of unhandled exceptions.
 * Cleanup stops the listener and detaches its handler.
 */
using System;
using Ozeki;
using System.Diagnostics;

namespace Ozeki
{
    public class OzProgramInitializer_Linux : ProgramInit
    {
        static OzSIGTERMListener _sigtermListener;

        static void InitGlobalExceptionHandler()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // Logging failures are swallowed so the handler cannot raise a second exception
                // while the domain is already failing.
                OzFeatureLogging.LogGlobalException((Exception)e.ExceptionObject);
            }
            catch
            {
            }
        }

        static void releaseResources()
        {
            OzLogger.Log(BootLoader.LogSource, LogLevel.Debug, "Closing webserver");
            // The webserver stops before the TCP client manager.
            OzFeatureWebserver.Instance.Stop();

            OzLogger.Log(BootLoader.LogSource, LogLevel.Debug, "Closing tcp sockets");
            OzP_TCPClient_Manager.Instance.Stop();
        }

        static void initSigtermListener()
        {
            _sigtermListener = new OzSIGTERMListener();
            // The handler is attached before Start so that a signal arriving just after start
            // still reaches it.
            _sigtermListener.OnTerminationSignalReceived += SigtermReceived;
            _sigtermListener.Start();
            OzLogger.Log(BootLoader.LogSource, LogLevel.Debug, "SIGTERM listener created");
        }

        /// <summary>
        /// Resources are released first, then the signal is logged, then the boot loader is stopped
        /// with the reason text and the process exits (in the foreground the starter would wait
        /// for Enter).
        /// </summary>
        static void SigtermReceived(object sender, EventArgs empty)
        {
            releaseResources();

            string messageU = "SIGTERM caught, stopping service...";
            OzFeatureLogging.LogGlobalException(messageU);
            OzLogger.Log(BootLoader.LogSource, LogLevel.Debug, messageU);

            BootLoader.Stop("SIGTERM(15) caught.");
            // Exit code 0 marks the requested termination as a normal shutdown.
            Environment.Exit(0);
        }

        public override void Cleanup() {
            // Relies on the listener created in EntryPointReached.
            _sigtermListener.Stop();
            _sigtermListener.OnTerminationSignalReceived -= SigtermReceived;
        }

        public static void TakeOver()
	    {
	        ProgramInit.SetInstance(new OzProgramInitializer_Linux());
	    }

        OzProgramInitializer_Linux()
        {
            OzDevicedescriptionHelper_Linux.TakeOver();
            OzHardwareIDHelper_Linux.TakeOver();
            OzBootLoader_Linux.TakeOver();
        }

        /// <summary>
        /// Both main-thread invoke methods have empty bodies, so the given action is not run on
        /// this platform.
        /// </summary>
        public override void InvokeSyncActionOnMainThread(Action action)
        {	}

        public override void InvokeAsyncActionOnMainThread(Action action)
        {	}

        public override void EntryPointReached(string[] args, ZaltaVel applicationKernel)
        {
            initSigtermListener();
            InitGlobalExceptionHandler();
        }

        public override void ParseSpecificCommandLineParameters(string[] args) { }

        public override void InnerMain(string[] args, ZaltaVel applicationKernel)
        {	}

        public override void WriteEventLog(string log)
        {
            try
            {
                const string source = "OZEKI";
                const string logName = "Application";
                // The event source is registered under the Application log on first use. Any
                // failure, such as lacking permission to create it, is swallowed and the entry is
                // not written.
                if (!EventLog.SourceExists(source)) EventLog.CreateEventSource(source, logName);
                EventLog.WriteEntry(source, log, EventLogEntryType.Information);
            }
            catch
            {
            }
        }
    }
}
