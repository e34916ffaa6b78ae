using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Text;
using CyneTra;
using ozAddressbookAPI;
using ozApplicationAPI;
using ozConnectionAPI;
using ozReportingAPI;

namespace LegacyHost
{
    /// <summary>
    /// Loads a driver, an application, a reporting or an address-book plug-in of the Legacy
    /// assembly by class name and does the host's part:
    ///   LegacyHost.exe driver renreTia.Main key=value ... [--send recipient text] [--wait seconds]
    ///   LegacyHost.exe app ozAppForwarder.Main [--menu item key=value ...] [--receive sender recipient text] ... [--wait seconds]
    ///   LegacyHost.exe report seltaNex.Main [--db type connectionstring] [--menu item key=value ...] [--event kind sender recipient text] ... [--wait seconds]
    ///   LegacyHost.exe addressbook zennoZa.Main key=value ... [--add name mobile] [--group name keyword greeting leavekeyword bye] [--receive sender recipient text] [--lookup address] [--resolve name] ... [--wait seconds]
    /// key=value pairs are the module's configuration: a driver's or address book's settings, or
    /// the form an application or reporting plug-in gets posted through its menu item; an
    /// application's menu item without them is shown after the messages. An
    /// application or reporting plug-in runs for --wait seconds after the messages or events; a
    /// driver waits for a reply to each message it sent, or without --send listens for --wait
    /// seconds. Plug-ins and applications run in the host's own folder, as in the server they
    /// were written for (141 takes OzUtilASP.dll from there); what they write with a relative
    /// path lands there, not where the host was started.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || Array.IndexOf(new[] { "driver", "app", "report", "addressbook" }, args[0]) < 0)
            {
                Console.WriteLine("usage: LegacyHost.exe driver <Class> key=value ... [--send <recipient> <text>] [--wait <seconds>]");
                Console.WriteLine("       LegacyHost.exe app <Class> [--menu <item> key=value ...] [--receive <sender> <recipient> <text>] ... [--wait <seconds>]");
                Console.WriteLine("       LegacyHost.exe report <Class> [--db <type> <connectionstring>] [--menu <item> key=value ...] [--event received|accepted|network|handset|failed <sender> <recipient> <text>] ... [--wait <seconds>]");
                Console.WriteLine("       LegacyHost.exe addressbook <Class> key=value ... [--add <name> <mobile>] [--group <name> <keyword> <greeting> <leavekeyword> <bye>] [--receive <sender> <recipient> <text>] [--lookup <address>] [--resolve <name>] ... [--wait <seconds>]");
                return 2;
            }
            ozHashtable settings = new ozHashtable();
            List<string[]> sends = new List<string[]>();
            List<string[]> steps = new List<string[]>();
            string[] db = null;
            int wait = 10;
            bool waitGiven = false;
            string menu = "";
            for (int i = 2; i < args.Length; i++)
            {
                if (args[i] == "--send" && i + 2 < args.Length)
                    sends.Add(new[] { args[++i], args[++i] });
                else if (args[i] == "--receive" && i + 3 < args.Length)
                    steps.Add(new[] { "receive", args[++i], args[++i], args[++i] });
                else if (args[i] == "--event" && i + 4 < args.Length)
                    steps.Add(new[] { args[++i], args[++i], args[++i], args[++i] });
                else if (args[i] == "--add" && i + 2 < args.Length)
                    steps.Add(new[] { "add", args[++i], args[++i] });
                else if (args[i] == "--group" && i + 5 < args.Length)
                    steps.Add(new[] { "group", args[++i], args[++i], args[++i], args[++i], args[++i] });
                else if ((args[i] == "--lookup" || args[i] == "--resolve") && i + 1 < args.Length)
                    steps.Add(new[] { args[i].Substring(2), args[++i] });
                else if (args[i] == "--db" && i + 2 < args.Length)
                    db = new[] { args[++i], args[++i] };
                else if (args[i] == "--menu" && i + 1 < args.Length)
                    menu = args[++i];
                else if (args[i] == "--wait" && i + 1 < args.Length)
                {
                    wait = int.Parse(args[++i]);
                    waitGiven = true;
                }
                else if (args[i].Contains("="))
                    settings[args[i].Substring(0, args[i].IndexOf('='))] = args[i].Substring(args[i].IndexOf('=') + 1);
            }
            object module = CreateModule(args[1]);
            if (args[0] == "driver")
                return RunDriver((IConnectionEvents)module, args[1], settings, sends, wait) ? 0 : 1;
            if (args[0] == "report")
                return RunReporting((OzReportingEventsImpl)module, new HostReporting(args[1]), db, menu, settings, steps, waitGiven ? wait : 0) ? 0 : 1;
            if (args[0] == "addressbook")
                return RunAddressbook((IAddressbookEvents)module, args[1], settings, steps, waitGiven ? wait : 2) ? 0 : 1;
            return RunApp((OzApplicationEventsImpl)module, new HostApplication(args[1]), menu, settings, steps.FindAll(s => s[0] == "receive"), waitGiven ? wait : 0) ? 0 : 1;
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
                // incoming messages that follow: a reply to each sent message, or all within the wait
                host.WaitForMessage(submitted.Count > 0 ? 2000 : waitSeconds * 1000, submitted.Count > 0 ? submitted.Count : int.MaxValue);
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
        /// Initializes and enables the application, posts its form, hands it the received
        /// messages and keeps it running for the given time; prints what it answers and sends.
        /// True when the application accepted every message.
        /// </summary>
        public static bool RunApp(OzApplicationEventsImpl app, HostApplication host, string menu, ozHashtable settings, List<string[]> receives, int waitSeconds)
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            app.DoAssemblyLoaded(typeof(OzApplicationEventsImpl).Assembly.Location);
            app.DoInit(host);
            Print("APPLICATION " + app.OnGetDescription().ServiceName);
            if (settings.Count > 0)
            {
                Form form = app.OnMenuItemClick(settings, menu) as Form;
                if (form != null)
                    HostApplication.FillForm(form, settings);
                app.OnFormPost(settings, menu);
            }
            app.OnEnable();
            bool ok = true;
            foreach (string[] receive in receives)
            {
                OzApplicationSMS sms = new OzApplicationSMS(receive[1], receive[2], receive[3])
                {
                    MessageId = Guid.NewGuid().ToString("N").Substring(0, 12),
                    OperatorNames = "LegacyHost"
                };
                Print("DELIVER TO APP " + sms.MessageId + " from " + sms.Sender + " to " + sms.Receiver + ": " + sms.MessageData);
                OzApplicationSMS response;
                bool accepted = app.OnMessageReceviedSendResponse(sms, out response);
                Print("APP " + (accepted ? "accepted" : "did not accept") + " the message");
                if (accepted && response != null)
                    host.SendMessage(response);
                ok &= accepted;
            }
            if (waitSeconds > 0)
            {
                Print("RUNNING " + waitSeconds + " s");
                Thread.Sleep(waitSeconds * 1000);
            }
            if (menu.Length > 0 && settings.Count == 0)
                host.ShowPage(menu, app.OnMenuItemClick(settings, menu));
            app.OnDisable();
            app.OnShutdown();
            return ok;
        }

        /// <summary>
        /// Initializes the reporting plug-in, opens or posts its menu item (a form gets the
        /// key=value pairs, a page is printed), reports the message events to it and keeps it
        /// running for the given time (a sound it plays on an event plays on after the event).
        /// </summary>
        public static bool RunReporting(OzReportingEventsImpl module, HostReporting host, string[] db, string menu, ozHashtable settings, List<string[]> events, int waitSeconds = 0)
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            OzLogger logger = CreateLogger(host.InstanceId);
            try
            {
                if (db != null)
                    host.SetReportDatabase(db[0], db[1], logger);
                module.DoInit(host);
                Print("REPORTING " + module.GetInstanceName());
                if (menu.Length > 0)
                {
                    object page = module.OnMenuItemClick(settings, menu);
                    if (page is Form)
                    {
                        HostApplication.FillForm((Form)page, settings);
                        module.OnFormPost(settings, menu);
                        Print("FORM POSTED " + menu);
                    }
                    else
                        host.ShowPage(menu, page);
                }
                foreach (string[] e in events)
                {
                    OzReportingSms sms = new OzReportingSms
                    {
                        MessageId = Guid.NewGuid().ToString("N").Substring(0, 12),
                        Sender = e[1],
                        Receiver = e[2],
                        MessageData = e[3],
                        OperatorNames = "LegacyHost"
                    };
                    Print("EVENT " + e[0] + " " + sms.MessageId + " from " + sms.Sender + " to " + sms.Receiver + ": " + sms.MessageData);
                    switch (e[0])
                    {
                        case "received": module.OnEnvelopeReceived(sms); break;
                        case "accepted": module.OnEnvelopeAcceptedForDelivery(sms); break;
                        case "network": module.OnEnvelopeDeliveredToNetwork(sms); break;
                        case "handset": module.OnEnvelopeDeliveredToHandset(sms); break;
                        case "failed": module.OnEnvelopeDeliveryFailed(sms, "delivery failed"); break;
                        default:
                            Print("UNKNOWN EVENT " + e[0]);
                            return false;
                    }
                }
                if (waitSeconds > 0)
                {
                    Print("RUNNING " + waitSeconds + " s");
                    Thread.Sleep(waitSeconds * 1000);
                }
                module.OnShutdown();
                return true;
            }
            finally
            {
                logger.StopAndWait();
            }
        }

        /// <summary>
        /// Configures and connects the address book, gives it time to load, then adds contacts
        /// and groups, hands it incoming messages and looks up addresses in the order given, and
        /// prints what it holds. True when every change succeeded.
        /// </summary>
        public static bool RunAddressbook(IAddressbookEvents book, string instanceId, ozHashtable settings, List<string[]> steps, int waitSeconds)
        {
            string dir = Path.Combine(Path.GetTempPath(), "LegacyHost", instanceId);
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            OzLogger logger = CreateLogger(instanceId);
            try
            {
                book.DoInit(logger, dir);
                book.OnConfigure(settings);
                bool connected = book.OnConnect() == ConnState.Connected;
                Print("ADDRESSBOOK " + book.AddressbookName + " " + (connected ? "connected" : "not connected"));
                if (!connected)
                    return false;
                Thread.Sleep(waitSeconds * 1000);
                bool ok = true;
                foreach (string[] s in steps)
                {
                    string error;
                    ContactResult result = ContactResult.Successful;
                    switch (s[0])
                    {
                        case "add":
                            result = book.CreateContact(new ozContact(s[1], s[2]));
                            Print("CREATE CONTACT " + s[1] + ": " + (result == ContactResult.Successful ? "ok" : "failed"));
                            break;
                        case "group":
                            result = book.CreateGroup(new ozContactGroup(s[1]) { Subscribekeyword = s[2], Greetingmessage = s[3], Unsubscribekeyword = s[4], Byemessage = s[5], Allowsubscription = true });
                            Print("CREATE GROUP " + s[1] + ": " + (result == ContactResult.Successful ? "ok" : "failed"));
                            break;
                        case "receive":
                            Print("INCOMING from " + s[1] + ": " + s[3] + " -> reply: " + book.ProcessIncoming(s[1], s[3], "SMS:TEXT"));
                            break;
                        case "lookup":
                            Print("LOOKUP " + s[1] + ": " + book.LookupName(s[1]));
                            break;
                        case "resolve":
                            Print("RESOLVE " + s[1] + ": " + book.ResolveAddr(s[1], "SMS:TEXT", out error) + error);
                            break;
                    }
                    ok &= result == ContactResult.Successful;
                }
                foreach (ozContact c in book.Contacts)
                    Print("CONTACT " + c.Id + " " + c.Name + " " + c.MobileStr);
                foreach (ozContactGroup g in book.Groups)
                    Print("GROUP " + g.Id + " " + g.Name + ": " + string.Join(", ", g.Contacts.ConvertAll(c => c.Name)));
                book.OnDisconnect();
                book.OnShutdown();
                return ok;
            }
            finally
            {
                logger.StopAndWait();
            }
        }
    }
}
