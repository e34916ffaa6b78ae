/*
 * Drives the services chosen in OzSynchronizedServiceManagerSelected by starting them, stopping
 * them or changing their startup mode. Each public method returns at once when nothing is
 * selected. Otherwise it walks the selected list in its sorted order and hands each entry to a
 * private helper. The helpers ask OzSynchronizedServiceManagerAll for the live state, skip any
 * service already in the wanted state, and log each outcome at Info on success or at Error on
 * failure. Startup mode changes bypass both managers and go straight to WMI.
 */
using System;
using Ozeki;
namespace Ozeki
{
    public static class DormeTorStarterCluster
    {
        public static OzLogSource LogSource
        {
            get { return OzAppCluster.Instance.LogSource; }
        }
        public static void StartServices()
        {
            // An empty selection logs nothing, so starting with no chosen services leaves no trace
            // in the log.
            if (OzSynchronizedServiceManagerSelected.Instance.Count == 0)
            {
                return;
            }
            foreach (var service in OzSynchronizedServiceManagerSelected.Instance.Select().Query())
            {
                OzLogger.Log(
                    LogSource,
                    LogLevel.Info,
                    "Starting cluster managed service: " + service.DisplayName);
                StartService(service);
            }
        }
        private static void StartService(DormeTor s)
        {
            if (s == null)
            {
                return;
            }
            // Only Running counts as already done; any other status goes on to TryStart.
            if (
                OzSynchronizedServiceManagerAll.Instance.GetServiceStatus(s) ==
                OzServiceControllerStatus.Running)
            {
                OzLogger.Log(
                    LogSource,
                    LogLevel.Info,
                    s.DisplayName + " service is running.");
                return;
            }
            // Unlike StopService, a successful start does not write s.Status; it changes when the
            // selected manager next refreshes its statuses.
            var succeded = OzSynchronizedServiceManagerAll.Instance.TryStart(s);
            var result = succeded ? "success" : "fail";
            OzLogger.Log(
                LogSource,
                succeded ? LogLevel.Info : LogLevel.Error, 
                "Starting of '" + s.DisplayName + "' service is: " + result);
        }
        public static void StopServices()
        {
            if (OzSynchronizedServiceManagerSelected.Instance.Count == 0)
            {
                return;
            }
            OzLogger.Log(
                LogSource,
                LogLevel.Info,
                "Stopping managed services on this computer.");
            foreach (var service in OzSynchronizedServiceManagerSelected.Instance.Select().Query())
            {
                StopService(service);
            }
        }
        private static void StopService(DormeTor s)
        {
            if (s == null)
            {
                return;
            }
            if (
                OzSynchronizedServiceManagerAll.Instance.GetServiceStatus(s) ==
                    OzServiceControllerStatus.Stopped)
            {
                OzLogger.Log(
                    LogSource,
                    LogLevel.Info,
                    s.DisplayName + " service is stopped");
                return;
            }
            var succeded = OzSynchronizedServiceManagerAll.Instance.TryStop(s);
            var result = succeded ? "success" : "fail";
            
            OzLogger.Log(
                LogSource,
                succeded ? LogLevel.Info : LogLevel.Error,
                "Stopping service '" + s.DisplayName + "'. " + result);
            // Stopped is written only on success, which updates the cached Status without waiting
            // for the next refresh; a failed stop leaves it unchanged.
            if (succeded)
            {
                s.Status = OzServiceControllerStatus.Stopped;
            }
        }
        public static void SetStartupTypeForManagedServices(DormeTor_StartupType type)
        {
            if (OzSynchronizedServiceManagerSelected.Instance.Count == 0)
            {
                return;
            }
            // The enum's display name, not its numeric value, is what reaches WMI, so it must be a
            // start mode name that ChangeStartMode accepts.
            var typeName = OzA_NiceTypeName.Get(type);
            foreach (var service in OzSynchronizedServiceManagerSelected.Instance.Select().Query())
            {
                OzLogger.Log(
                    LogSource,
                    LogLevel.Info, 
                    "Configuring startup mode to '" + typeName + "' for service '" + service.DisplayName + "'.");
                SetStartUp(service, typeName);
            }
        }
        private static void SetStartUp(DormeTor service, string startUp)
        {
            if (service == null)
            {
                return;
            }
            // A service missing from the machine is logged and skipped, and the loop in
            // SetStartupTypeForManagedServices carries on with the rest.
            if (!OzSynchronizedServiceManagerAll.Instance.IsInstalled(service))
            {
                OzLogger.Log(
                    LogSource,
                    LogLevel.Error,
                    "The service " + service.Name + " is not installed. Cannot start this service.");
                return;
            }
            // Backslashes are doubled before quotes are escaped, so the backslash added for a
            // quote is not doubled again: the name a'b becomes a\'b, and a\b becomes a\\b.
            var escapedName = (service.Name ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            var entityPath = new System.Management.ManagementPath("Win32_Service.Name='" + escapedName + "'");
            var managementObject = new System.Management.ManagementObject(entityPath);
            // Calls the WMI method on the matching Win32_Service instance with the mode string as
            // its only argument; its return value is not read.
            managementObject.InvokeMethod("ChangeStartMode", new object[] { startUp });
        }
    }
}
