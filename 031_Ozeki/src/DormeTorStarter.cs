/*
 * Starts, stops and changes the startup mode of a service object, logging each outcome to the
 * shared LogSource. Starting and stopping first read the service's current status through the
 * DormeTorManager singleton, and return early with a log entry when the service is already in the
 * target state. SetStartUp goes past the manager and calls the WMI Win32_Service ChangeStartMode
 * method directly, but only once the service is confirmed installed. A subclass exposes itself to
 * a list column drawn as a switch, and an enum lists the startup types.
 */
using System;
using System.Management;
using System.ServiceProcess;


namespace Ozeki
{
    public static class DormeTorStarter
    {
        /// <summary>
        /// Every log call here passes this static field as its source, so callers must set it
        /// first.
        /// </summary>
        public static OzLogSource LogSource;

        private static void StartService(DormeTor s)
        {
            if (s == null) return;
            if (DormeTorManager.Instance.GetServiceStatus(s) == OzServiceControllerStatus.Running)
            {
                OzLogger.Log(LogSource, LogLevel.Information, s.DisplayName + " service is running.");
                return;
            }

            // Only the outcome is logged; unlike StopService, s.Status is left as it was.
            string Success = DormeTorManager.Instance.TryStart(s) ? "success" : "fail";
            OzLogger.Log(LogSource, LogLevel.Information, "Starting of '" + s.DisplayName + "' service is: " + Success);
        }

        private static void StopService(DormeTor s)
        {
            if (s == null) return;
            if (DormeTorManager.Instance.GetServiceStatus(s) == OzServiceControllerStatus.Stopped)
            {
                OzLogger.Log(LogSource, LogLevel.Information, s.DisplayName + " service is stopped");
                return;
            }

            var isSucces = DormeTorManager.Instance.TryStop(s);
            string Success = isSucces ? "success" : "fail";
            OzLogger.Log(LogSource, LogLevel.Information, "Stopping service '" + s.DisplayName + "'. " + Success);
            if (isSucces)
            {
                // A failed stop leaves the cached Status unchanged.
                s.Status = OzServiceControllerStatus.Stopped;
            }
        }


        private static void SetStartUp(DormeTor service, string startUp)
        {
            if (service == null) return;
            if (!DormeTorManager.Instance.IsInstalled(service))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "The service '" + service.Name +
                                                        "' is not installed. Cannot start this service.");
                return;
            }
            // Escapes backslashes and single quotes so the name fits inside the quoted WMI path
            // key; for example, O'Svc becomes O\'Svc. A null name becomes empty.
            string escapedName = (service.Name ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            ManagementObject svc = new ManagementObject(new ManagementPath("Win32_Service.Name='" + escapedName + "'"));
            object[] obj = new object[1];
            // ChangeStartMode takes the mode as its only argument, as a string such as
            // "Automatic", "Manual" or "Disabled".
            obj[0] = startUp;
            svc.InvokeMethod("ChangeStartMode", obj);
        }
    }

    [OzA_Icon("OzGPC_SmartWelcome_Cog.svg")]
    [OzA_NiceTypeName("Windows service", ShortName = "Service")]
    [OzA_Description("Windows service is a computer program that operates in the background.")]
    [OzA_ListHeader("Service", EmptyRowVisible = OzVisibility.Hidden, SelectionCountVisible = OzVisibility.Hidden)]
    [OzA_FormHeader(DescriptionTitle = "Windows service", DescriptionLabel = "Windows service is a computer program that operates in the background.")]
    [System.Runtime.Serialization.DataContract(Name = "DormeTorWithStartSTop", Namespace = "Ozeki")]
    public class DormeTorWithStartStop : DormeTor
    {
        [OzA_List("Stop/Start", Type = typeof(OzGPC_WindowsService_Switch), Order = 500)]
        public DormeTor ServiceStartStop
        {
            // Returns the object itself, so the switch column receives the whole service.
            get { return this; }
        }
    }

    public enum DormeTor_StartupType : byte
    {
        [OzA_NiceTypeName("Automatic")] Automatic = 0,
        [OzA_NiceTypeName("Manual")] Manual = 1,
        [OzA_NiceTypeName("Disabled")] Disabled = 2
    }
}
