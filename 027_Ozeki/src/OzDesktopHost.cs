using System.ServiceProcess;

namespace Ozeki
{
    /// <summary>
    /// The window and service host that OzProgramInitializer_Windows runs the program through
    /// (its Host) when it is not run in the console: as a Windows service (/service) StartService,
    /// in WinForms mode the server window StartApplication (which starts the kernel, opens the
    /// program's entry form and shows the home button the kernel asks for), else the WPF host.
    /// </summary>
    public static class OzDesktopHost
    {
        public static void TakeOver()
        {
            OzProgramInitializer_Windows.Host = Run;
        }

        static void Run(string[] args)
        {
            ProgramInit init = ProgramInit.Instance;
            switch (init.Mode)
            {
                case OzRunMode.Service:
                case OzRunMode.ServiceWindows:
                    ServiceBase.Run(new StartService());
                    break;

                case OzRunMode.WinForms:
                    StartApplication form = new StartApplication();
                    OzProgramInitializer_Windows.MainWindow = form;
                    form.OnHomeButtonClicked += (sender, e) => init.HomeButtonClickedAction?.Invoke();
                    BootLoader.OnStartCompleted += (sender, e) =>
                    {
                        if (init.HomeButtonCaption != null)
                            form.ShowHomeButton(init.HomeButtonCaption);
                    };
                    System.Windows.Forms.Application.Run(form);
                    break;

                default:
                    StartWpfApplication.Start();
                    break;
            }
        }
    }
}
