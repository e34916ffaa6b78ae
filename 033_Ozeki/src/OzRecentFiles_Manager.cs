/*
 * Keeps the process-wide, persisted list of recent-file entries and raises OnRecentsChanged after
 * each add, delete-driven removal or rename. The lazily created singleton first attaches its store
 * and prunes entries whose files are gone. It then follows the deletions and renames reported by
 * the feature file manager, so stored paths track the disk. MasterAdd rejects an entry equal to a
 * stored one, meaning the same path and user.
 */
using System;
using System.Linq;
using System.IO;

namespace Ozeki
{
	public class OzRecentFiles_Manager : OzItemManager<OzRecentFileEntry>
	{
		private static readonly object _sync = new object();
		private static OzRecentFiles_Manager _instance;

		public override bool MasterAdd(OzRecentFileEntry item, OzUpdateEventType eventMode, out string errorMessage)
		{
			lock (_sync)
			{
				bool exists = this.Select().Contains(x => x.Equals(item));
				if (exists)
				{
					// A duplicate is reported as failure with this message, and no change event is
					// raised.
					errorMessage = "Item already exists";
					return false;
				}
			}

			bool result = base.MasterAdd(item, eventMode, out errorMessage);
			if (result)
			{
				CallOnRecentsChanged();
			}
			return result;
		}
		private void CleanupEntries()
		{
			base.Remove(x => !File.Exists(x.AbsolutePath));
		}

		private void Instance_OnFileDeleted(object sender, OzFileWatcherEventArgs e)
		{
			// Listeners are notified only when at least one entry was actually removed.
			if (base.Remove(x => x.AbsolutePath == e.FullPath) > 0)
			{
				CallOnRecentsChanged();
			}
		}

		private void Instance_OnFileRenamed(object sender, OzFileWatcherRenamedArgs e)
		{
			OzRecentFileEntry file = this.Select().Where(x => x.AbsolutePath == e.OldFullPath).First();
			if (file == null)
			{
				return;
			}
			// The entry is changed in place and then saved through UpdateItem, so it keeps its
			// identity and CreateDate.
			file.AbsolutePath = e.FullPath;
			UpdateItem(file);
			CallOnRecentsChanged();
		}

		public static OzRecentFiles_Manager Instance
		{
			get
			{
				// Double-checked locking: the outer test skips the lock once the instance exists,
				// and the inner test stops two threads that both passed the outer one from each
				// creating an instance.
				if (OzRecentFiles_Manager._instance == null)
				{
					lock (_sync)
					{
						if (OzRecentFiles_Manager._instance == null)
							OzRecentFiles_Manager._instance = new OzRecentFiles_Manager();
					}
				}

				return OzRecentFiles_Manager._instance;
			}
		}

		private OzRecentFiles_Manager()
		{
			MakePersistent(OzAppFileManager.Instance);
			CleanupEntries();
			OzFeatureFileManager.Instance.OnFileDeleted += Instance_OnFileDeleted;
			OzFeatureFileManager.Instance.OnFileRenamed += Instance_OnFileRenamed;
		}
		protected override void SafeDispose()
		{
			OzFeatureFileManager.Instance.OnFileDeleted -= Instance_OnFileDeleted;
			OzFeatureFileManager.Instance.OnFileRenamed -= Instance_OnFileRenamed;
			base.SafeDispose();
		}

		public event EventHandler<EventArgs> OnRecentsChanged;

		private void CallOnRecentsChanged()
		{
			OnRecentsChanged.Raise(this, EventArgs.Empty);
		}
	}
}
