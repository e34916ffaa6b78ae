/*
 * Keeps the persisted list of services the cluster manages, along with their cached status.
 * Additions go through MasterAdd, which enforces the license's service count. Select orders the
 * list for every caller, including the starter class. Statuses are copied from
 * OzSynchronizedServiceManagerAll once in the constructor, then by a scheduled background refresh
 * and on RefreshItems. The singleton constructor also registers the instance as the default
 * manager for DormeTor items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki;
using Ozeki.Gui;
using FenreRa.Services.FenreRa.Cluster.MyComputer;
namespace Ozeki
{
    public class OzSynchronizedServiceManagerSelected : OzItemManager<DormeTorWithStartStop>
    {
        private static readonly object _sync = new object();
        private static OzSynchronizedServiceManagerSelected _instance;
        public override OzQuery<DormeTorWithStartStop> Select()
        {
            // Sorting a bool in descending order puts true first, so services whose lowercased
            // Name contains the marker text come ahead of all others, and each group is then
            // ordered by DisplayName.
            return
                base.Select()
                    .OrderByDescending(x => x.Name.ToLower().Contains("ozeki"))
                    .ThenBy(x => x.DisplayName);
        }
        public override bool MasterAdd(DormeTorWithStartStop item, OzUpdateEventType eventMode, out string errorMessage)
        {
            // With a limit of 10, a Count of 9 gives 10 < 10, which is false, and the add goes
            // ahead; a Count of 10 gives 10 < 11, so the add is refused and the message is logged.
            if (OzClusterServiceLimitInspector.MaxServiceCount < Count + 1)
            {
                errorMessage =
                    "Cluster license limitations do not allow you to add more" +
                    " services. Please purchase a higher capacity license.";
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, errorMessage);
                return false;
            }
            return base.MasterAdd(item, eventMode, out errorMessage);
        }
        private void updateServiceStatuses()
        {
            if (Count == 0)
            {
                return;
            }
            var latesServices = OzSynchronizedServiceManagerAll.Instance.GetServices();
            foreach (var service in Select().Query())
            {
                UpdateServiceStatus(service, latesServices);
            }
        }
        private void UpdateServiceStatus(DormeTorWithStartStop service, List<DormeTorWithStartStop> items)
        {
            var name = service.Name;
            // Matching is by exact, case-sensitive Name; a service that is no longer in the fresh
            // list keeps its old Status.
            var item = items.FirstOrDefault(x => x.Name == name);
            if (item == null)
            {
                return;
            }
            service.Status = item.Status;
            // UpdateItem is called here, whereas RefreshServiceStatus only sets Status on the
            // item.
            UpdateItem(service);
        }
        private void scheduleRefresh()
        {
            // Runs RefreshServiceStatus on the synchronous CPU background thread with a ten-second
            // TimeSpan.
            OzFeatureBackground.Instance.BackgroundThreadCPUSync.Schedule(
                "OzSynchronizedServiceManagerSelected/scheduleRefresh",
                RefreshServiceStatus,
                TimeSpan.FromSeconds(10),
                false);
        }
        private void RefreshServiceStatus()
        {
            if (Count == 0)
            {
                return;
            }
            foreach (var service in Select().Query())
            {
                if (service == null)
                {
                    continue;
                }
                // Asks for each service's status one at a time instead of fetching the full list,
                // as updateServiceStatuses does.
                service.Status = OzSynchronizedServiceManagerAll.Instance.GetServiceStatus(service);
            }
        }
        public override void RefreshItems()
        {
            RefreshServiceStatus();
        }
        public static OzSynchronizedServiceManagerSelected Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzSynchronizedServiceManagerSelected();
                        }
                    }
                }
                return _instance;
            }
        }
        private OzSynchronizedServiceManagerSelected()
        {
            // Registers this manager as the default item manager for DormeTor.
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(DormeTor), this, true);
            // Persistence is set up before the status update and refresh start, so both work on
            // the items the manager holds after this call.
            MakePersistent("AppData", "Cluster", "ClusterServices", "Srv_");
            updateServiceStatuses();
            scheduleRefresh();
        }
    }
}
