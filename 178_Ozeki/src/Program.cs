/*
 * Entry point: hands platform services to their Windows implementations, starts the Kernel, then
 * runs the WinForms program with a terminal window as its hidden-start entry form.
 */
using Ozeki.Libs.EmbeddedForm;

namespace Ozeki
{
	class Program
	{
		public static Kernel Kernel;
		public static OzLogSource LogSource;

		static void Main(string[] args)
		{
			Labeling.ProductName = "Terminal";

			OzProgramInitializer_Windows.TakeOver();
			OzDesktopHost.TakeOver();
			OzPortPresenceMonitor_Factory_Windows.TakeOver();
			LogSource = OzLogSource.Create("Terminal");

			Kernel = new Kernel();
			Kernel.DoStart();

			StartApplication.EntryFormCreator = Ozeki.Kernel.CreateTerminalForm;
			StartApplication.StartHidden = true;

			ProgramInit.Instance.Mode = OzRunMode.WinForms;
			ProgramInit.Instance.Main(args, Kernel);
        }
	}
}
