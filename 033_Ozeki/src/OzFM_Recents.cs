/*
 * Shows one user's recent files as a virtual file-manager directory. FM_Refresh reads the shared
 * recent-files manager and keeps this UserID's entries whose files still exist. It compares those
 * paths with the current children, removes the stale file items and adds the new ones. Every
 * change the manager announces triggers FM_Refresh again, and removing a child also deletes its
 * matching manager entries.
 */
using System.Linq;
using System.IO;
using System;

namespace Ozeki
{
	[OzA_NiceTypeName("File Manager Recents directory")]
	public class OzFM_Recents : OzFM_Directory
	{
		public const string FILEMANAGER_RECENTS = "FILEMANAGER_RECENTS";
		public string UserID;


		public override string Name
		{
			get
			{
				return "Recent files";
			}
		}
		public override OzFM_ItemType Type
		{
			get
			{
				return OzFM_ItemType.RecentsDirectory;
			}
		}
		public override string GetIconPath()
		{
			return "Clock_TypeIcon.svg";
		}
		public override string AbsolutePath
		{
			get
			{
				return OzFM_Recents.FILEMANAGER_RECENTS;
			}
		}

		public override void FM_Refresh()
		{
			// Without a user no entry can match, so the current children are left as they are.
			if (string.IsNullOrEmpty(UserID))
				return;
			var recentEntries = OzRecentFiles_Manager.Instance.Select().Where(x => x.UserID == UserID && File.Exists(x.AbsolutePath)).Select(x => x.AbsolutePath);
			var addItems = base.GetItemsToAdd(recentEntries);
			var removeItems = base.GetItemsToRemove(recentEntries, OzFM_ItemType.File);

			base.Remove(removeItems, true);

			foreach (var item in addItems)
			{
				try
				{
					var f = new FileInfo(item);
					// A null result from InitFMFile skips that path. An exception on one path is
					// logged and the loop goes on with the remaining paths.
					OzFM_File file = base.InitFMFile(f);
					if (file == null)
						continue;
					base.Add(file);
				}
				catch (Exception ex)
				{
					OzLogger.Log(base.M.LogSource, LogLevel.Error, ex.Message);
				}
			}
		}
		public OzFM_Recents() : base(null)
		{
			OzRecentFiles_Manager.Instance.OnRecentsChanged += Instance_OnRecentsChanged;
		}
		public OzFM_Recents(string userID) : this()
		{
			this.UserID = userID;
		}
		private void Instance_OnRecentsChanged(object sender, EventArgs e)
		{
			FM_Refresh();
		}
		public override bool MasterRemove(OzFM item, bool raiseEvent, bool DisposeAfterRemove)
		{
			// Manager entries are deleted only when the base removal succeeded. They are matched
			// on path and on this UserID, so other users' recents for the same file stay.
			bool response = base.MasterRemove(item, raiseEvent, DisposeAfterRemove);
			if (response)
			{
				var itemsToRemove = OzRecentFiles_Manager.Instance.Select()
					.Where(x => x is OzRecentFileEntry && x.AbsolutePath == item.AbsolutePath && x.UserID == this.UserID)
					.Query();
				OzRecentFiles_Manager.Instance.Remove(itemsToRemove);
			}
			return response;
		}

		protected override void SafeDispose()
		{
			// The manager is a static singleton, so its subscription would otherwise keep this
			// directory reachable and refreshing.
			OzRecentFiles_Manager.Instance.OnRecentsChanged -= Instance_OnRecentsChanged;
			base.SafeDispose();
		}
	}
}
