/*
 * Wraps the Windows Service Control Manager API in advapi32 to query, install, update, start, stop
 * and uninstall services described by DormeTor objects. The public Try* methods and the status
 * getters catch any exception, log its message under LogSource, and return false or Stopped. The
 * private helpers throw ApplicationException instead. Each helper opens an SCM handle, then a
 * service handle with only the rights it needs, and releases both in nested finally blocks, the
 * service handle first. Start, stop, update and uninstall share WaitForServiceStatus, which polls
 * while a pending state lasts. Update and uninstall stop the service before they change or delete
 * it.
 */
using System;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Threading;

namespace Ozeki
{
    internal static class DormeTorController
    {
        /// <summary>
        /// Source tag passed to OzLogger.Log for every exception caught by the public methods of
        /// this class.
        /// </summary>
        private const string LogSource = "ServiceManager";

        /// <summary>
        /// Access rights requested when opening the SCM. AllAccess combines to 0xF0000 | 0x3F =
        /// 0xF003F.
        /// </summary>
        [Flags]
        enum ScmAccessRight
        {
            Connect = 0x0001,
            CreateService = 0x0002,
            EnumerateService = 0x0004,
            Lock = 0x0008,
            QueryLockStatus = 0x0010,
            ModifyBootConfig = 0x0020,
            StandardRightsRequired = 0xF0000,
            AllAccess = (StandardRightsRequired | Connect | CreateService | EnumerateService | Lock | QueryLockStatus | ModifyBootConfig)
        }

        /// <summary>
        /// Native service states. The values 1 to 7 match ServiceControllerStatus, so the casts in
        /// GetServiceStatus and GetService keep their meaning.
        /// </summary>
        enum ServiceState
        {
            Stopped = 0x00000001,
            StartPending = 0x00000002,
            StopPending = 0x00000003,
            Running = 0x00000004,
            ContinuePending = 0x00000005,
            PausePending = 0x00000006,
            Paused = 0x00000007
        }

        /// <summary>
        /// Rights requested on a service handle. AllAccess combines to 0xF0000 | 0x1FF = 0xF01FF.
        /// </summary>
        [Flags]
        enum ServiceAccessRight
        {
            QueryConfig = 0x0001,
            ChangeConfig = 0x0002,
            QueryStatus = 0x0004,
            EnumerateDependents = 0x0008,
            Start = 0x0010,
            Stop = 0x0020,
            PauseContinue = 0x0040,
            Interrogate = 0x0080,
            UserDefinedControl = 0x0100,
            StandardRightsRequired = 0xF0000,
            AllAccess = (StandardRightsRequired | QueryConfig | ChangeConfig |
            QueryStatus | EnumerateDependents | Start | Stop | PauseContinue |
             Interrogate | UserDefinedControl)
        }

        /// <summary>
        /// Control codes for ControlService. Only Stop is sent, from StopService.
        /// </summary>
        enum ServiceControl
        {
            Stop = 0x00000001,
            Pause = 0x00000002,
            Continue = 0x00000003,
            Interrogate = 0x00000004,
            Shutdown = 0x00000005,
            ParamChange = 0x00000006,
            NetBindAdd = 0x00000007,
            NetBindRemove = 0x00000008,
            NetBindEnable = 0x00000009,
            NetBindDisable = 0x0000000A
        }

        /// <summary>
        /// Service type codes. Install and UpdateService always pass Win32OwnProcess.
        /// UserOwnProcess evaluates to 0x50 and UserShareProcess to 0x60.
        /// </summary>
        enum ServiceType
        {
            KernerDriver = 0x00000001,
            FileSystemDriver = 0x00000002,
            Adapter = 0x00000004,
            RecognizerDriver = 0x00000008,
            Win32OwnProcess = 0x00000010,
            Win32ShareProcess = 0x00000020,
            UserOwnProcess = (Win32OwnProcess | 0x0050),
            UserShareProcess = (Win32ShareProcess | 0x0040),
            InteractiveProcess = 0x00000100
        }

