using System.ServiceProcess;
using System.ComponentModel;

namespace Ozeki
{
    /// <summary>
    /// The Windows service host. OnStart must return quickly, so the boot runs on a background
    /// thread.
    /// </summary>
    internal class StartService : ServiceBase
    {
        public const string LogSource = "StartService";
        /// <summary>
        /// Milliseconds requested from the Service Control Manager on top of the default start and
        /// stop timeouts.
        /// </summary>
        private const int extraTime = 10000;

        public StartService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When implemented in a derived class, executes when a Start command is sent to the service by the Service Control Manager (SCM) or when the operating system starts (for a service that starts automatically). Specifies actions to take when the service starts.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            RequestAdditionalTime(extraTime);
            // Registration is done before the boot starts, so the watchdog sees the instance even
            // while startup is still in progress.
            Watchdog.ScheduleMonitoring(ServiceName);
            
            OzLogger.Log(LogSource, LogLevel.Information, "Windows service startup initiated");
            OzBackground.RunJobAsync("StartService/OnStart", () =>
            {
                BootLoader.Start();
            });
            // "Completed" only means the boot job was queued; BootLoader may still be starting.
            OzLogger.Log(LogSource, LogLevel.Information, "Windows service startup completed");
        }

        protected override void OnStop()
        {
            RequestAdditionalTime(extraTime);
            Watchdog.UnscheduleMonitoring(ServiceName);
            
            // Stop is followed by a wait so that the Service Control Manager only sees the service
            // as stopped after BootLoader has finished.
            BootLoader.Stop();
            BootLoader.WaitForExecutionFinished();
        }

        protected override void OnShutdown()
        {
            // Shutdown does not ask for extra time, so the system's shutdown timeout limits this
            // wait.
            Watchdog.UnscheduleMonitoring(ServiceName);
            
            BootLoader.Stop();
            BootLoader.WaitForExecutionFinished();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// This sets the default name. OzProgram later overwrites it through the object
        /// initializer.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ServiceName = LogSource;
        }
    }
}
