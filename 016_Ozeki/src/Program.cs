/*
 * Starts the application: it runs the Windows or Linux initializer that matches the detected OS,
 * assigns the application profile, then passes the command-line arguments to OzProgram.Start.
 */
using System;
using Ozeki;

namespace Ozeki {
    public class Program {
        [STAThread]
        static void Main(string[] args) {
            if (CommonOS.Os == OsType.Win)
                {
                    SetupForWindows();
                }

            // On any other OS neither initializer runs, and startup still continues.
            if (CommonOS.Os == OsType.Linux)
                {
                    SetupForLinux();
                }
            OzProgram.ApplicationProfile = new OzAppProfile10();
						OzProgram.Start(args);
        }     

        static void SetupForWindows() {
            OzProgramInitializer_Windows.TakeOver();
        }

        static void SetupForLinux() {
            OzProgramInitializer_Linux.TakeOver();
        }

        static void Stop() {
            BootLoader.Stop("");
        }
    }//Class end
}//Namespace end