        /// <summary>
        /// Error control levels. Install and UpdateService always pass Normal.
        /// </summary>
        enum ServiceErrorControl
        {
            Ignore = 0x00000000,
            Normal = 0x00000001,
            Severe = 0x00000002,
            Critical = 0x00000003
        }

        /// <summary>
        /// Start types. The values 0 to 4 match ServiceStartMode (Boot, System, Automatic, Manual,
        /// Disabled), which is why DormeTor.StartMode is cast directly to and from this enum.
        /// </summary>
        enum ServiceStartType
        {
            BootStart = 0x00000000,
            SystemStart = 0x00000001,
            AutoStart = 0x00000002,
            DemandStart = 0x00000003,
            Disabled = 0x00000004
        }

        /// <summary>
        /// Returns a zero handle on failure. The wrapper OpenSCManager(ScmAccessRight) turns a zero
        /// handle into an exception.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", CharSet = CharSet.Auto)]
        static extern nuint OpenSCManager(
            string lpMachineName,
            string lpDatabaseName,
            ScmAccessRight dwDesiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "OpenServiceW", CharSet = CharSet.Auto)]
        static extern nuint OpenService(
            nuint hSCManager,
            string lpServiceName,
            ServiceAccessRight dwDesiredAccess);

        /// <summary>
        /// Returns a zero handle on failure. Install checks for zero and throws.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CreateServiceW", CharSet = CharSet.Auto)]
        static extern nuint CreateService(
            nuint hSCManager,
            string lpServiceName,
            string lpDisplayName,
            ServiceAccessRight dwDesiredAccess,
            ServiceType dwServiceType,
            ServiceStartType dwStartType,
            ServiceErrorControl dwErrorControl,
            string lpBinaryPathName,
            string lpLoadOrderGroup,
            nuint lpdwTagId,
            string lpDependencies,
            string lpServiceStartName,
            string lpPassword);

        /// <summary>
        /// The null string arguments ask the SCM to keep those settings unchanged.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfigW", CharSet = CharSet.Auto)]
        static extern bool ChangeServiceConfig(
            nuint hService,
            ServiceType dwServiceType,
            ServiceStartType dwStartType,
            ServiceErrorControl dwErrorControl,
            string lpBinaryPathName,
            string lpLoadOrderGroup,
            nuint lpdwTagId,
            string lpDependencies,
            string lpServiceStartName,
            string lpPassword,
            string lpDisplayName);

        [DllImport("advapi32.dll", EntryPoint = "CloseServiceHandle")]
        static extern bool CloseServiceHandle(nuint hSCObject);

        /// <summary>
        /// SERVICE_STATUS is a class, so it is passed to native code as a pointer to its fields.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "QueryServiceStatus")]
        static extern bool QueryServiceStatus(
            nuint hService,
            SERVICE_STATUS lpServiceStatus);

        /// <summary>
        /// Called twice by QueryConfig: first with no buffer to learn the required size, then with
        /// an allocated buffer.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "QueryServiceConfigW")]
        static extern bool QueryServiceConfig(
            nuint hService,
            nint lpServiceConfig,
            uint cbBufSize,
            ref uint pcbBytesNeeded);

        /// <summary>
        /// Callers pass 0 and 0, so the service starts with no arguments.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "StartServiceW")]
        static extern bool StartService(
            nuint hService,
            int dwNumServiceArgs,
            int lpServiceArgVectors);

        /// <summary>
        /// The status argument receives the latest status. StopService ignores both it and the
        /// return value, and relies on WaitForServiceStatus instead.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "ControlService")]
        static extern bool ControlService(
           nuint hService,
           ServiceControl dwControl,
           SERVICE_STATUS lpServiceStatus);

        [DllImport("advapi32.dll", EntryPoint = "DeleteService")]
        static extern bool DeleteService(nuint hService);

