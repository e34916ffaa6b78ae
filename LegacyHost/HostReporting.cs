using System.Collections;
using System.IO;
using CyneTra;
using ozDatabase;
using ozReportingAPI;

namespace LegacyHost
{
    /// <summary>
    /// The host's side of the reporting API: what a reporting plug-in calls back. Forms and the
    /// log work as for applications; the host settings it asks for are the SQL log database and
    /// the date format.
    /// </summary>
    public class HostReporting : HostApplication, IReporting
    {
        private readonly Hashtable parameters = new Hashtable();

        public HostReporting(string instanceId) : base(instanceId)
        {
            parameters["dateFormat"] = "yyyy-MM-dd HH:mm:ss";
        }

        /// <summary>
        /// The database the server logs its messages into (tables inbox and outbox).
        /// </summary>
        public void SetReportDatabase(string connectionType, string connectionString, OzLogger logger)
        {
            parameters["reportDBConn"] = new ozSQL(ozSQL.getConnectionType(connectionType), connectionString, logger, new object());
        }

        // reporting plug-ins append their file names to it
        string IReporting.GetConfigDir()
        {
            return GetConfigDir() + Path.DirectorySeparatorChar;
        }

        public object GetParameter(string name)
        {
            return parameters[name];
        }

        public void RegisterMenuItem(OzReportingEventsImpl module, string menuItemName, bool mainMenu)
        {
            RegisterMenuItem(menuItemName, true, true);
        }

        public string Tr(OzReportingEventsImpl module, string text)
        {
            return text;
        }
    }
}
