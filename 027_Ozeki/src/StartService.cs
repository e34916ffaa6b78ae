/*
 * Runs the BootLoader as a Windows service. OnStart requests 60 more seconds from the service
 * controller, starts execution with true, and writes event-log entries before and after. OnStop
 * requests 6 more seconds and stops the BootLoader.
 */
using Ozeki.Desktop;
using System.ComponentModel;
using System.ServiceProcess;

namespace Ozeki
{
    internal class StartService : ServiceBase
    {
        private IContainer components;

        public StartService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            ProgramInit.Instance.WriteEventLog("Windows service startup initiated");
            RequestAdditionalTime(60000);
            BootLoader.StartExecution(true);
            ProgramInit.Instance.WriteEventLog("Windows service startup completed");
        }

        protected override void OnStop()
        {
            RequestAdditionalTime(6000);
            BootLoader.Stop("");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            this.ServiceName = "StartService";
        }
    }
}