        /// <summary>
        /// Copies only the start mode and binary path into the given DormeTor. A failed query
        /// leaves both fields as they were and returns false.
        /// </summary>
        public static bool TryQueryConfig(string serviceName, DormeTor service)
        {
            try
            {
                SERVICE_CONFIG config = QueryConfig(serviceName);
                service.StartMode = (ServiceStartMode)config.dwStartType;
                service.BinaryPath = config.lpBinaryPathName;
                return true;
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, e.Message);
                return false;
            }
        }

        /// <summary>
        /// The service handle needs only QueryConfig rights, but the SCM is opened with AllAccess.
        /// </summary>
        private static SERVICE_CONFIG QueryConfig(string serviceName)
        {
            nuint scman = OpenSCManager(ScmAccessRight.AllAccess);

            try
            {
                nuint service = OpenService(scman, serviceName,
                     ServiceAccessRight.QueryConfig);

                if (service == nuint.Zero)
                {
                    throw new ApplicationException("Couldn't find service: " + serviceName);
                }

                try
                {
                    SERVICE_CONFIG result = new SERVICE_CONFIG();

                    uint bytesNeeded = 0;
                    // This sizing call is expected to fail. Only bytesNeeded matters, so its
                    // return value is not checked.
                    QueryServiceConfig(service, nint.Zero, 0, ref bytesNeeded);
                    // The string fields point into this buffer, after the fixed-size part of the
                    // structure.
                    nint pConfig = Marshal.AllocHGlobal((int)bytesNeeded);
                    try
                    {
                        if (!QueryServiceConfig(service, pConfig, bytesNeeded, ref bytesNeeded))
                        {
                            throw new ApplicationException("Couldn't query config: " + serviceName);
                        }

                        // PtrToStructure copies the LPWStr strings into managed strings, so result
                        // stays valid after the buffer is freed below.
                        Marshal.PtrToStructure(pConfig, result);
                        return result;
                    }
                    finally
                    {
                        // Runs on both success and failure, after the strings have been copied
                        // out.
                        Marshal.FreeHGlobal(pConfig);
                    }
                }
                finally
                {
                    // Closed before the SCM handle in the outer finally, matching the order the
                    // handles were opened.
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(scman);
            }
        }

        /// <summary>
        /// Fails and logs if the service already exists, because Install refuses to overwrite an
        /// existing service. Use TryInstallOrUpdateService to replace one.
        /// </summary>
        public static bool TryInstall(DormeTor service)
        {
            try
            {
                if (service == null)
                    return false;
                Install(service.ServiceName, service.DisplayName, (ServiceStartType)service.StartMode, service.BinaryPath);
                return true;
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Decides between creating and reconfiguring a service. The update path stops a running
        /// service and does not restart it.
        /// </summary>
        public static bool TryInstallOrUpdateService(DormeTor service)
        {
            try
            {
                if (service == null)
                    return false;

                // IsInstalled opens its own short-lived SCM handle. The service could appear or
                // vanish before Install or UpdateService runs, and that case ends in the catch
                // below.
                if (IsInstalled(service))
                {
                    UpdateService(service.ServiceName, service.DisplayName, (ServiceStartType)service.StartMode, service.BinaryPath);
                    return true;
                }
                else
                {
                    Install(service.ServiceName, service.DisplayName, (ServiceStartType)service.StartMode, service.BinaryPath);
                    return true;
                }

            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Creates a service with the given start type and binary path. It is registered as an
        /// own-process service with normal error control and no load group, tag, dependencies,
        /// account name or password.
        /// </summary>
        private static void Install(string serviceName, string displayName,
            ServiceStartType startType, string binaryPath)
        {
            nuint scman = OpenSCManager(ScmAccessRight.CreateService);

            try
            {
                // Used only as an existence check. A non-zero handle means the name is taken.
                nuint service = OpenService(scman, serviceName, ServiceAccessRight.QueryStatus);

                if (service != nuint.Zero)
                {
                    CloseServiceHandle(service);
                    throw new ApplicationException("Service already installed: " + serviceName);
                }

                // Asks for AllAccess on the new handle, which is closed right after without being
                // used.
                service = CreateService(scman, serviceName, displayName,
                    ServiceAccessRight.AllAccess, ServiceType.Win32OwnProcess,
                        startType, ServiceErrorControl.Normal, binaryPath,
                    null, nuint.Zero, null, null, null);

                if (service == nuint.Zero)
                {
                    throw new ApplicationException("Failed to install service: " + serviceName);
                }

                CloseServiceHandle(service);
            }
            finally
            {
                CloseServiceHandle(scman);
            }
        }

        /// <summary>
        /// Unlike the Try* methods, this has no null check or catch. A null service, or a failure
        /// to open the SCM, throws to the caller.
        /// </summary>
        public static bool IsInstalled(DormeTor service)
        {
            return IsInstalled(service.ServiceName);
        }

        /// <summary>
        /// Any failure to open the service, not just a missing one, is reported as not installed.
        /// </summary>
        private static bool IsInstalled(string serviceName)
        {
            nuint scman = OpenSCManager(ScmAccessRight.Connect);

            try
            {
                nuint service = OpenService(scman, serviceName, ServiceAccessRight.QueryStatus);

                if (service == nuint.Zero)
                    return false;

                CloseServiceHandle(service);
                return true;
            }
            finally
            {
                CloseServiceHandle(scman);
            }
        }

        /// <summary>
        /// Returns true only once the service reaches Running. A start that stalls in StartPending
        /// or ends in another state is logged and returns false.
        /// </summary>
        public static bool TryStart(DormeTor service)
        {
            try
            {
                if (service == null)
                    return false;
                StartService(service.ServiceName);
                return true;
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, e.Message);
                return false;
            }
        }

        private static void StartService(string serviceName)
        {
            nuint scman = OpenSCManager(ScmAccessRight.Connect);

            try
            {
                // QueryStatus is needed in addition to Start because WaitForServiceStatus polls
                // this same handle.
                nuint service = OpenService(scman, serviceName,
                    ServiceAccessRight.QueryStatus | ServiceAccessRight.Start);

                if (service == nuint.Zero)
                    throw new ApplicationException("Couldn't find service: " + serviceName);

                try
                {
                    StartService(service, serviceName);
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(scman);
            }
        }

        /// <summary>
        /// Sends the start request and then waits. A service that is already running passes,
        /// because the wait's first query sees Running.
        /// </summary>
        private static void StartService(nuint service, string serviceName)
        {
            StartService(service, 0, 0);

            if (!WaitForServiceStatus(service, ServiceState.StartPending,
                ServiceState.Running))
            {
                throw new ApplicationException("Couldn't start service: " + serviceName);
            }
        }

        /// <summary>
        /// A null service, a missing service and any query failure all report Stopped, so the
        /// caller cannot tell these cases apart.
        /// </summary>
        public static ServiceControllerStatus GetServiceStatus(DormeTor service)
        {
            try
            {
                if (service == null)
                    return ServiceControllerStatus.Stopped;
                // Safe to cast because ServiceState and ServiceControllerStatus share values 1 to
                // 7.
                return (ServiceControllerStatus)GetServiceStatus(service.ServiceName);
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, e.Message);
                return ServiceControllerStatus.Stopped;
            }
        }

        /// <summary>
        /// Same as GetServiceStatus(DormeTor) without the null check. A null service raises
        /// NullReferenceException inside the try, which is logged, and Stopped is returned.
        /// </summary>
        public static ServiceControllerStatus GetService(DormeTor service)
        {
            try
            {
                return (ServiceControllerStatus)GetServiceStatus(service.ServiceName);
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, e.Message);
                return ServiceControllerStatus.Stopped;
            }
        }

        /// <summary>
        /// Opens the SCM with Connect only and the service with QueryStatus only, which is enough
        /// to read the state.
        /// </summary>
        private static ServiceState GetServiceStatus(string serviceName)
        {
            nuint scman = OpenSCManager(ScmAccessRight.Connect);

            try
            {
                nuint service = OpenService(scman, serviceName,
                    ServiceAccessRight.QueryStatus);

                if (service == nuint.Zero)
                    throw new ApplicationException("Couldn't find service: " + serviceName);

                try
                {
                    return GetServiceStatus(service, serviceName).dwCurrentState;
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(scman);
            }
        }

        /// <summary>
        /// Throws when the native query fails, so callers never receive a status object that was
        /// left unfilled.
        /// </summary>
        private static SERVICE_STATUS GetServiceStatus(nuint service, string serviceName)
        {
            SERVICE_STATUS status = new SERVICE_STATUS();

            if (!QueryServiceStatus(service, status))
            {
                throw new ApplicationException("Failed to query service status: " + serviceName);
            }
            return status;
        }

        /// <summary>
        /// Polls while the service stays in waitStatus, and returns whether it ends in
        /// desiredStatus. Any other starting state skips the loop and returns false at once.
        /// </summary>
        private static bool WaitForServiceStatus(nuint service,
            ServiceState waitStatus, ServiceState desiredStatus)
        {
            SERVICE_STATUS status = new SERVICE_STATUS();

            // The return value of this first query is not checked. The state read here decides
            // whether the loop runs at all.
            QueryServiceStatus(service, status);
            if (status.dwCurrentState == desiredStatus)
                return true;

            // Marks when the checkpoint last moved. The timeout below is measured from this point,
            // not from the start of the wait.
            int dwStartTickCount = Environment.TickCount;
            int dwOldCheckPoint = status.dwCheckPoint;

            // The loop ends when the state leaves waitStatus, a query fails, or the service shows
            // no progress for longer than its wait hint.
            while (status.dwCurrentState == waitStatus)
            {
                // The sleep is a tenth of the wait hint, clamped to between 1 and 10 seconds. A
                // hint of 30000 sleeps 3000 ms, 5000 rounds up to 1000 ms, and 200000 is capped at
                // 10000 ms.
                int dwWaitTime = status.dwWaitHint / 10;
                if (dwWaitTime < 1000)
                    dwWaitTime = 1000;
                else if (dwWaitTime > 10000)
                    dwWaitTime = 10000;

                Thread.Sleep(dwWaitTime);

                if (!QueryServiceStatus(service, status))
                    break;

                // A rising checkpoint shows the service is making progress, so the timeout window
                // restarts.
                if (status.dwCheckPoint > dwOldCheckPoint)
                {
                    dwStartTickCount = Environment.TickCount;
                    dwOldCheckPoint = status.dwCheckPoint;
                }
                else
                {
                    // With no progress, the wait gives up once more than dwWaitHint milliseconds
                    // have passed since the last checkpoint change. With a hint of 0, this happens
                    // after the first sleep.
                    if (Environment.TickCount - dwStartTickCount > status.dwWaitHint)
                        break;
                }
            }
            // Success depends only on the final state. A service that fell from StartPending back
            // to Stopped returns false.
            return (status.dwCurrentState == desiredStatus);
        }

        /// <summary>
        /// Returns true only once the service reaches Stopped. A service that is already stopped
        /// also returns true.
        /// </summary>
        public static bool TryStop(DormeTor service)
        {
            try
            {
                if (service == null)
                    return false;
                StopService(service.ServiceName);
                return true;
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, e.Message);
                return false;
            }
        }

        private static void StopService(string serviceName)
        {
            nuint scman = OpenSCManager(ScmAccessRight.Connect);

            try
            {
                nuint service = OpenService(scman, serviceName,
                    ServiceAccessRight.QueryStatus | ServiceAccessRight.Stop);

                if (service == nuint.Zero)
                    throw new ApplicationException("Couldn't find service: " + serviceName);

                try
                {
                    StopService(service, serviceName);
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(scman);
            }
        }

        /// <summary>
        /// The return value of ControlService is ignored. For a service that is already stopped the
        /// request fails, but the wait's first query sees Stopped and succeeds.
        /// </summary>
        private static void StopService(nuint service, string serviceName)
        {
            SERVICE_STATUS status = new SERVICE_STATUS();
            // The status filled in by the control call is not used. WaitForServiceStatus queries
            // the state again.
            ControlService(service, ServiceControl.Stop, status);
            if (!WaitForServiceStatus(service, ServiceState.StopPending,
                ServiceState.Stopped))
            {
                throw new ApplicationException("Couldn't stop service: " + serviceName);
            }
        }

        /// <summary>
        /// Stops the service and then deletes it. Failure in either step is logged and returns
        /// false.
        /// </summary>
        public static bool TryUninstall(DormeTor service)
        {
            try
            {
                if (service == null)
                    return false;
                Uninstall(service.ServiceName);
                return true;
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Needs AllAccess on the service so that one handle can stop it and then delete it.
        /// </summary>
        private static void Uninstall(string serviceName)
        {
            nuint scman = OpenSCManager(ScmAccessRight.AllAccess);

            try
            {
                nuint service = OpenService(scman, serviceName, ServiceAccessRight.AllAccess);

                if (service == nuint.Zero)
                    throw new ApplicationException("Couldn't find service: " + serviceName);

                try
                {
                    // If the service does not reach Stopped, StopService throws, and DeleteService
                    // is never attempted.
                    StopService(service, serviceName);
                    if (!DeleteService(service))
                        throw new ApplicationException("Couldn't delete service: " + serviceName);
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(scman);
            }
        }

        /// <summary>
        /// Applies the DormeTor's display name, start mode and binary path to an existing service.
        /// A running service is left stopped afterwards.
        /// </summary>
        public static bool TryUpdate(DormeTor service)
        {
            try
            {
                if (service == null)
                    return false;
                UpdateService(service.ServiceName, service.DisplayName, (ServiceStartType)service.StartMode, service.BinaryPath);
                return true;
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, e.Message);
                return false;
            }
        }

        /// <summary>
        /// The parameter fileName becomes the new binary path. Load group, tag, dependencies,
        /// account and password are passed as null or zero so they stay as they are.
        /// </summary>
        private static void UpdateService(string serviceName, string displayName,
            ServiceStartType startType, string fileName)
        {
            nuint scman = OpenSCManager(ScmAccessRight.AllAccess);
            try
            {
                nuint service = OpenService(scman, serviceName, ServiceAccessRight.AllAccess);

                if (service == nuint.Zero)
                    throw new ApplicationException("Couldn't find service: " + serviceName);

                try
                {
                    // The service must reach Stopped before its configuration is changed. If it
                    // does not, the change is skipped and an exception is thrown.
                    StopService(service, serviceName);
                    // The service type is reset to Win32OwnProcess and error control to Normal,
                    // whatever they were before.
                    if (!ChangeServiceConfig(service, ServiceType.Win32OwnProcess,
                        startType, ServiceErrorControl.Normal, fileName,
                        null, nuint.Zero, null, null, null, displayName))
                    {
                        throw new ApplicationException("Couldn't update service: " + serviceName);
                    }
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(scman);
            }
        }

        /// <summary>
        /// Every helper obtains its SCM handle here, so a connection failure always surfaces as an
        /// ApplicationException.
        /// </summary>
        private static nuint OpenSCManager(ScmAccessRight rights)
        {
            // Null machine and database names select the active service database on the local
            // computer.
            nuint scman = OpenSCManager(null, null, rights);
            if (scman == nuint.Zero)
                throw new ApplicationException("Couldn't connect to Service Control Manager");
            return scman;
        }

        /// <summary>
        /// Managed mirror of the native status structure: seven 32-bit fields in native order. It
        /// is a class so it can be passed by reference without ref.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        class SERVICE_STATUS
        {
            public int dwServiceType = 0;
            public ServiceState dwCurrentState = 0;
            public int dwControlsAccepted = 0;
            public int dwWin32ExitCode = 0;
            public int dwServiceSpecificExitCode = 0;
            public int dwCheckPoint = 0;
            public int dwWaitHint = 0;
        }

        /// <summary>
        /// Managed mirror of the fixed part of the native config structure. The string fields are
        /// read from pointers into the buffer filled by QueryServiceConfig.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        class SERVICE_CONFIG
        {
            [MarshalAs(UnmanagedType.U4)]
            public ServiceType dwServiceType;

            [MarshalAs(UnmanagedType.U4)]
            public ServiceStartType dwStartType;

            [MarshalAs(UnmanagedType.U4)]
            public ServiceErrorControl dwErrorControl;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpBinaryPathName;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpLoadOrderGroup;

            [MarshalAs(UnmanagedType.U4)]
            public uint dwTagId;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpDependencies;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpServiceStartName;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpDisplayName;
        }


    }
}
