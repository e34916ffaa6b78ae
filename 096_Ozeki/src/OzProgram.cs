/*
 * Entry logic for the starter: it parses the command line into static flags, then runs the boot
 * loader as a console application, a Windows service or a Linux service, or installs, removes,
 * starts or stops the Windows service. Start logs the header, calls ParseCommandLineParameters,
 * hands the raw arguments to BootLoader and calls Launch, which branches on Mode. The flags are
 * static and shared: OzLogger reads DebugMode, Mode and ConsoleOpen to decide what to print, and
 * ServiceName feeds both the hosted service and the service definition used for management.
 */
using System;
using System.Reflection;
using System.Text;
using FileVersionInfo = System.Diagnostics.FileVersionInfo;

namespace Ozeki
{
    internal static class OzProgram
    {
        /// <summary>
        /// Default name, replaced by a /name= argument; used when hosting the service and when
        /// defining it for install, uninstall, start and stop.
        /// </summary>
        public static String ServiceName = "Ozeki";
        private const String LogSource = "Program";

        /// <summary>
        /// Set by ParseCommandLineParameters, which starts from ServiceWindows, so a run with no
        /// recognised mode argument hosts the Windows service.
        /// </summary>
        public static OzRunMode Mode;

        /// <summary>
        /// Read by OzLogger: Debug level messages are dropped unless /debug set this.
        /// </summary>
        public static bool DebugMode;
        /// <summary>
        /// Set true by /foreground or /minimized and false by /background; decides whether
        /// BootLoader.Start runs on the calling thread and how the console path waits.
        /// </summary>
        public static bool ForeGround;


        private static String _ver;                         // Stores server version initialized in 'GetVersion()' method.
        /// <summary>
        /// OzLogger writes to the screen only while this is set and Mode is Console.
        /// </summary>
        public static bool ConsoleOpen;                     // Console is running
        private static bool dontDisplayHeader;              // Don't display header in console mode to ommit '/quiet' parameter
        private static bool displayHelpMessage;             // Display help message in console mode to ommit '/help' parameter
        private const uint StdOutputHandle = 0xFFFFFFF5;
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern IntPtr GetStdHandle(uint nStdHandle);

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern void SetStdHandle(uint nStdHandle, IntPtr handle);
        private static StartService _serviceHost;
        /// <summary>
        /// Which service action a console run performs instead of booting; None means the boot
        /// loader is started.
        /// </summary>
        private static OzServiceManagementMode ServiceCreator;
        /// <summary>
        /// Service definition built once by AsWindowsService and reused by every later management
        /// call.
        /// </summary>
        private static DormeTor _windowsService;

        /// <summary>
        /// Starts Ozeki
        /// </summary>
        /// <param name="args">Ozeki command line parameters.</param>
        public static void Start(string[] args)
        {

            // The header is logged before the arguments are parsed, so /quiet does not suppress it
            // here; its line breaks are removed so it becomes one log line.
            OzLogger.Log(LogSource, LogLevel.Information, displayHeader().Replace(Environment.NewLine, "")); // Writing out the version with the logger.
            OzLogger.Log(LogSource, LogLevel.Information, "Starting. " + string.Join(" ", args));

            // Parsing must come before Launch because Launch branches on the Mode it sets.
            ParseCommandLineParameters(args);
            BootLoader.Args = args;

            Launch();
        }

        /// <summary>
        /// Stops Ozeki.
        /// </summary>
        public static void Stop()
        {
        }

        /// <summary>
        /// Display what to do for help message.
        /// </summary>
        /// <returns></returns>
        public static string displayHelp()
        {
            var help = new StringBuilder();
            help.AppendLine("Command line options:");
            help.AppendLine("/help       - Display this help.");
            help.AppendLine("/debug      - Display debug logs.");
            help.AppendLine("/run        - Run as console app.");
            help.AppendLine("/background - Run in background.");
            help.AppendLine("/foreground - Run in foreground.");
            help.AppendLine("/start      - Start the ozeki windows service.");
            help.AppendLine("/stop       - Stop the ozeki windows service.");
            help.AppendLine("/install    - Install the ozeki windows service.");
            help.AppendLine("/install /name=Ozeki");
            help.AppendLine("/uninstall  - Uninstall the ozeki windows service.");
            help.AppendLine("/uninstall /name=Ozeki");
            help.AppendLine("/quiet      - Don't write any information to console.");
            return help.ToString();
        }

