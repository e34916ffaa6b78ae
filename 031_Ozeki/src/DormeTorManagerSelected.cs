/*
 * Keeps one lazily created, file-persisted list of selected DormeTor services. The constructor
 * registers it as the default manager, loads saved items, copies each item's status from
 * DormeTorManager's service list, and schedules RefreshServiceStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Ozeki {
	public class DormeTorManagerSelected : OzItemManager<DormeTor> {
		private static readonly object _sync = new object();

		private static DormeTorManagerSelected _instance;
		public static DormeTorManagerSelected Instance {
			get {
				if (_instance == null) {
					lock (_sync) {
						// The second null check inside the lock stops two threads that both passed
						// the first check from each creating an instance.
						if (_instance == null) {
							_instance = new DormeTorManagerSelected();
						}
					}
				}
				return _instance;
			}
		}

		private DormeTorManagerSelected()
			: base() {

			// Registers this manager as the default for DormeTor before loading saved
			// items.
			OzDefaultItemManagerList.SetDefaultItemManager(typeof(DormeTor), this, true);

			var config = new OzPersistenceFileConfig("Services", "Service");
			MakePersistent(config);

			if (Count > 0) {
				var items = DormeTorManager.Instance.GetServices();
				var selected = Select().Query();

				// Each saved item is matched by name against the current service list.
				foreach (var item in selected) {
					UpdateService(item, items);
				}
			}

			OzFeatureBackground.Instance.BackgroundThreadCPUSync.Schedule(
				"DormeTorManagerSelected/Constructor",
				RefreshServiceStatus,
				TimeSpan.FromSeconds(10)
			);
		}

		private void RefreshServiceStatus() {

			if (Count == 0)
				return;

			var items = Select().Query();
			foreach (var item in items) {
				if (item != null) {
					// Status comes from DormeTorManager per item; null entries are skipped.
					item.Status = DormeTorManager.Instance.GetServiceStatus(item);
				}
			}
		}

		public override void RefreshItems() {
			RefreshServiceStatus();
		}

		private void UpdateService(DormeTor service, List<DormeTorWithStartStop> items) {
			string name = service.Name;
			var item = items.FirstOrDefault(x => x.Name == name);

			// With no same-named service, the item keeps its old status and UpdateItem is not
			// called.
			if (item == null)
				return;

			service.Status = item.Status;
			UpdateItem(service);
		}

		public override OzQuery<DormeTor> Select() {
			// Ordering descending by a boolean puts names containing "ozeki" in any case first;
			// ties sort by DisplayName.
			return base.Select()
				.OrderByDescending(x => x.Name.ToLower().Contains("ozeki"))
				.ThenBy(x => x.DisplayName);
		}
	}
}
