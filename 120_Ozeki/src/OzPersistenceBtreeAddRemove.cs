/*
 * Makes inserts and deletes asynchronous. Insert only queues the item by ID and returns success,
 * and RemoveFromDisk queues the key. A named singleton job on the background disk thread writes or
 * deletes one entry of each kind per run and reschedules itself while work remains. Updates bypass
 * the queues and save synchronously.
 */
using System;
using System.Collections.Generic;
using CSharpTest.Net.Collections;

namespace Ozeki
{
	/// <summary>
	/// A sample for a file based persistence, which uses a key-value store mechanism to store and index the entities.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class OzPersistenceBtreeAddRemove<T>: OzPersistenceBtree<T>
		where T : OzManagedItem, new()
	{
		private readonly object _sync = new object();

		public OzPersistenceBtreeAddRemove(OzItemManager<T> manager)
			: base(manager)
		{
		}

		protected override void Init()
		{
			DiskJobs = new BTreeDictionary<string, T>();
			DeleteJobs = new Queue<string>();
            base.Init();
		}

		BTreeDictionary<string, T> DiskJobs;

        public int AddJobCount;      // Number of items in _diskjob
		public int AddedToDisk;
        
        public int DeleteJobCount;
        public int DeletedFromJobList;  // Number of items which was removed from _diskjob
		public int DeletedFromDisk;

		Queue<string> DeleteJobs;

		void requestDiskJob()
		{
			OzFeatureBackground.Instance.BackgroundThreadDisk.RunJobSyncSingleTon("OzPersistenceBtreeAddRemove/RequestSave", requestDiskJobNow);
		}

		void requestDiskJobNow()
		{
			// The non-short-circuit | makes both steps run on every pass; with || a pending save
			// would skip the delete step on that pass.
			if (requestSaveNow() | requestDeleteNow())
			{
				requestDiskJob();
			}
		}
				
		protected override bool Insert(Object item, out string errorMessage)
		{
			T manageditem = (T)item;

			lock(DiskJobs)
			{
				AddJobCount++;
				DiskJobs.Add(manageditem.ID, manageditem);
			}
			
			requestDiskJob();

			errorMessage = null;

			return true;
		}
				
		bool requestSaveNow()
		{	
			T item = default(T);
			string errorMessage;

			lock (DiskJobs)
			{
				if(DiskJobs.Count == 0)
				{
					return false;
				}

				// A B-tree keeps its keys sorted, so queued items are written in ID order rather
				// than in insertion order.
				var keyValuePair = DiskJobs.First();
				item = keyValuePair.Value;
				DiskJobs.Remove(keyValuePair.Key);
				AddJobCount--;
			}

			if(item == null)
			{
				return false;
			}
			
			AddedToDisk++;
			SaveSyncedNow(item, out errorMessage);

			// Returning true only when more saves are queued tells requestDiskJobNow whether to
			// schedule another run.
			lock (DiskJobs)
			{
				if (DiskJobs.Count == 0)
				{
					return false;
				}
			}

			return true;
		}

		protected override void RemoveFromDisk(string key)
		{
			lock (DiskJobs)
			{
				T item;

				// An item still waiting to be written has never reached disk, so dropping it from
				// the queue is enough and no delete job is needed.
				if (DiskJobs.TryGetValue(key, out item))
				{
					DiskJobs.Remove(key);
					AddJobCount--;
					DeletedFromJobList++;
					
					return;
				}
			}

			lock(DeleteJobs)
			{
				DeleteJobCount++;
				DeleteJobs.Enqueue(key);
			}
					
			requestDiskJob();
		}

		bool requestDeleteNow()
		{
			String key;
			lock(DeleteJobs)
			{
				if(DeleteJobs.Count == 0)
				{
					return false;
				}

				key = DeleteJobs.Dequeue();
				if (key == null)
				{
					return false;
				}
				DeleteJobCount--;
			}

			base.RemoveFromDisk(key);
			DeletedFromDisk++;
			
			return true;
		}

		protected override bool Update(object item, out string errorMessage)
		{
			return SaveSynced(item, out errorMessage);
		}
    }
}
