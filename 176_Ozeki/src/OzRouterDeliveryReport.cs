using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Matches delivery reports to the messages they report on. A connection registers each
    /// submitted message under the submit reference it got (CreateEntry); a report that arrives
    /// later with that reference is passed to the message's sender as delivered or not delivered
    /// (ProcessDeliveryReport). A final report ends the registration.
    /// </summary>
    public class OzRouterDeliveryReport
    {
        private static readonly OzRouterDeliveryReport _instance = new OzRouterDeliveryReport();
        public static OzRouterDeliveryReport Instance { get { return _instance; } }

        /// <summary>The registrations by submit reference.</summary>
        public static IOzRouterDeliveryReport_DataSet DataSet { get; set; } = new MemoryDataSet();

        public void CreateEntry(OzC connection, OzMessageDeliveryTask task, string submitReference, string preferredReference)
        {
            if (task == null || string.IsNullOrEmpty(submitReference)) return;
            var reg = new OzSubmitRegistration(connection, task, submitReference, preferredReference);
            OzSubmitRegistration inSet;
            string error;
            if (!DataSet.TryAdd(reg, out inSet, out error) && connection != null)
                OzLogger.Log(connection.LogSource, LogLevel.Warning, "Submit reference " + submitReference + " not registered: " + error);
        }

        /// <summary>
        /// Passes the report to the sender of the message registered under its submit reference;
        /// returns false when no message is registered under it.
        /// </summary>
        public bool ProcessDeliveryReport(OzC connection, OzDeliveryReport report)
        {
            if (report == null || string.IsNullOrEmpty(report.SubmitReference)) return false;
            OzSubmitRegistration reg = DataSet.Find(report.SubmitReference);
            if (reg == null)
            {
                if (connection != null)
                    OzLogger.Log(connection.LogSource, LogLevel.Warning, "Delivery report for an unknown submit reference: " + report.SubmitReference);
                return false;
            }
            if (connection != null) report.DeliveryReportReceivedOnConnection = connection.ID;
            report.DeliveredToConnection = reg.Connection == null ? null : reg.Connection.ID;
            if (!string.IsNullOrEmpty(reg.PreferredReference)) report.SubmitReference = reg.PreferredReference;

            if (report.DeliveryStatus != OzDeliveryReport.DeliveryStatusType.Delivered &&
                report.DeliveryStatus != OzDeliveryReport.DeliveryStatusType.NotDelivered)
                return true;
            DataSet.Remove(reg.SubmitReference);

            OzPowerMessaging sender = reg.Task.RoutingResult == null || reg.Task.RoutingResult.From == null ? null : reg.Task.RoutingResult.From.Msg;
            if (sender == null) return true;
            if (report.DeliveryStatus == OzDeliveryReport.DeliveryStatusType.Delivered)
                sender.Delivered(reg.Task.ID, report, reg.Connection, true);
            else
                sender.DeliveryFailed(reg.Task.ID, report, reg.Connection, true);
            return true;
        }

        /// <summary>
        /// The registrations held in memory.
        /// </summary>
        class MemoryDataSet : IOzRouterDeliveryReport_DataSet
        {
            readonly ConcurrentDictionary<string, OzSubmitRegistration> _regs = new ConcurrentDictionary<string, OzSubmitRegistration>();

            public void RegisterForCleanup() { }
            public void StartLoad() { }
            public void WaitForLoadToComplete() { }

            public bool TryAdd(OzSubmitRegistration regToAdd, out OzSubmitRegistration regInDataSet, out string errorMessage)
            {
                regInDataSet = _regs.GetOrAdd(regToAdd.SubmitReference, regToAdd);
                errorMessage = regInDataSet == regToAdd ? null : "a message is already registered under this reference";
                return regInDataSet == regToAdd;
            }

            public OzSubmitRegistration Find(string submitReference)
            {
                OzSubmitRegistration reg;
                return _regs.TryGetValue(submitReference, out reg) ? reg : null;
            }

            public void Remove(string submitReference)
            {
                OzSubmitRegistration reg;
                _regs.TryRemove(submitReference, out reg);
            }

            /// <summary>
            /// One line per registration: submit reference, message ID, connection and time.
            /// </summary>
            public OzGPC GUI()
            {
                var list = new OzGPC_List();
                list.Add(new OzGPC_Label(_regs.Count + " submit references"));
                foreach (var reg in _regs.Values.OrderBy(r => r.CreateDate))
                    list.Add(new OzGPC_Label(reg.SubmitReference + "  " + (reg.Task == null ? "" : reg.Task.ID) + "  " + (reg.Connection == null ? "" : reg.Connection.Name) + "  " + reg.CreateDate.ToString("yyyy-MM-dd HH:mm:ss")));
                return list;
            }
        }
    }
}