        /// <summary>
        /// Displays the version of the application.
        /// </summary>
        /// <returns>Application version</returns>
        public static string displayHeader()
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine("---------------------");
            text.AppendLine("Ozeki Bootloader v" + GetVersion());
            text.AppendLine("---------------------");
            return text.ToString();
        }

        /// <summary>
        /// Returns the application's version from the assembly file.
        /// </summary>
        /// <returns>Version</returns>
        private static string GetVersion()
        {
            // The version string is cached after the first successful read.
            if (_ver != null)
            {
                return _ver;
            }

            try
            {
                // Reads the file version of this assembly and normalises it through Version; a
                // missing or malformed file version throws and falls through to the fallback
                // below.
                _ver = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(typeof(OzProgram)).Location).FileVersion).ToString();
                return _ver;
            }
            catch
            {
                // The fallback is not cached, so a later call tries the read again.
                return "1.0.0";
            }
        }

        /// <summary>
        /// Start Ozeki
        /// </summary>
        public static void Launch()
        {
            // Each branch returns only when its mode has finished, so the completion message below
            // is logged after the console wait, after ServiceBase.Run returns or after the Linux
            // boot returns; an unknown mode only logs that message.
            switch (Mode)
            {
                case OzRunMode.Console:
                    OzLogger.Log(LogSource, LogLevel.Information, "Startup mode: Cosole.");
                    startAsConsoleApplication();
                    break;
                case OzRunMode.ServiceWindows:
                    OzLogger.Log(LogSource, LogLevel.Information, "Startup mode: Windows service.");
                    startAsWindowsService();
                    break;
                case OzRunMode.ServiceLinux:
                    OzLogger.Log(LogSource, LogLevel.Information, "Startup mode: Linux service.");
                    startAsLinuxService();
                    break;
                default:
                    break;
            }
            OzLogger.Log(LogSource, LogLevel.Information, "Boot sequence completed.");
        }

        /// <summary>
        /// Starts Ozeki as a console application.
        /// </summary>
        private static void startAsConsoleApplication()
        {
            // Turns on console output in OzLogger.logToScreen for the rest of the run.
            ConsoleOpen = true;
            // Console mode:
            //  Arguments:
            //   '/help'                                Print the help about parameters.
            //   '/install /name=ServiceName'           Creates ServiceName windows service. Default name is 'Ozeki'. 
            //   '/uninstall /name=ServiceName'         Removes ServiceName windows service. Default name is 'Ozeki'. 
            //   '/quiet'                               Server starts in quiet mode. Don't print systeminformation to console.

            if (!dontDisplayHeader)
            {
                Console.WriteLine(displayHeader());                              // Prints the header
            }

            if (displayHelpMessage)
            {
                Console.WriteLine(displayHelp());                                // If '/help' parameter is inserted the help message will be displayed
            }

            // Service management replaces the normal run: the boot loader is not started and the
            // method returns right after the action.
            if (ServiceCreator != OzServiceManagementMode.None)                  // If '/install' or '/uninstall' parameters were inserted
            {
                ManageService();                                    // Creates or removes service
                return;
            }

            // Starting as Application

            callStart();
            waitForCompletion();
        }

        /// <summary>
        /// Calls start after preparing everything.
        /// </summary>
        private static void callStart()
        {
            OzLogger.Log(LogSource, LogLevel.Information, "Initializing main process.");
            // Foreground runs BootLoader.Start on this thread; background starts it through
            // OzBackground on a new thread, STA on Windows, and returns at once, with a failure of
            // the job only logged.
            if (ForeGround)
            {
                OzLogger.Log(LogSource, LogLevel.Information, "Launching foreground process.");
                BootLoader.Start();
            }
            else
            {
                OzLogger.Log(LogSource, LogLevel.Information, "Launching background process.");
                OzBackground.RunJobAsync("startAsConsoleApplication/OnStart", () =>
                {
                    BootLoader.Start();
                });
            }
        }

        private static void waitForCompletion()
        {
            // Foreground waits for Enter, and /quiet hides the prompt but not the wait; background
            // blocks this thread until the boot loader reports it has finished, which keeps the
            // process alive while the background job runs.
            if (ForeGround)
            {
                if (!dontDisplayHeader)
                {
                    Console.WriteLine("Press enter to exit...");
                }
                Console.ReadLine();
            }
            else
            {
                BootLoader.WaitForExecutionFinished();
            }
        }

        /// <summary>
        /// Creates console for starter
        /// </summary>
        public static void CreateConsole()
        {
            // Opens a console for the process and points standard output at the handle below
            // before the Console reader and writer are rebuilt on the new streams.
            AllocConsole();
            var stdHandle = new System.IntPtr( 0x00000007);
            var currentStdHandle = GetStdHandle(StdOutputHandle);
            if (currentStdHandle != stdHandle)
            {
                SetStdHandle(StdOutputHandle, stdHandle);
            }

            // AutoFlush makes each Console.WriteLine appear at once instead of waiting for the
            // buffer to fill.
            Console.SetOut(new System.IO.StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            Console.SetIn(new System.IO.StreamReader(Console.OpenStandardInput()));
        }
        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern bool AllocConsole();

        private static void startAsLinuxService()
        {
            // Header and help follow the same /quiet and /help flags as the console path.
            if (!dontDisplayHeader)
            {
                Console.WriteLine(displayHeader());                                // Prints the header
            }
            if (displayHelpMessage)
            {
                Console.WriteLine(displayHelp());                                  // If '/help' parameter is inserted the help message will be displayed
            }
            OzLogger.Log(LogSource, LogLevel.Information, "Starting bootloader.");
            // The watchdog registration file exists only while BootLoader.Start runs here; passing
            // null means the watchdog folder name is plain "Ozeki" when the executable name does
            // not already start with Ozeki.
            Watchdog.ScheduleMonitoring(null);
            BootLoader.Start();
            Watchdog.UnscheduleMonitoring(null);
        }

        private static void startAsWindowsService()
        {
            // Windows service mode:
            // If no arguments were inserted server starts as service
            try
            {
                // The hosted StartService handles the start, stop and shutdown requests; its name
                // is taken from ServiceName so it matches the installed service.
                _serviceHost = new StartService
                {
                    ServiceName = ServiceName,
                    CanStop = true,
                    CanShutdown = true
                };
                // Blocks until the service stops, so Launch continues only afterwards; an
                // exception from hosting is logged below and the method returns.
                System.ServiceProcess.ServiceBase.Run(_serviceHost);
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "An unexpected error occured during service starting!" + e.Message + " " + e.StackTrace);
            }
        }
        
        #region service management

        private static void ManageService()
        {
            // Console mode arguments:
            //  '/help'                                Print the help about parameters.
            //  '/install /name=ServiceName'           Creates ServiceName windows service. Default name is 'Ozeki'. 
            //  '/uninstall /name=ServiceName'         Removes ServiceName windows service. Default name is 'Ozeki'. 
            //  '/quiet'                               Server starts in quiet mode. Don't print systeminformation to console.
            try
            {
               
                // Each case passes the cached service definition to the matching
                // DormeTorController call and logs its boolean result; None does nothing.
                switch (ServiceCreator)
                {
                    case OzServiceManagementMode.Install:
                        OzLogger.Log(LogSource, LogLevel.Information, "Installing service: " + ServiceName);
                        if (DormeTorController.TryInstall(AsWindowsService()))
                        {
                            OzLogger.Log(LogSource, LogLevel.Information, "Service installation completed.");
                        }
                        else
                        {
                            OzLogger.Log(LogSource, LogLevel.Error, "Service installation failed.");
                        }
                        break;
                    case OzServiceManagementMode.Uninstall:
                        OzLogger.Log(LogSource, LogLevel.Information, "Uninstalling service: " + ServiceName);
                        if (DormeTorController.TryUninstall(AsWindowsService()))
                        {
                            OzLogger.Log(LogSource, LogLevel.Information, "Service uninstallation completed.");
                        }
                        else
                        {
                            OzLogger.Log(LogSource, LogLevel.Error, "Service uninstallation failed.");
                        }
                        break;
                    case OzServiceManagementMode.Start:
                        OzLogger.Log(LogSource, LogLevel.Information, "Starting service: " + ServiceName);
                        if (DormeTorController.TryStart(AsWindowsService()))
                        {
                            OzLogger.Log(LogSource, LogLevel.Information, "Service started.");
                        }
                        else
                        {
                            OzLogger.Log(LogSource, LogLevel.Information, "Service startup failed.");
                        }
                        break;
                    case OzServiceManagementMode.Stop:
                        OzLogger.Log(LogSource, LogLevel.Information, "Stopping service: " + ServiceName);
                        if (DormeTorController.TryStop(AsWindowsService()))
                        {
                            OzLogger.Log(LogSource, LogLevel.Information, "Service stopped.");
                        }
                        else
                        {
                            OzLogger.Log(LogSource, LogLevel.Information, "Service stop failed.");
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // Any exception from the controller calls ends up here, logged with a hint to
                // retry with administrative privileges.
                OzLogger.Log(LogSource, LogLevel.Error, "Cannot manage service. Try to execute command with administrative privileges. Reason of failure: " + e.Message);
            }
        }

        private static DormeTor AsWindowsService()
        {
            // Built once and cached, so the service name is fixed by the value of ServiceName at
            // the first call.
            if (_windowsService != null)
            {
                return _windowsService;
            }

            try
            {
                _windowsService = new DormeTor();
                _windowsService.ServiceName = ServiceName;                          // Set service name.
                // Defines an automatically starting service whose binary is the starter path
                // forced to an .exe name.
                _windowsService.StartMode = System.ServiceProcess.ServiceStartMode.Automatic;
                _windowsService.BinaryPath = ZenbeNex.StarterExecutablePath;
                return _windowsService;
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Cannot define service!" + e.Message + " " + e.StackTrace);
                // Null is returned after logging when the definition cannot be built, and nothing
                // is cached, so the next call tries again.
                return null;
            }
            
        }
        #endregion

        /// <summary>
        /// Parse the command line parameters.
        /// </summary>
        /// <param name="args"></param>
        public static void ParseCommandLineParameters(string[] args)
        {
            // Mode and ServiceCreator are reset on every parse, while DebugMode, ForeGround and
            // the display flags keep whatever earlier parses set.
            ServiceCreator = OzServiceManagementMode.None;
            Mode = OzRunMode.ServiceWindows;
            var numArgs = args.Length;

            // Arguments are applied in order and later ones win: "/install /run" ends as a plain
            // console run, and "/run" alone gives Console mode with ForeGround false, so the boot
            // loader starts in the background.
            for (var i = 0; i < numArgs; i++)
            {
                processArg(args[i]);
            }

        }

        private static void processArg(string arg)
        {
            // The text between the first and second '=' becomes the name: "/name=Svc" gives "Svc",
            // "/name=a=b" gives "a", and "/name=" gives an empty name.
            if (arg.StartsWith("/name=") == true)
            {
                var sp = arg.Split('=');                        // Service name parameter split.
                ServiceName = sp[1];
                return;
            }

            // Matching is exact and case-sensitive; unrecognised arguments are ignored.
            switch (arg)
            {
                // /minimized is handled exactly like /foreground.
                case "/minimized":
                case "/foreground":
                    Mode = OzRunMode.Console;
                    ForeGround = true;
                    break;

                case "/background":
                    Mode = OzRunMode.Console;
                    ForeGround = false;
                    break;

                case "/linux":
                    Mode = OzRunMode.ServiceLinux;
                    break;

                case "/debug":
                    DebugMode = true;
                    break;

                case "/service":                        // User started server from service manager
                    Mode = OzRunMode.ServiceWindows;
                    break;

                case "/install":                        // Install server as service
                    Mode = OzRunMode.Console;
                    ServiceCreator = OzServiceManagementMode.Install;
                    break;

                case "/uninstall":                      // Uninstall server as service
                    Mode = OzRunMode.Console;
                    ServiceCreator = OzServiceManagementMode.Uninstall;
                    break;

                case "/start":                               // Starts service if exists
                    Mode = OzRunMode.Console;
                    ServiceCreator = OzServiceManagementMode.Start;
                    break;

                case "/stop":                                // Stops service if exists
                    Mode = OzRunMode.Console;
                    ServiceCreator = OzServiceManagementMode.Stop;
                    break;

                case "/run":                            // Starts server as console application
                    Mode = OzRunMode.Console;
                    ServiceCreator = OzServiceManagementMode.None;
                    break;

                // /help switches to console mode but keeps any service action set by other
                // arguments, so "/help /install" prints help and then installs.
                case "/help":                          // Display command line options
                    displayHelpMessage = true;
                    Mode = OzRunMode.Console;
                    break;

                // Only the header, the help text and the Enter prompt are hidden; log lines still
                // go to the screen and the file.
                case "/quiet":                          // Don't display header of the server
                    dontDisplayHeader = true;
                    break;

                default:
                    break;
            }
        }

    }
}
