/*
 * Manages Windows services as a list of items, combining a snapshot read through ServiceController
 * with direct calls into the Service Control Manager through advapi32. Each native operation opens
 * the manager, and usually the service, with the rights it needs, works on the handles and closes
 * them in finally blocks, turning failures into ApplicationException. Public wrappers such as
 * TryStart and TryUpdate catch any exception, log its message and return false. Until
 * InitDefaultValues has loaded the snapshot, the item hooks only forward to the base list;
 * afterwards, adding, updating or deleting an item also installs, reconfigures or uninstalls the
 * real service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using static Ozeki.OzFeatureBackground;

namespace Ozeki
{
    public class DormeTorManagerBase : OzItemManager<DormeTorWithStartStop>, IOzServiceProvider
    {
        /// <summary>
        /// Copies the start mode and binary path of the named service into the given item. Any
        /// failure, such as a missing service or a refused query, is logged and reported as false,
        /// and the item is left untouched.
        /// </summary>
        public bool TryQueryConfig(string serviceName, DormeTor service)
        {
            try
            {
                var config = QueryConfig(serviceName);

                // These are numeric casts, so the declarations of OzServiceStartMode and
                // ServiceStartType must keep the same values for each start mode.
                service.StartMode = (OzServiceStartMode)config.dwStartType;
                service.BinaryPath = config.lpBinaryPathName;

                return true;
            }
            catch (Exception ex)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, ex.Message);

                return false;
            }
        }

        /// <summary>
        /// Reads the native configuration of a service in two calls: the first asks only for the
        /// required buffer size, and the second fills a buffer of that size. Throws
        /// ApplicationException when the service cannot be opened or the second query fails.
        /// </summary>
        private static SERVICE_CONFIG QueryConfig(string serviceName)
        {
            var scmHandle = OpenSCManager(ScmAccessRight.AllAccess);

            try
            {
                var serviceHandle = OpenService(scmHandle, serviceName, ServiceAccessRight.QueryConfig);
                if (serviceHandle == UIntPtr.Zero)
                {
                    throw new ApplicationException("Couldn't find service: " + serviceName);
                }
                try
                {
                    SERVICE_CONFIG result = new SERVICE_CONFIG();
                    // Starting the size at 0 makes the first query fail on purpose and report the
                    // needed byte count, which is why its return value is ignored.
                    uint bufferLength = 0;

                    // Retrieve bufferLength
                    QueryServiceConfig(serviceHandle, IntPtr.Zero, 0, ref bufferLength);

                    // The buffer must hold the fixed structure plus the strings it points to, so
                    // its size comes from the query rather than from the size of SERVICE_CONFIG.
                    IntPtr buffer = Marshal.AllocHGlobal((int)bufferLength);
                    try
                    {
                        // Retrieve config buffer
                        if (!QueryServiceConfig(serviceHandle, buffer, bufferLength, ref bufferLength))
                        {
                            throw new ApplicationException("Couldn't query config: " + serviceName);
                        }

                        // Get structure
                        Marshal.PtrToStructure(buffer, result);

                        // PtrToStructure has already copied the LPWStr fields into managed
                        // strings, so result stays valid after the finally block frees the buffer.
                        return result;
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(buffer);
                    }
                }
                finally
                {
                    CloseServiceHandle(serviceHandle);
                }
            }
            finally
            {
                CloseServiceHandle(scmHandle);
            }
        }

        /// <summary>
        /// Looks the service up by exact, case-sensitive name in a fresh enumeration of every
        /// service on each call. On a miss it returns false, but the out item is still a new empty
        /// DormeTor rather than null.
        /// </summary>
        public bool TryGetService(string serviceName, out DormeTor service)
        {
            service = new DormeTor();
            var winService = ServiceController.GetServices().FirstOrDefault(x => x.ServiceName == serviceName);
            if (winService == null)
            {
                return false;
            }

            service.ServiceName = winService.ServiceName;
            service.DisplayName = winService.DisplayName;
            // Numeric cast: OzServiceControllerStatus must keep the same values as
            // ServiceControllerStatus.
            service.Status = (OzServiceControllerStatus)winService.Status;

            return true;
        }

        /// <summary>
        /// Unlike the Try methods, this does not catch: if the Service Control Manager cannot be
        /// opened, the exception reaches the caller.
        /// </summary>
        public bool IsInstalled(DormeTor service)
        {
            return IsInstalled(service.ServiceName);
        }

        /// <summary>
        /// Needs only Connect and QueryStatus rights. Any failure to open the service, including
        /// refused access, reads as not installed.
        /// </summary>
        private static bool IsInstalled(string serviceName)
        {
            var scmHandle = OpenSCManager(ScmAccessRight.Connect);
            try
            {
                var serviceHandle = OpenService(scmHandle, serviceName, ServiceAccessRight.QueryStatus);
                if (serviceHandle == UIntPtr.Zero)
                {
                    return false;
                }

                CloseServiceHandle(serviceHandle);
                return true;
            }
            finally
            {
                CloseServiceHandle(scmHandle);
            }
        }

        /// <summary>
        /// While the list is still being loaded, items are passed straight to the base. After
        /// loading, adding an item first installs a real service, and only a successful install
        /// lets the base handling run, so a failed install leaves the base unaware of the item.
        /// </summary>
        protected override void CallOnItemAdded(DormeTorWithStartStop item)
        {
            if (!_isManagerInitialized)
            {
                base.CallOnItemAdded(item);
                return;
            }

            if (!TryInstall(item))
            {
                return;
            }

            OzLogger.Log(M.LogSource, LogLevel.Trace, "Windows Service installed: " + item.Name);
            base.CallOnItemAdded(item);
        }

        /// <summary>
        /// After loading, the reconfiguration runs as a background job, and the base update,
        /// together with any event it raises, happens later on that job only if TryUpdate succeeds.
        /// The caller returns before the service is stopped and changed.
        /// </summary>
        protected override void CallOnItemUpdated(DormeTorWithStartStop item, bool raiseEvent = true)
        {
            if (!_isManagerInitialized)
            {
                base.CallOnItemUpdated(item, raiseEvent);
                return;
            }

            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("DormeTorManager/CallOnItemUpdated", () =>
            {
                if (!TryUpdate(item))
                {
                    return;
                }

                OzLogger.Log(M.LogSource, LogLevel.Trace, "Windows Service updated: " + item.Name);
                base.CallOnItemUpdated(item, raiseEvent);
            });
        }

        /// <summary>
        /// Works like the update hook: uninstall runs in the background, and the base delete
        /// happens only on success. If UninstallServiceOnDelete returns false, TryUninstall still
        /// succeeds, so the item leaves the list while the Windows service stays installed.
        /// </summary>
        protected override void CallOnItemDeleted(DormeTorWithStartStop item, bool raiseEvent = true)
        {
            if (!_isManagerInitialized)
            {
                base.CallOnItemDeleted(item, raiseEvent);
                return;
            }

            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("DormeTorManager/CallOnItemDeleted", () =>
            {
                if (!TryUninstall(item))
                {
                    return;
                }

                OzLogger.Log(M.LogSource, LogLevel.Trace, "Windows Service uninstalled: " + item.Name);
                base.CallOnItemDeleted(item, raiseEvent);
            });
        }

        /// <summary>
        /// Passing null for the machine and the database opens the local default database. The
        /// helper throws on a zero handle, so callers always get a handle they must close.
        /// </summary>
        private static UIntPtr OpenSCManager(ScmAccessRight rights)
        {
            var scmHandle = OpenSCManager(null, null, rights);

            if (scmHandle == UIntPtr.Zero)
            {
                throw new ApplicationException("Couldn't connect to Service Control Manager");
            }

            return scmHandle;
        }

        #region Install

        /// <summary>
        /// Installs under the item's Name and passes its start mode as the native start type.
        /// Failures, including an existing service of that name, are logged and return false.
        /// </summary>
        public bool TryInstall(DormeTor service)
        {
            try {
                Install(service.Name, service.DisplayName, (ServiceStartType)service.StartMode, service.BinaryPath);
                return true;
            }
            catch (Exception ex)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, ex.Message);

                return false;
            }
        }

        /// <summary>
        /// Uses ServiceName to decide between reconfiguring and creating. The update path stops a
        /// running service before changing it.
        /// </summary>
        public bool TryInstallOrUpdateService(DormeTor service)
        {
            try
            {
                if (IsInstalled(service))
                {
                    UpdateService(service.ServiceName, service.DisplayName, (ServiceStartType)service.StartMode, service.BinaryPath);
                    return true;
                }
                Install(service.ServiceName, service.DisplayName, (ServiceStartType)service.StartMode, service.BinaryPath);
                return true;
            }
            catch (Exception ex)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Checks for an existing service first, so a second install of the same name throws
        /// instead of creating a duplicate. The new service runs in its own process, has no
        /// dependencies, and gets null for its account and password.
        /// </summary>
        private static void Install(string serviceName, string displayName, ServiceStartType startType, string binaryPath)
        {
            var scmHandle = OpenSCManager(ScmAccessRight.CreateService);
            try
            {
                var serviceHandle = OpenService(scmHandle, serviceName, ServiceAccessRight.QueryStatus);
                if (serviceHandle != UIntPtr.Zero)
                {
                    CloseServiceHandle(serviceHandle);
                    throw new ApplicationException("Service already installed: " + serviceName);
                }

                // The service handle is opened with all access only to confirm creation; it is
                // closed right away.
                serviceHandle = CreateService(scmHandle, serviceName, displayName, ServiceAccessRight.AllAccess, ServiceType.Win32OwnProcess,
                    startType, ServiceErrorControl.Normal, binaryPath, null, UIntPtr.Zero, null, null, null);

                if (serviceHandle == UIntPtr.Zero)
                {
                    throw new ApplicationException("Failed to install service: " + serviceName);
                }
                CloseServiceHandle(serviceHandle);
            }
            finally
            {
                CloseServiceHandle(scmHandle);
            }
        }

        /// <summary>
        /// Takes the first snapshot of system services before any item exists, so GetServices has
        /// data when the singleton calls InitDefaultValues.
        /// </summary>
        public DormeTorManagerBase()
        {
            _systemServices = new Dictionary<string, ServiceController>();
            UpdateSystemServiceList();

            initLock = new object();
        }
        #endregion

        /// <summary>
        /// Order Services based on name, ozeki first, then by display name
        /// </summary>
        public override OzQuery<DormeTorWithStartStop> Select()
        {
            // OrderByDescending on a bool puts true first. Items whose Name contains that text, in
            // any letter case, come before all others, and each group is sorted by DisplayName.
            // Names such as "Abc" and "XOzekiY" sort as XOzekiY, then Abc.
            return base
                .Select()
                .OrderByDescending(x => x.Name.ToLower().Contains("ozeki"))
                .ThenBy(x => x.DisplayName);
        }

        /// <summary>
        /// Clearing the flag first makes the item hooks only forward to the base. Any notifications
        /// raised while the list is cleared and reloaded therefore do not install or uninstall real
        /// services. Passing true also re-reads the system list.
        /// </summary>
        public override void RefreshItems()
        {
            _isManagerInitialized = false;
            base.Clear();
            this.InitDefaultValues(true);
        }

        /// <summary>
        /// Builds new items from the current snapshot under its lock, so a concurrent
        /// UpdateSystemServiceList cannot change the dictionary during the loop. Only the name,
        /// display name and status are filled; the start mode and binary path stay unset.
        /// </summary>
        public List<DormeTorWithStartStop> GetServices()
        {
            lock (_systemServices)
            {
                var services = new List<DormeTorWithStartStop>();
                foreach (var windowsService in _systemServices.Values)
                {
                    var item = new DormeTorWithStartStop()
                    {
                        ServiceName = windowsService.ServiceName,
                        DisplayName = windowsService.DisplayName,
                        Status = (OzServiceControllerStatus)windowsService.Status
                    };

                    services.Add(item);
                }

                return services;
            }
        }

        /// <summary>
        /// Gates whether the item hooks act on the operating system; it is set true only at the end
        /// of InitDefaultValues.
        /// </summary>
        bool _isManagerInitialized = false;
        /// <summary>
        /// Snapshot of system services keyed by ServiceName. The dictionary object itself is the
        /// lock for reading and refreshing it.
        /// </summary>
        Dictionary<string, ServiceController> _systemServices;

        readonly object initLock;

        /// <summary>
        /// Adds each snapshot service that has no item with the same Name yet, then marks the
        /// manager as loaded. Because the flag is still false while these adds run, they only go to
        /// the base and install nothing. The lock keeps two concurrent calls from interleaving
        /// their refresh and adds.
        /// </summary>
        public void InitDefaultValues(bool update = false)
        {
            lock (initLock)
            {
                if (update)
                {
                    UpdateSystemServiceList();
                }

                var services = GetServices();

                foreach (var svc in services)
                {
                    if (this.Select().Where(x => x != null && x.Name == svc.Name).First() == null)
                    {
                        base.Add(svc);
                    }
                }

                _isManagerInitialized = true;
            }
        }

        /// <summary>
        /// Replaces the whole snapshot with a new enumeration. Dictionary.Add throws if a service
        /// name repeats, which would leave the snapshot partly filled.
        /// </summary>
        private void UpdateSystemServiceList()
        {
            lock (_systemServices)
            {
                _systemServices.Clear();

                foreach (ServiceController service in ServiceController.GetServices())
                {
                    _systemServices.Add(service.ServiceName, service);
                }
            }
        }

        /// <summary>
        /// Starts the service named by the item's Name and waits until it runs. Failure or timeout
        /// is logged and returns false.
        /// </summary>
        public bool TryStart(DormeTor service)
        {
            try
            {
                StartService(service.Name);
                return true;
            }
            catch (Exception ex)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Opens the service with only QueryStatus and Start rights, which is enough for starting
        /// it and polling its state.
        /// </summary>
        private static void StartService(string serviceName)
        {
            var scmHandle = OpenSCManager(ScmAccessRight.Connect);
            try
            {
                var serviceHandle = OpenService(scmHandle, serviceName, ServiceAccessRight.QueryStatus | ServiceAccessRight.Start);
                if (serviceHandle == UIntPtr.Zero)
                {
                    throw new ApplicationException("Couldn't find service: " + serviceName);
                }
                try
                {
                    StartService(serviceHandle, serviceName);
                }
                finally
                {
                    CloseServiceHandle(serviceHandle);
                }
            }
            finally
            {
                CloseServiceHandle(scmHandle);
            }
        }

        /// <summary>
        /// The native start result is not checked; success is judged only by the state that
        /// follows. A service that is already running makes the wait return true at once.
        /// </summary>
        private static void StartService(UIntPtr service, string serviceName)
        {
            StartService(service, 0, 0);
            if (!WaitForServiceStatus(service, ServiceState.StartPending, ServiceState.Running))
            {
                throw new ApplicationException("Couldn't start service: " + serviceName);
            }
        }

        /// <summary>
        /// Any failure, including a missing service, is logged and reported as Stopped, so callers
        /// cannot tell a stopped service from one that could not be read.
        /// </summary>
        public OzServiceControllerStatus GetServiceStatus(DormeTor service)
        {
            try
            {
                return (OzServiceControllerStatus)GetServiceStatus(service.Name);
            }
            catch (Exception ex)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, ex.Message);
                return OzServiceControllerStatus.Stopped;
            }
        }

        /// <summary>
        /// Returns the native state, which the public overload casts numerically to
        /// OzServiceControllerStatus.
        /// </summary>
        private static ServiceState GetServiceStatus(string serviceName)
        {
            var scmHandle = OpenSCManager(ScmAccessRight.Connect);
            try
            {
                var serviceHandle = OpenService(scmHandle, serviceName, ServiceAccessRight.QueryStatus);
                if (serviceHandle == UIntPtr.Zero)
                {
                    throw new ApplicationException("Couldn't find service: " + serviceName);
                }
                try
                {
                    var status = GetServiceStatus(serviceHandle, serviceName);
                    return status.dwCurrentState;
                }
                finally
                {
                    CloseServiceHandle(serviceHandle);
                }
            }
            finally
            {
                CloseServiceHandle(scmHandle);
            }
        }

        /// <summary>
        /// The native call fills the passed SERVICE_STATUS object; a false result becomes an
        /// ApplicationException.
        /// </summary>
        private static SERVICE_STATUS GetServiceStatus(UIntPtr service, string serviceName)
        {
            SERVICE_STATUS status = new SERVICE_STATUS();
            if (!QueryServiceStatus(service, status))
            {
                throw new ApplicationException("Failed to query service status: " + serviceName);
            }
            return status;
        }

        /// <summary>
        /// Polls the service until it leaves the pending state waitStatus, then reports whether it
        /// reached desiredStatus. Waiting ends early when a status query fails, or when the
        /// checkpoint has not increased for longer than the wait hint the service reports.
        /// </summary>
        private static bool WaitForServiceStatus(UIntPtr service, ServiceState waitStatus, ServiceState desiredStatus)
        {
            SERVICE_STATUS status = new SERVICE_STATUS();

            // The result of this first query is not checked. If it fails, the state stays 0, the
            // loop never runs and the method returns false.
            QueryServiceStatus(service, status);
            if (status.dwCurrentState == desiredStatus) return true;

            int dwStartTickCount = Environment.TickCount;
            int dwOldCheckPoint = status.dwCheckPoint;

            while (status.dwCurrentState == waitStatus)
            {
                // Do not wait longer than the wait hint. A good interval is 
                // one tenth the wait hint, but no less than 1 second and no 
                // more than 10 seconds. 

                int dwWaitTime = status.dwWaitHint / 10;

                // The pause is one tenth of the wait hint, limited to 1 to 10 seconds. A hint of
                // 30000 ms gives 3000 ms; 5000 gives 500, raised to 1000; 200000 gives 20000,
                // lowered to 10000.
                if (dwWaitTime < 1000) dwWaitTime = 1000;
                else if (dwWaitTime > 10000) dwWaitTime = 10000;

                Thread.Sleep(dwWaitTime);

                // Check the status again. 

                if (!QueryServiceStatus(service, status)) break;

                // A rising checkpoint restarts the no-progress timer, so a slow service that keeps
                // reporting progress may wait far longer than one wait hint in total.
                if (status.dwCheckPoint > dwOldCheckPoint)
                {
                    // The service is making progress.
                    dwStartTickCount = Environment.TickCount;
                    dwOldCheckPoint = status.dwCheckPoint;
                }
                else
                {
                    // TickCount differences are compared as ints, so the check still works when
                    // TickCount wraps past its maximum.
                    if (Environment.TickCount - dwStartTickCount > status.dwWaitHint)
                    {
                        // No progress made within the wait hint
                        break;
                    }
                }
            }
            // A service that leaves the pending state for some other state, such as Stopped after
            // a failed start, returns false here.
            return (status.dwCurrentState == desiredStatus);
        }

        /// <summary>
        /// Stops the service named by the item's Name and waits until it stops. Failure or timeout
        /// is logged and returns false.
        /// </summary>
        public bool TryStop(DormeTor service)
        {
            try
            {
            StopService(service.Name);
                return true;
            }
            catch (Exception ex)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, ex.Message);
                return false;
            }
        }

        private static void StopService(string serviceName)
        {
            var scmHandle = OpenSCManager(ScmAccessRight.Connect);
            try
            {
                var serviceHandle = OpenService(scmHandle, serviceName, ServiceAccessRight.QueryStatus | ServiceAccessRight.Stop);
                if (serviceHandle == UIntPtr.Zero)
                {
                    throw new ApplicationException("Couldn't find service: " + serviceName);
                }
                try
                {
                    StopService(serviceHandle, serviceName);
                }
                finally
                {
                    CloseServiceHandle(serviceHandle);
                }
            }
            finally
            {
                CloseServiceHandle(scmHandle);
            }
        }

        /// <summary>
        /// The stop request's result is ignored, and success comes from the wait alone. A service
        /// that is already stopped passes at once, which lets the update and uninstall paths call
        /// this on any service.
        /// </summary>
        private static void StopService(UIntPtr service, string serviceName)
        {
            SERVICE_STATUS status = new SERVICE_STATUS();
            ControlService(service, ServiceControl.Stop, status);
            if (!WaitForServiceStatus(service, ServiceState.StopPending, ServiceState.Stopped))
            {
                throw new ApplicationException("Couldn't stop service: " + serviceName);
            }
        }

        /// <summary>
        /// Returning false skips the Windows-side removal while deletion of the item still goes
        /// ahead.
        /// </summary>
        protected virtual bool UninstallServiceOnDelete()
        {
            return true;
        }

        /// <summary>
        /// Uses the item's Name. When UninstallServiceOnDelete returns false, this returns true
        /// without touching the service.
        /// </summary>
        public bool TryUninstall(DormeTor service)
        {
            try {
                Uninstall(service.Name);
                return true;
            }
            catch (Exception ex) {
                OzLogger.Log(M.LogSource, LogLevel.Error, ex.Message);

                return false;
            }
        }

        /// <summary>
        /// Stops the service before deleting it. If it cannot be brought to Stopped, deletion is
        /// not attempted and the exception carries the stop failure.
        /// </summary>
        private void Uninstall(string serviceName)
        {
            if (!UninstallServiceOnDelete())
            {
                return;
            }
            var scmHandle = OpenSCManager(ScmAccessRight.AllAccess);
            try
            {
                var serviceHandle = OpenService(scmHandle, serviceName, ServiceAccessRight.AllAccess);
                if (serviceHandle == UIntPtr.Zero)
                {
                    throw new ApplicationException("Couldn't find service: " + serviceName);
                }
                try
                {
                    StopService(serviceHandle, serviceName);
                    if (!DeleteService(serviceHandle))
                    {
                        throw new ApplicationException("Couldn't delete service: " + serviceName);
                    }
                }
                finally
                {
                    CloseServiceHandle(serviceHandle);
                }
            }
            finally
            {
                CloseServiceHandle(scmHandle);
            }
        }

        /// <summary>
        /// Pushes the item's display name, start mode and binary path to the existing service named
        /// by ServiceName. The service is left stopped afterward, even if it was running.
        /// </summary>
        public bool TryUpdate(DormeTor service)
        {
            try
            {
                UpdateService(service.ServiceName, service.DisplayName, (ServiceStartType)service.StartMode, service.BinaryPath);
                return true;
            }
            catch (Exception ex)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Always stops the service before changing it, and does not restart it afterward. A failed
        /// stop throws before any setting is changed.
        /// </summary>
        private static void UpdateService(string serviceName, string displayName, ServiceStartType startType, string fileName)
        {
            var scmHandle = OpenSCManager(ScmAccessRight.AllAccess);
            try
            {
                var serviceHandle = OpenService(scmHandle, serviceName, ServiceAccessRight.AllAccess);
                if (serviceHandle == UIntPtr.Zero)
                {
                    throw new ApplicationException("Couldn't find service: " + serviceName);
                }
                try
                {
                    StopService(serviceHandle, serviceName);

                    // The null strings and zero tag pointer leave the load order group, tag,
                    // dependencies, account and password as they are; only type, start type, error
                    // control, binary path and display name are set.
                    if (!ChangeServiceConfig(
                        serviceHandle,
                        ServiceType.Win32OwnProcess,
                        startType,
                        ServiceErrorControl.Normal,
                        fileName,
                        null,
                        UIntPtr.Zero,
                        null,
                        null,
                        null,
                        displayName))
                    {
                        throw new ApplicationException("Couldn't update service: " + serviceName);
                    }
                }
                finally
                {
                    CloseServiceHandle(serviceHandle);
                }
            }
            finally
            {
                CloseServiceHandle(scmHandle);
            }
        }

        #region SERVICE_CONFIG
        /// <summary>
        /// Sequential managed mirror of the native configuration record. It is a class because
        /// PtrToStructure(IntPtr, object) can only fill a reference type, and the LPWStr fields
        /// make the marshaller copy each string out of the native buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class SERVICE_CONFIG
        {
            [MarshalAs(UnmanagedType.U4)]
            public ServiceType dwServiceType;
            [MarshalAs(UnmanagedType.U4)]
            public ServiceStartType dwStartType;
            [MarshalAs(UnmanagedType.U4)]
            public ServiceErrorControl dwErrorControl;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpBinaryPathName = null;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpLoadOrderGroup = null;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwTagId = 0;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpDependencies = null;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpServiceStartName = null;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpDisplayName = null;
        }
        #endregion

        #region SERVICE_STATUS
        /// <summary>
        /// A class rather than a struct, so native calls receive a pointer to it and write their
        /// results into the same object the caller then reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class SERVICE_STATUS
        {
            public Int32 dwServiceType = 0;
            public ServiceState dwCurrentState = 0;
            public Int32 dwControlsAccepted = 0;
            public Int32 dwWin32ExitCode = 0;
            public Int32 dwServiceSpecificExitCode = 0;
            public Int32 dwCheckPoint = 0;
            public Int32 dwWaitHint = 0;
        }

        #endregion

        #region P/Invoke


        // OpenSCManager 
        [Flags]
        private enum ScmAccessRight
        {
            Connect = 0x0001,
            CreateService = 0x0002,
            EnumerateService = 0x0004,
            Lock = 0x0008,
            QueryLockStatus = 0x0010,
            ModifyBootConfig = 0x0020,
            StandardRightsRequired = 0xF0000,
            AllAccess = (StandardRightsRequired | Connect | CreateService |
                         EnumerateService | Lock | QueryLockStatus | ModifyBootConfig)
        }

        #region DllImport

        /// <summary>
        /// CharSet.Auto means Unicode on Windows, which matches the W entry points named here.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", CharSet = CharSet.Auto)]
        private static extern UIntPtr OpenSCManager(string lpMachineName, string lpDatabaseName, ScmAccessRight dwDesiredAccess);


        // OpenService 
        [Flags]
        private enum ServiceAccessRight
        {
            QueryConfig = 0x00001,
            ChangeConfig = 0x00002,
            QueryStatus = 0x00004,
            EnumerateDependents = 0x00008,
            Start = 0x00010,
            Stop = 0x00020,
            PauseContinue = 0x00040,
            Interrogate = 0x00080,
            UserDefinedControl = 0x00100,

            StandardRightsRequired = 0xF0000,
            AllAccess = (StandardRightsRequired | QueryConfig | ChangeConfig | QueryStatus | EnumerateDependents | Start | Stop |
                         PauseContinue | Interrogate | UserDefinedControl)
        }

        [DllImport("advapi32.dll", EntryPoint = "OpenServiceW", CharSet = CharSet.Auto)]
        private static extern UIntPtr OpenService(UIntPtr hSCManager, string lpServiceName, ServiceAccessRight dwDesiredAccess);


        // CreateService 
        private enum ServiceStartType
        {
            BootStart = 0x00000000,
            SystemStart = 0x00000001,
            AutoStart = 0x00000002,
            DemandStart = 0x00000003,
            Disabled = 0x00000004
        }

        private enum ServiceErrorControl
        {
            Ignore = 0x00000000,
            Normal = 0x00000001,
            Severe = 0x00000002,
            Critical = 0x00000003
        }

        [DllImport("advapi32.dll", EntryPoint = "CreateServiceW", CharSet = CharSet.Auto)]
        private static extern UIntPtr CreateService(
            UIntPtr hSCManager, string lpServiceName, string lpDisplayName,
            ServiceAccessRight dwDesiredAccess, ServiceType dwServiceType, ServiceStartType dwStartType,
            ServiceErrorControl dwErrorControl, string lpBinaryPathName, string lpLoadOrderGroup,
            UIntPtr lpdwTagId, string lpDependencies, string lpServiceStartName, string lpPassword);


        // ChangeServiceConfig
        [DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfigW", CharSet = CharSet.Auto)]
        private static extern bool ChangeServiceConfig(
            UIntPtr hService, ServiceType dwServiceType, ServiceStartType dwStartType,
            ServiceErrorControl dwErrorControl, string lpBinaryPathName, string lpLoadOrderGroup,
            UIntPtr lpdwTagId, string lpDependencies, string lpServiceStartName, string lpPassword, string lpDisplayName);


        // CloseServiceHandle 
        [DllImport("advapi32.dll", EntryPoint = "CloseServiceHandle")]
        private static extern bool CloseServiceHandle(UIntPtr hSCObject);


        // QueryServiceStatus 
        [DllImport("advapi32.dll", EntryPoint = "QueryServiceStatus")]
        private static extern bool QueryServiceStatus(UIntPtr hService, SERVICE_STATUS lpServiceStatus);

        // QueryServiceConfig 
        [DllImport("advapi32.dll", EntryPoint = "QueryServiceConfigW")]
        private static extern bool QueryServiceConfig(UIntPtr hService, IntPtr lpServiceConfig, uint cbBufSize, ref uint pcbBytesNeeded);


        // StartService 
        [DllImport("advapi32.dll", EntryPoint = "StartServiceW")]
        private static extern bool StartService(UIntPtr hService, int dwNumServiceArgs, int lpServiceArgVectors);

        /// <summary>
        /// Values match the native service states; GetServiceStatus casts them numerically to
        /// OzServiceControllerStatus, which must keep the same values.
        /// </summary>
        private enum ServiceState
        {
            Stopped = 0x00000001,
            StartPending = 0x00000002,
            StopPending = 0x00000003,
            Running = 0x00000004,
            ContinuePending = 0x00000005,
            PausePending = 0x00000006,
            Paused = 0x00000007
        }

        private enum ServiceType
        {
            KernerDriver = 0x00000001,
            FileSystemDriver = 0x00000002,
            Adapter = 0x00000004,
            RecognizerDriver = 0x00000008,

            Win32OwnProcess = 0x00000010,
            Win32ShareProcess = 0x00000020,

            UserOwnProcess = 0x00000050, //// Added to support GUI as a windows service
            UserShareProcess = 0x00000060, //// Added to support GUI as a windows service

            InteractiveProcess = 0x00000100
        }


        // ControlService 
        private enum ServiceControl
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

        [DllImport("advapi32.dll", EntryPoint = "ControlService")]
        private static extern bool ControlService(UIntPtr hService, ServiceControl dwControl, SERVICE_STATUS lpServiceStatus);


        // DeleteService 
        [DllImport("advapi32.dll", EntryPoint = "DeleteService")]
        private static extern bool DeleteService(UIntPtr hService);

        #endregion
        #endregion
    }
}
