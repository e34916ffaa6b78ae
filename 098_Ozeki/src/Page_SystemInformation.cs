/*
 * System page whose constructor sets its ID, hands the building of its entries to a background CPU
 * job and returns at once. The job adds the entries and then refreshes the page. Thread and
 * item-manager entries are added only when diagnostics are enabled. Dispose releases the
 * environment entry the page keeps a reference to, then the base page.
 */
namespace Ozeki
{
    public class Page_SystemInformation : Page_SystemInformation_Base
    {
        public const string SystemID = "System";

        public OzGPC_Environment_Details_Icon EnvironmentDetails { get; set; }

        public Page_SystemInformation()
        {
            ID = SystemID;
            
            // The page comes back from the constructor empty; its entries appear only after the
            // job has run.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync(
                nameof(Page_SystemInformation) + "/Construct",
                () =>
                {
                    // EnvironmentDetails stays null until this has run, which Dispose allows for.
                    LoadInformation();

                    Refresh();

                    return;
                });

            return;
        }

        private void LoadInformation()
        {
            EnvironmentDetails = new OzGPC_Environment_Details_Icon();
            AddPerformanceEntry(EnvironmentDetails, true);

            var usedPortsIcon = new OzGPC_UsedPorts_Icon();
            AddPerformanceEntry(usedPortsIcon, true);

            var tcpLinksIcon = new OzGPC_TCPLinks();
            AddPerformanceEntry(tcpLinksIcon, true);

            // Read once while the page is built, so changing the flag later neither adds nor
            // removes these entries.
            if (OzFeatureMyComputer.EnableDiagnostics == true)
            {
                var threadSpyIcon = new OzGPC_Threads_Icon();
                AddPerformanceEntry(threadSpyIcon, true);

                var itemManagersIcon = new OzGPC_ItemManagers_Icon();
                AddPerformanceEntry(itemManagersIcon, true);
            }

            var scheduledEventsIcon = new OzGPC_ScheduledEvents_Icon();
            AddPerformanceEntry(scheduledEventsIcon, true);

            var httpSessionsIcon = new OzGPC_HttpSessions_Icon();
            AddPerformanceEntry(httpSessionsIcon, true);

            var loadedAssemblies = new OzGPC_LoadedAssemblies_Icon();
            AddPerformanceEntry(loadedAssemblies, true);

            return;
        }

        public override void Dispose()
        {
            if (IsDisposed == true)
            {
                return;
            }

            if (EnvironmentDetails != null)
            {
                EnvironmentDetails.Dispose();
                // Nulled so the page no longer holds the entry when base.Dispose runs.
                EnvironmentDetails = null;
            }

            base.Dispose();

            return;
        }
    }
}
