/*
 * Sits between a driver and the code that tests it. Connect, Disconnect and Submit call into the
 * driver, and the driver calls back with received messages, delivery reports, submit outcomes, and
 * requests to poll, disconnect or reconnect. Received messages and reports are added under the
 * list's own lock, which then wakes every waiter, so WaitForMessage and WaitForReport can block
 * with a timeout until the item arrives. Submit maps any id the driver gives a message back to the
 * host's id, so a report naming either one matches. The constructor fixes the settings the driver
 * reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CyneTra;
using ozConnectionAPI;

namespace LegacyHost
{
    /// <summary>
    /// The host's side of the connection API: what a driver calls back. Events are printed and
    /// kept so the caller can wait for them.
    /// </summary>
    public class HostConnection : IConnection
    {
        private readonly IConnectionEvents driver;
        /// <summary>
        /// The OnPoll callbacks of this timer run on thread-pool threads.
        /// </summary>
        private Timer pollTimer;

        /// <summary>
        /// Received and Reports also serve as monitors: writers add and call PulseAll under the
        /// list's lock, and waiters call Monitor.Wait on it. The aliases map is also guarded by the
        /// Reports lock.
        /// </summary>
        public readonly List<OzConnectionSMS> Received = new List<OzConnectionSMS>();
        public readonly List<OzConnectionDeliveryReport> Reports = new List<OzConnectionDeliveryReport>();
        private readonly List<string> sentIds = new List<string>();
        // the ids a driver gives a message (its operator's id, a callback id) -> the host's id
        private readonly Dictionary<string, string> aliases = new Dictionary<string, string>();

        public HostConnection(IConnectionEvents driver, string instanceId, OzLogger logger)
        {
            this.driver = driver;
            InstanceId = instanceId;
            // This is the same folder HostApplication uses for the same instance id.
            InstanceDir = Path.Combine(Path.GetTempPath(), "LegacyHost", instanceId);
            Directory.CreateDirectory(InstanceDir);
            Logwriter = logger;
            SubmitTimeout = 30;
            WindowSize = 1;
            ConnectRetry = 3;
            DeliveryReportRequest = true;
        }

        public int DrvConnectionState { get; set; }

        /// <summary>
        /// Connects the driver and keeps its state.
        /// </summary>
        public bool Connect()
        {
            DrvConnectionState = driver.OnConnect();
            Program.Print("CONNECT " + (ConnectionStateConnnected() ? "connected" : "not connected"));
            return ConnectionStateConnnected();
        }

        public void Disconnect()
        {
            // Polling stops first, so no new poll is started while the driver disconnects.
            StopPolling();
            driver.OnDisconnect();
            DrvConnectionState = OzConnectionEventsImpl.CONNSTATE_NOTCONNECTED;
            Program.Print("DISCONNECTED");
        }

        public int Submit(OzConnectionSMS sms)
        {
            int errorCode = 0;
            string errorMessage = "";
            // The id is taken before OnSubmit because the driver may change sms.MessageId. For
            // example, host id "h1" renamed to "op-7" maps "op-7" to "h1", so a report for "op-7"
            // satisfies WaitForReport("h1").
            string id = sms.MessageId;
            lock (sentIds)
                sentIds.Add(id);
            int result = driver.OnSubmit(sms, ref errorCode, ref errorMessage);
            // This is locked on Reports because HostId reads aliases while WaitForReport holds
            // that lock.
            lock (Reports)
            {
                foreach (string alias in new[] { sms.MessageId, sms.CallbackId })
                    if (!string.IsNullOrEmpty(alias) && alias != id)
                        aliases[alias] = id;
            }
            // Result codes 0 to 3 are printed by name, and any other code as its number.
            string[] names = { "accepted", "rejected", "wait for result", "aborted" };
            Program.Print("SUBMIT " + sms.MessageId + " to " + sms.Receiver + ": " + (result >= 0 && result < names.Length ? names[result] : result.ToString())
                + (errorMessage.Length > 0 ? " (" + errorCode + " " + errorMessage + ")" : ""));
            return result;
        }

        /// <summary>
        /// Waits until a delivery report for the message arrives; null after the timeout. A report
        /// may name the message by the host's id or by an id the driver gave it at submit.
        /// </summary>
        public OzConnectionDeliveryReport WaitForReport(string messageId, int timeoutMs)
        {
            // The deadline is fixed once, and the remaining time is recomputed after each wake, so
            // pulses for other reports do not stretch the wait. A report that arrived before the
            // call is found at once.
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            lock (Reports)
            {
                while (true)
                {
                    // Both sides go through HostId, so either form of the id matches, and the
                    // first matching report wins.
                    OzConnectionDeliveryReport found = Reports.Find(r => HostId(r.ReferenceMessageId) == HostId(messageId));
                    int left = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (found != null || left <= 0)
                        return found;
                    // Wait releases the lock so that DeliveryReportReceived can add a report.
                    Monitor.Wait(Reports, left);
                }
            }
        }

        private string HostId(string messageId)
        {
            string id;
            // A null or unknown id maps to itself.
            return messageId != null && aliases.TryGetValue(messageId, out id) ? id : messageId;
        }

        /// <summary>
        /// Waits until the given number of incoming messages arrived; the last one, or null after
        /// the timeout.
        /// </summary>
        public OzConnectionSMS WaitForMessage(int timeoutMs, int count = 1)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            lock (Received)
            {
                // count is the total received so far, not new arrivals, so asking for 2 after two
                // messages have arrived returns at once. The result is the latest message, which
                // may come after the count-th.
                while (Received.Count < count)
                {
                    int left = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (left <= 0)
                        return null;
                    Monitor.Wait(Received, left);
                }
                return Received[Received.Count - 1];
            }
        }

        // ---- IConnection: called by the driver ----

        public void MessageReceived(OzConnectionSMS sms)
        {
            Program.Print("MESSAGE RECEIVED from " + sms.Sender + " to " + sms.Receiver + " (" + sms.MessageType + "): " + sms.MessageData);
            lock (Received)
            {
                Received.Add(sms);
                // Every waiter wakes and checks its own condition again.
                Monitor.PulseAll(Received);
            }
        }

        public void DeliveryReportReceived(OzConnectionDeliveryReport report)
        {
            Program.Print("DELIVERY REPORT for " + report.ReferenceMessageId + ": " + (int)report.StatusCode + " (" + report.StatusString + ") " + report.StatusMessage);
            lock (Reports)
            {
                Reports.Add(report);
                Monitor.PulseAll(Reports);
            }
        }

        public void OnSubmitAccepted(OzConnectionSMS sms)
        {
            Program.Print("SUBMIT ACCEPTED " + sms.MessageId);
        }

        public void OnSubmitRejected(OzConnectionSMS sms)
        {
            Program.Print("SUBMIT REJECTED " + sms.MessageId + " " + sms.ErrorMessage);
        }

        public void StartPolling(int seconds)
        {
            StopPolling();
            // For 10 seconds the first poll comes after 10 000 ms and then one every 10 000 ms.
            // StopPolling first disposes any earlier timer.
            pollTimer = new Timer(s => driver.OnPoll(), null, seconds * 1000, seconds * 1000);
        }

        public void StopPolling()
        {
            if (pollTimer != null)
                pollTimer.Dispose();
            pollTimer = null;
        }

        public void RequestDisconnection()
        {
            Program.Print("DRIVER ASKS TO DISCONNECT");
            // This runs on the thread pool, so Disconnect, which calls the driver, does not run
            // inside the driver's own callback.
            ThreadPool.QueueUserWorkItem(s => Disconnect());
        }

        public void ConnectionBrokenRequestReconnect()
        {
            Program.Print("CONNECTION BROKEN, RECONNECTING");
            // StopPolling is not called here, so a running poll timer keeps firing across the
            // reconnect.
            ThreadPool.QueueUserWorkItem(s => { driver.OnDisconnect(); Connect(); });
        }

        public void RegisterMenuItem(string menuItemName, bool mainMenu, bool quickMenu)
        {
        }

        public void UnRegisterMenuItem(string menuItemName)
        {
        }

        public void RegisterRoutingAddressType(string prefix)
        {
        }

        public OzLogger Logwriter { get; private set; }

        public bool ConnectionStateConnnected()
        {
            return DrvConnectionState == OzConnectionEventsImpl.CONNSTATE_CONNECTED;
        }

        public string ProductName => "LegacyHost";
        public string ProductVersion => "1.0";
        public string ProductUrl => "";
        public string ComputerId => Environment.MachineName;

        public string Encrypt(string text)
        {
            return OzCypher.Encrypt(text, false);
        }

        public string Decrypt(string encodedText)
        {
            return OzCypher.Decrypt(encodedText, false);
        }

        public bool CanLogMsgs => true;
        public bool CanLogComm => true;

        public string InstanceId { get; private set; }
        public string InstanceDir { get; private set; }
        public string ExeDir => CyneTraWindows.OzExeDir();
        public string NiceName => InstanceId;
        public int SubmitTimeoutAct => SubmitTimeout;
        public int SubmitTimeout { get; set; }
        public int WindowSize { get; set; }
        public int ConnectRetry { get; set; }
        public bool DeliveryReportRequest { get; set; }
        public string PhoneNum => "";

        public IEnumerable<string> SentMessageId
        {
            // Returns a copy taken under the lock, so callers can enumerate it while Submit adds.
            get { lock (sentIds) return sentIds.ToArray(); }
        }

        /// <summary>
        /// This is true exactly while a poll timer exists.
        /// </summary>
        public bool PollingEnabled => pollTimer != null;
    }
}
