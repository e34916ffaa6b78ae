/*
 * Keeps a registry of item managers, each with an optional cleanup configuration, and sweeps them
 * on a background thread every ten minutes once Start is called. For each registered manager one
 * strategy is chosen. A manager that implements IOzCleanup cleans itself. Otherwise a non-null
 * config removes items whose age exceeds its ValidityTime. Otherwise items that report themselves
 * invalid are removed. Start must run before Stop, since Stop unschedules the entry that Start
 * stored.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Ozeki
{
	public class OzCleanupManager : OzManagedItem
	{
		private const int ReapeatIntervalInMinutes = 10;
		/// <summary>
		/// Maps each registered manager to its config; a null value means no config, so
		/// validity-based cleanup applies to that manager.
		/// </summary>
		private ConcurrentDictionary<OzItemManager, OzConf_Cleanup> _registeredManagers;
		private OzThreadModule			_cleanupThread;
		#region Instance and factory method
		private static readonly object _sync = new object();
		private static OzCleanupManager _instance;

		/// <summary>
		/// Registering a manager that is already present replaces its config rather than adding a
		/// second entry. A null manager is ignored.
		/// </summary>
		public void RegisterItemManager(OzItemManager manager, OzConf_Cleanup config = null)
		{
			if (manager == null) return;

			if (_registeredManagers.ContainsKey(manager))
			{
				_registeredManagers[manager] = config;
				return;
			}

			_registeredManagers.TryAdd(manager, config);
		}

		public void UnregisterItemManager(OzItemManager manager)
		{
			if (manager == null) return;
			if (_registeredManagers.ContainsKey(manager))
			{
				OzConf_Cleanup output = null;
				_registeredManagers.TryRemove(manager, out output);
			}
		}

		/// <summary>
		/// Each manager is cleaned inside its own try block, so an exception from one manager is
		/// swallowed and the sweep continues with the rest.
		/// </summary>
		private void DoCleanup()
		{
			foreach (var kvp in _registeredManagers)
			{
				try
				{
					var manager = kvp.Key;
					var conf = kvp.Value;
					cleanup(manager, conf);
				}
				catch (Exception)
				{
				}
			}
		}

		private void cleanup(OzItemManager manager, OzConf_Cleanup conf)
		{
			if (manager is IOzCleanup)
			{
				((IOzCleanup) manager).DoCleanup();
				return;
			}

			if (conf != null)
			{
				cleanupUsingConfig(manager, conf);
				return;
			}

			cleanupUsingValidity(manager);
		}

		/// <summary>
		/// Only runs when the manager holds items whose type implements IOzExpiringItem. Example:
		/// with a 7-day ValidityTime, an item created 8 days ago fails the "later than now" test
		/// and is removed. An item whose creation time plus 7 days equals now exactly is also
		/// removed.
		/// </summary>
		private void cleanupUsingConfig(OzItemManager manager, OzConf_Cleanup conf)
		{
			if (manager.Count == 0) return;
			if (!typeof(IOzExpiringItem).IsAssignableFrom(manager.ItemType)) return;
			var validityTime = conf.ValidityTime;

			var removedCount = 0;

			foreach (var item in manager.GetItems())
			{
				var expiringItem = item as IOzExpiringItem;

				var itemExpired = !(expiringItem.CreateDate.Add(validityTime) > OzDateTime.Now);
				if (itemExpired)
				{
					// Removed items are counted so that one summary line is logged per manager,
					// and nothing is logged when no item was removed.
					manager.MasterRemove(item, true, true); removedCount++;
				}
			}

			if (removedCount > 0) OzLogger.Log(M.LogSource, LogLevel.Info, removedCount + " expired items removed from " + manager.QualifiedName); 
		}

		private void cleanupUsingValidity(OzItemManager manager)
		{
			if (manager.Count == 0) return;
			if (!typeof (IOzValidItem).IsAssignableFrom(manager.ItemType)) return;

			var items = manager.GetItems();

			var removedCount = 0;
			foreach (var item in items)
			{
				var validItem = item as IOzValidItem;
				if (validItem == null) return;

				if (!validItem.IsValid())
				{
					manager.MasterRemove(item, true, true); removedCount++;
				}
			}

			if (removedCount > 0) OzLogger.Log(M.LogSource, LogLevel.Info, removedCount + " expired items removed from " + manager.QualifiedName);
		}

		OzHeartBeatEntry _entry;
		/// <summary>
		/// The thread is started before the sweep is scheduled on it; the entry is kept so Stop can
		/// unschedule it.
		/// </summary>
		public void Start()
		{
			_cleanupThread.Start(ThreadPriority.Normal);
			_entry = _cleanupThread.Schedule(
				"OzCleanupManager/Start",
				DoCleanup,
				TimeSpan.FromMinutes(OzCleanupManager.ReapeatIntervalInMinutes),
				false);
		}

		public void Stop()
		{
			_cleanupThread.Unschedule(_entry);
			_cleanupThread.RequestStop();
		}
		
		/// <summary>
		/// Double-checked lock: the unlocked read is the fast path, and the second check inside the
		/// lock stops two racing callers from each creating an instance.
		/// </summary>
		public static OzCleanupManager Instance
		{
			get
			{
				if (_instance != null) return _instance; 
				lock (_sync)
				{
					if (_instance != null) return _instance;
					_instance = new OzCleanupManager();
				}

				return _instance;
			}
		}
		private OzCleanupManager()
		{
			_registeredManagers = new ConcurrentDictionary<OzItemManager, OzConf_Cleanup>();
			_cleanupThread = new OzThreadModule("Cleanup manager");
			// The removal log lines in the cleanup methods write to this same M.LogSource, copied
			// from the background feature.
			M.LogSource = OzFeatureBackground.Instance.LogSource;
		}
		#endregion
	}
}
