using Ozeki.Desktop;
using System;
using System.Windows;
using System.Windows.Threading;
using Application = System.Windows.Application;

namespace Ozeki
{    
    public partial class StartWpfApplication : Application
    {
        /// <summary>
        /// WPF application host that starts the BootLoader and optionally shows the
        /// StartApplication form, either with its own entry form or around a caller-supplied root
        /// window. Unhandled dispatcher exceptions are logged and marked handled. On exit the entry
        /// form is closed and disposed.
        /// </summary>
        bool _showEntryForm = true;

        /// <summary>
        /// The field initializer keeps _showEntryForm true here, and the bool overload assigns it
        /// only after this body returns, so EntryForm is created by both constructors; OnStartup
        /// reads the later value.
        /// </summary>
        private StartWpfApplication()
        {
            this.DispatcherUnhandledException += StartWpfApplication_DispatcherUnhandledException;
            this.InitializeComponent();

            if (_showEntryForm)
            {
                EntryForm = new StartApplication();
            }
        }

        private StartWpfApplication(bool showEntryForm)
            : this()
        {
            _showEntryForm = showEntryForm;
        }


        public StartApplication EntryForm { get; private set; }


        [STAThread]
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Execution starts before the form is shown.
            BootLoader.StartExecution(false);

            if (_showEntryForm && this.EntryForm != null)
            {
                this.EntryForm.Show();
            }
        }

        [STAThread]
        public static void Start() 
        {
            // ProgramInit.Instance must be an OzProgramInitializer_Windows, or init is null. Run
            // blocks until the application shuts down.
            var init = ProgramInit.Instance as OzProgramInitializer_Windows;
            init.WpfApplicationHost = new StartWpfApplication();
            init.WpfApplicationHost.Run();
        }

        [STAThread]
        public static void Start(Window rootWindow)
        {
            var init = ProgramInit.Instance as OzProgramInitializer_Windows;
            init.WpfApplicationHost = new StartWpfApplication(false);
            init.WpfApplicationHost.Run(rootWindow);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (this.EntryForm != null)
            {
                this.EntryForm.Close();
                this.EntryForm.Dispose();
                this.EntryForm = null;
            }
            base.OnExit(e);
        }

        void StartWpfApplication_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            OzFeatureLogging.LogGlobalException(e.Exception);
            // Marking it handled keeps WPF from terminating the application.
            e.Handled = true;
        }
    }
}
