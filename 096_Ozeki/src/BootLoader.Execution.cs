using System;
using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// The boot loader's second half: it starts and stops the application kernel of the program
    /// that Boot loaded and whose Program.Main runs. ProgramInit.Main hands over the kernel; the
    /// console, the service and the windows then call StartExecution and Stop, and follow the
    /// state through the events. A stop ends the execution: OnStopCompleted is followed by
    /// OnExecutionHalted, which is also raised when the start fails. A platform may install its own
    /// subclass with SetInstace.
    /// </summary>
    public partial class BootLoader
    {
        public enum BootLoaderState : byte
        {
            Stopped,
            Starting,
            Running,
            Stopping
        }

        private static readonly object _sync = new object();
        private static BootLoader _instance = new BootLoader();

        public static BootLoader Instance => _instance;

        public static IOzKernel Kernel;

        public static BootLoaderState BootState { get; private set; } = BootLoaderState.Stopped;

        public static event EventHandler OnStartRequested;
        public static event EventHandler OnStartCompleted;
        public static event EventHandler OnStopRequested;
        public static event EventHandler OnStopCompleted;
        public static event EventHandler OnExecutionHalted;

        public static void SetInstace(BootLoader instance)
        {
            _instance = instance;
        }

        /// <summary>
        /// Starts the kernel. With waitForStart the call returns when the start has finished (a
        /// service asks for extra time for this); otherwise the start runs on its own thread and
        /// the events tell when it is done. Nothing happens unless the state is Stopped.
        /// </summary>
        public static void StartExecution(bool waitForStart = true)
        {
            lock (_sync)
            {
                if (BootState != BootLoaderState.Stopped)
                {
                    OzLogger.Log(LogSource, LogLevel.Warning, "Start ignored, state is " + BootState);
                    return;
                }
                BootState = BootLoaderState.Starting;
            }

            OzLogger.Log(LogSource, LogLevel.Information, "Start requested.");
            OnStartRequested?.Invoke(_instance, EventArgs.Empty);

            if (waitForStart)
            {
                _instance.Execute();
                return;
            }

            var thread = new Thread(_instance.Execute) { Name = "BootLoader start", IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// Stops the kernel, logging the reason. Nothing happens unless it is running.
        /// </summary>
        public static void Stop(string reason)
        {
            lock (_sync)
            {
                if (BootState != BootLoaderState.Running)
                {
                    return;
                }
                BootState = BootLoaderState.Stopping;
            }

            OzLogger.Log(LogSource, LogLevel.Information, "Stop requested. " + reason);
            OnStopRequested?.Invoke(_instance, EventArgs.Empty);

            _instance.Shutdown();

            BootState = BootLoaderState.Stopped;
            OzLogger.Log(LogSource, LogLevel.Information, "Stopped.");
            OnStopCompleted?.Invoke(_instance, EventArgs.Empty);
            OnExecutionHalted?.Invoke(_instance, EventArgs.Empty);
        }

        /// <summary>
        /// Runs the kernel's start. A failed start is logged, the state goes back to Stopped and the
        /// execution is reported halted.
        /// </summary>
        protected virtual void Execute()
        {
            try
            {
                if (Kernel == null)
                {
                    throw new InvalidOperationException("No kernel to start.");
                }
                Kernel.DoStart();
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Start failed. " + ex.Message + " " + ex.StackTrace);
                BootState = BootLoaderState.Stopped;
                OnExecutionHalted?.Invoke(_instance, EventArgs.Empty);
                return;
            }

            BootState = BootLoaderState.Running;
            OzLogger.Log(LogSource, LogLevel.Information, "Started.");
            OnStartCompleted?.Invoke(_instance, EventArgs.Empty);
        }

        protected virtual void Shutdown()
        {
            Kernel?.DoStop();
        }
    }
}
