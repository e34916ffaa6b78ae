/*
 * Base node of the file manager tree: each node holds a path, timestamps and size, can reload them
 * from disk, and acts as an item manager over its own children. SelectItems filters children by a
 * case-insensitive regex on their name and sorts them for the list view. GetOzFM walks down from
 * this node toward a full path, at each level taking the child whose path is the shortest prefix
 * of the target, and refreshes one level of children when none matches. Disposing a node announces
 * its deletion and drops its download registration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ozeki
{
	[OzA_NiceTypeName("File Manager item")]
	public class OzFM : OzItemManager<OzFM>
	{
		#region base properties

		private static readonly string DirectorySeparatorString = Path.DirectorySeparatorChar.ToString();

		public override string Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				base.Name = value;
			}
		}

		public OzFM ParentDir { get; private set; }

		#endregion

		/// <summary>
		/// Returns the item itself so the list's Name column renders it through OzGPC_FileHeader,
		/// sorted ascending by default.
		/// </summary>
		[OzA_Order(Direction = OzOrderDirection.Ascending)]
		[OzA_List(Attr_Name, Type = typeof(OzGPC_FileHeader))]
		public OzFM Header
		{
			get
			{
				return this;
			}
		}
		public DateTime CreateDate { get; set; }

		[OzA_List(Attr_LastModified, Label = "Last modified")]
		public DateTime LastModified { get; set; }

		public DateTime LastAccessDate { get; set; }

		/// <summary>
		/// Base items report Unknown; derived types override this, and the value drives FileType,
		/// Size and sorting.
		/// </summary>
		public virtual OzFM_ItemType Type { get { return OzFM_ItemType.Unknown; } }

		[OzA_List(Attr_Type)]
		public virtual string FileType { get { return OzA_NiceTypeName.Get(Type); } }

		public virtual string DragAndDropPath { get { return AbsolutePath; } }

		public virtual string AbsolutePath { get; set; }

		public long TotalSizeInBytes { get; set; }

		/// <summary>
		/// Only files get a readable size; every other type gives null, leaving the column empty.
		/// </summary>
		[OzA_List(Attr_Size)]
		public string Size
		{
			get
			{
				if (Type == OzFM_ItemType.File)
					return CyneTraStrings.ReadableFileSize(TotalSizeInBytes);

				return null;
			}
		}

		public virtual string GetIconPath()
		{
			return string.Empty;
		}

		public virtual void FM_Refresh()
		{ }

		/// <summary>
		/// Reads metadata straight from disk; only files update TotalSizeInBytes, directories keep
		/// the old value. A missing path changes nothing, and I/O errors are logged at debug level
		/// instead of thrown.
		/// </summary>
		public virtual void FM_LazyRefresh()
		{
			try
			{
				if (File.Exists(AbsolutePath))
				{
					var fi = new FileInfo(AbsolutePath);
					Name = fi.Name;
					LastModified = fi.LastWriteTime;
					CreateDate = fi.CreationTime;
					LastAccessDate = fi.LastAccessTime;
					TotalSizeInBytes = fi.Length;
				}
				else if (Directory.Exists(AbsolutePath))
				{
					var di = new DirectoryInfo(AbsolutePath);
					Name = di.Name;
					LastModified = di.LastWriteTime;
					LastAccessDate = di.LastAccessTime;
					CreateDate = di.CreationTime;
				}

			}
			catch (Exception ex)
			{
				OzLogger.Log(M.LogSource, LogLevel.Debug, ex.Message);
			}
		}

		#region OzItemManager

		public override List<OzFM> SelectItems(OzItemFilter<OzFM> filter)
		{
			List<OzFM> results;

			// Total is set before ordering, so it counts every returned child.
			if (string.IsNullOrEmpty(filter.SearchText))
			{
				results = Select().Query();
				filter.Total = results.Count;
				return OrderedFileList(results, filter);
			}
			
			var regex_pattern = filter.SearchText;
			var regex_options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
			// The search text is a regex pattern, so '.' or '*' keep their regex meaning; an
			// invalid pattern throws from the constructor.
			var regex = new Regex(regex_pattern, regex_options, SearchMatchTimeout);
			
			results = Select().Where(x => regex.Match(x.Name).Success).Query();
			filter.Total = results.Count;
			return OrderedFileList(results, filter);
		}

		private List<OzFM> OrderedFileList(List<OzFM> results, OzItemFilter<OzFM> filter)
		{
			var ordered_results = results.ToList();
			var orderBy = filter.Order.PropertyName;
			var orderDirection = filter.Order.Direction;

			// Name and Type both group by item type, then name, so directories come before files
			// (Directory 3 < File 4); an unknown column keeps the input order.
			switch (orderBy)
			{
				case Attr_Name:
				case Attr_Type:
					results = results.OrderBy(x => x.Type).ThenBy(x => x.Name).ToList();
					break;
				case Attr_LastModified:
					results = results.OrderBy(x => x.LastModified).ToList();
					break;
				case Attr_Size:
					results = results.OrderBy(x => x.TotalSizeInBytes).ThenBy(x => x.Type).ToList();
					break;
			}

			// Descending simply reverses the ascending list, so tie-breakers are reversed as well.
			if (orderDirection == OzOrderDirection.Descending)
				results.Reverse();

			return results;
		}

		/// <summary>
		/// currentLevel is incremented before the check, so with 0 and 1 the given dir is refreshed
		/// and its subdirectory calls reach level 2 and stop. The node this method runs on is never
		/// refreshed itself.
		/// </summary>
		protected void RefreshDirectory(OzFM dir, int currentLevel, int maxLevel)
		{
			try
			{
				//In this case we should not do anything
				if (dir == null)
					return;

				currentLevel++;

				if (currentLevel > maxLevel)
					return;

				if (dir != this)
					dir.FM_Refresh();

				// subdir refresh
				var subDirs = dir.Select().Where(x => x.Type == OzFM_ItemType.Directory).Query();

				foreach (var subDir in subDirs)
				{
					RefreshDirectory(subDir, currentLevel, maxLevel);
				}
			}
			catch (Exception ex)
			{
				OzLogger.Log(OzFeatureFileManager.Instance.LogSource, LogLevel.Error, "Error during directory refresh " + dir.AbsolutePath + ". " + ex.Message);
			}
		}

		public override void RefreshItems()
		{ }

		#endregion
		/// <summary>
		/// Never returns null: from C:\ toward C:\a\b it moves to C:\a, then C:\a\b, and returns on
		/// the exact match. With no matching child it refreshes that node's children once and
		/// retries; a Drive is returned without that refresh, otherwise the nearest ancestor found
		/// is returned.
		/// </summary>
		public OzFM GetOzFM(string fullPath)
		{
			var getFM = this;

			while (true)
			{
				if (getFM.AbsolutePath == fullPath)
					return getFM;

				var nextFM = getNextFM(getFM, fullPath);

				if (nextFM == null)
				{
					if (getFM.Type == OzFM_ItemType.Drive)
						return getFM;

					RefreshDirectory(getFM, 0, 1);
					nextFM = getNextFM(getFM, fullPath);

					if (nextFM == null)
						return getFM;
				}

				getFM = nextFM;
			}
		}

		public virtual bool IsSubPathOf(string path)
		{
			return isSubPath(path, AbsolutePath);
		}

		public virtual bool IsPathEqualWith(string path)
		{
			return isPathEqual(path, AbsolutePath);
		}

		/// <summary>
		/// The shortest child path that is a prefix of path is the next step toward it; GetOzFM
		/// treats a null result as no match.
		/// </summary>
		private OzFM getNextFM(OzFM fm, string path)
		{
			return fm.Select().OrderBy(x => x.AbsolutePath.Length).Where(x => isSubPath(path, x.AbsolutePath)).First();
		}

		private bool isSubPath(string fullPath, string subPath)
		{
			// One trailing separator makes prefixes match whole segments: C:\foo\bar\ starts with
			// C:\foo\, but C:\foobar\ does not.
			fullPath = fullPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			subPath = subPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

			if (fullPath.StartsWith(subPath))
			{
				return true;
			}

			return false;
		}

		private bool isPathEqual(string path1, string path2)
		{
			// A trailing separator is ignored, so C:\foo and C:\foo\ compare equal.
			path1 = path1.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			path2 = path2.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

			if (path1 == path2)
			{
				return true;
			}

			return false;
		}

		public override string ToString()
		{
			return Name;
		}

		public OzFM() : base() { LogSource = OzLogSource.Create(OzA_NiceTypeName.Get(this.GetType()).Name); }
		public OzFM(OzFM parentDir) : this() { ParentDir = parentDir; }

		/// <summary>
		/// Raises Deleted first, then removes the download registration keyed by the MD5 of the
		/// path.
		/// </summary>
		protected override void SafeDispose()
		{
			CallOnUpdated(OzUpdateEventType.Deleted);
			OzHttpRequestFilterStatic_FileDownload.Instance.UnRegisterContent(CyneTraStrings.md5(AbsolutePath));
			base.SafeDispose();
		}

		private const string Attr_Name = "Name";
		private const string Attr_LastModified = "LastModified";
		private const string Attr_Type = "Type";
		private const string Attr_Size = "Size";

		/// <summary>
		/// Per-match limit for search regexes; exceeding it throws RegexMatchTimeoutException.
		/// </summary>
		private static readonly TimeSpan SearchMatchTimeout = TimeSpan.FromSeconds(1);
	}
}
