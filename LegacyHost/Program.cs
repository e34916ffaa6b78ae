using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using CyneTra;
using ozApplicationAPI;
using ozConnectionAPI;

namespace LegacyHost
{
    /// <summary>
    /// Loads a driver or an application of the Legacy assembly by class name and does the host's
    /// part:
    ///   LegacyHost.exe driver renreTia.Main key=value ... [--send recipient text] [--wait seconds]
    ///   LegacyHost.exe app ozAppForwarder.Main [--menu item key=value ...] --receive sender recipient text
    /// key=value pairs are the module's configuration: a driver's settings, or the form an
    /// application gets posted through its menu item.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || (args[0] != "driver" && args[0] != "app"))
            {
                Console.WriteLine("usage: LegacyHost.exe driver <Class> key=value ... [--send <recipient> <text>] [--wait <seconds>]");
                Console.WriteLine("       LegacyHost.exe app <Class> [--menu <item> key=value ...] --receive <sender> <recipient> <text>");
                return 2;
            }
            ozHashtable settings = new ozHashtable();
            List<string[]> sends = new List<string[]>();
            string[] receive = null;
            int wait = 10;
            string menu = "";
            for (int i = 2; i < args.Length; i++)
            {
                if (args[i] == "--send" && i + 2 < args.Length)
                    sends.Add(new[] { args[++i], args[++i] });
                else if (args[i] == "--receive" && i + 3 < args.Length)
                    receive = new[] { args[++i], args[++i], args[++i] };
                else if (args[i] == "--menu" && i + 1 < args.Length)
                    menu = args[++i];
                else if (args[i] == "--wait" && i + 1 < args.Length)
                    wait = int.Parse(args[++i]);
                else if (args[i].Contains("="))
                    settings[args[i].Substring(0, args[i].IndexOf('='))] = args[i].Substring(args[i].IndexOf('=') + 1);
            }
            object module = CreateModule(args[1]);
            if (args[0] == "driver")
                return RunDriver((IConnectionEvents)module, args[1], settings, sends, wait) ? 0 : 1;
            return RunApp((OzApplicationEventsImpl)module, args[1], menu, settings, receive) ? 0 : 1;
        }

        public static void Print(string text)
        {
            Console.WriteLine("[host] " + text);
        }

        /// <summary>
        /// Creates the module class, looked up by its full name in the Legacy assembly.
        /// </summary>
        public static object CreateModule(string className)
        {
            Assembly legacy = typeof(OzConnectionEventsImpl).Assembly;
            Type type = legacy.GetType(className, true);
            object module = Activator.CreateInstance(type);
            Print("LOADED " + type.FullName + " from " + legacy.Location);
            return module;
        }

        public static OzLogger CreateLogger(string instanceId)
        {
            OzLogger logger = new OzLogger("LegacyHost", "1.0", instanceId);
            ozHashtable logSettings = new ozHashtable();
            logSettings["LogDirectory"] = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "LegacyHost", instanceId, "Logs");
            logger.LogToConsole = true;
            logger.Init(logSettings);
            logger.Start();
            return logger;
        }

        /// <summary>
        /// Configures and connects the driver, submits the messages, waits for their delivery
        /// reports (and incoming messages) and disconnects. True when every message got a report.
        /// </summary>
        public static bool RunDriver(IConnectionEvents driver, string instanceId, ozHashtable settings, List<string[]> sends, int waitSeconds)
        {
            OzLogger logger = CreateLogger(instanceId);
            HostConnection host = new HostConnection(driver, instanceId, logger);
            bool ok = true;
            try
            {
                driver.DoAssemblyLoaded(typeof(OzConnectionEventsImpl).Assembly.Location);
                driver.DoInit(host);
                StringBuilder errors = new StringBuilder();
                driver.OnConfigure(settings, errors);
                if (errors.Length > 0)
                    Print("CONFIGURATION ERRORS " + errors);
                Print("DRIVER " + driver.OnGetDescription().ServiceProviderConnectionName + " - " + driver.OnGetNiceName());
                driver.OnStart();
                if (!host.Connect())
                    return false;
                List<OzConnectionSMS> submitted = new List<OzConnectionSMS>();
                foreach (string[] send in sends)
                {
                    OzConnectionSMS sms = new OzConnectionSMS
                    {
                        MessageId = Guid.NewGuid().ToString("N").Substring(0, 12),
                        MessageType = "SMS:TEXT",
                        Encoded = false,
                        Sender = "",
                        Receiver = send[0],
                        MessageData = send[1]
                    };
                    int result = host.Submit(sms);
                    if (result == OzConnectionEventsImpl.SUBMIT_ACCEPTED || result == OzConnectionEventsImpl.SUBMIT_WAITFORRESULT)
                        submitted.Add(sms);
                    else
                        ok = false;
                }
                foreach (OzConnectionSMS sms in submitted)
                {
                    if (host.WaitForReport(sms.MessageId, waitSeconds * 1000) == null)
                    {
                        Print("NO DELIVERY REPORT for " + sms.MessageId);
                        ok = false;
                    }
                }
                // incoming messages that follow
                host.WaitForMessage(submitted.Count > 0 ? 2000 : waitSeconds * 1000);
                host.Disconnect();
                driver.OnShutdown();
                return ok;
            }
            finally
            {
                logger.StopAndWait();
            }
        }

        /// <summary>
        /// Initializes and enables the application and hands it the received message; prints
        /// what it answers and sends. True when the application accepted the message.
        /// </summary>
        public static bool RunApp(OzApplicationEventsImpl app, string instanceId, string menu, ozHashtable settings, string[] receive)
        {
            HostApplication host = new HostApplication(instanceId);
            app.DoAssemblyLoaded(typeof(OzApplicationEventsImpl).Assembly.Location);
            app.DoInit(host);
            Print("APPLICATION " + app.OnGetDescription().ServiceName);
            if (settings.Count > 0)
                app.OnFormPost(settings, menu);
            app.OnEnable();
            bool ok = true;
            if (receive != null)
            {
                OzApplicationSMS sms = new OzApplicationSMS(receive[0], receive[1], receive[2])
                {
                    MessageId = Guid.NewGuid().ToString("N").Substring(0, 12),
                    OperatorNames = "LegacyHost"
                };
                Print("DELIVER TO APP " + sms.MessageId + " from " + sms.Sender + " to " + sms.Receiver + ": " + sms.MessageData);
                OzApplicationSMS response;
                ok = app.OnMessageReceviedSendResponse(sms, out response);
                Print("APP " + (ok ? "accepted" : "did not accept") + " the message");
                if (response != null)
                    host.SendMessage(response);
            }
            app.OnDisable();
            app.OnShutdown();
            return ok;
        }
    }
}
