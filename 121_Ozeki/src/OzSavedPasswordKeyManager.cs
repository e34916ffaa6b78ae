/*
 * Keeps a persisted singleton collection of saved password keys. Each key is identified by its
 * client ID and is valid for seven days from creation. Start runs a worker thread and schedules
 * doCheck at a 12-hour interval to remove expired keys. Stop unschedules the entry that Start
 * stored and asks the thread to stop.
 */
using System;
using System.Threading;
using Ozeki.Base;
using Ozeki.Common;

namespace Ozeki {
	internal class OzSavedPasswordKeyManager : OzItemManager<OzSavedPasswordKey> {
		/// <summary>
		/// 12 × 3600 × 1000 = 43,200,000 ms, which is 12 hours.
		/// </summary>
		private const int CLEANUP_PERIOD = 12 * 3600 * 1000; //ms

        private static readonly object _sync = new object();
		private OzThreadModule _schedulerThread;
		private OzHeartBeatEntry _hbEntry;
		private static OzSavedPasswordKeyManager _instance;

		/// <summary>
		/// Created lazily on first access. The second null check inside the lock keeps two threads
		/// from both creating an instance.
		/// </summary>
		public static OzSavedPasswordKeyManager Instance {
			get {
				if (_instance != null)
					return _instance;
				lock (_sync) {
					if (_instance != null)
						return _instance;

					_instance = new OzSavedPasswordKeyManager();
				}
				return _instance;
			}
		}

		public void Start() {
			startScheduler();
		}

		public void Stop() {
			stopScheduler();
		}

		private void startScheduler() {
			_schedulerThread.Start(ThreadPriority.Normal);
			_hbEntry = _schedulerThread.Schedule(nameof(OzSavedPasswordKeyManager) + "/" + nameof(startScheduler), doCheck, TimeSpan.FromMilliseconds(CLEANUP_PERIOD));
		}

		private void stopScheduler() {
			_schedulerThread.Unschedule(_hbEntry);
			_schedulerThread.RequestStop();
		}

		/// <summary>
		/// Removes every key whose ValidUntil is at or before now; an empty collection returns at
		/// once.
		/// </summary>
		private void doCheck() {
			if (Count == 0)
				return;
			DateTime date = OzDateTime.Now;
			foreach (OzSavedPasswordKey item in Select().Query()) {
				if (item.ValidUntil > date)
					continue;
				Remove(item);
			}
		}

		private OzSavedPasswordKeyManager() : base() {
			_schedulerThread = new OzThreadModule(nameof(OzSavedPasswordKeyManager));
			// The thread module is created here, so that Start only needs to start it and schedule
			// the check.
			MakePersistent(new string[] { "P2P", "P2P_PasswordKeys", "pwd_key_" });
		}
	}

	[System.Runtime.Serialization.DataContract(Name = "OzSavedPasswordKey", Namespace = "Ozeki")]
	internal class OzSavedPasswordKey : OzManagedItem {

        /// <summary>
        /// Always mirrors ClientId and ignores assignment, so keys saved for the same client share
        /// one ID.
        /// </summary>
        public override string ID {
			get {
				return ClientId;
			}
			set {
			}
		}

		[System.Runtime.Serialization.DataMember]
		public readonly string ClientId;
		[System.Runtime.Serialization.DataMember]
		public readonly string Key;
		[System.Runtime.Serialization.DataMember]
		public readonly DateTime ValidUntil;

        public OzSavedPasswordKey(string clientId, string key) : base() {
            ClientId = clientId;
            Key = key;
            // The seven-day validity is fixed when the key is created; later, doCheck removes the
            // key once that time has passed.
            ValidUntil = OzDateTime.Now.AddDays(7);
        }

        //this is for serializer.
        public OzSavedPasswordKey() : base() { }
	}
}
