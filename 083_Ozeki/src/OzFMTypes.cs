/*
 * Shared file manager types: a callback that supplies an icon path for a file, and byte-backed
 * enums for item kinds, file actions and watcher events, each with display names.
 */
namespace Ozeki
{
	public delegate string OzFileIconProvider(OzFM_File file);

	/// <summary>
	/// Declaration order matters, because OzFM sorts by this value.
	/// </summary>
	public enum OzFM_ItemType : byte
	{
		[OzA_NiceTypeName("Unknown")]
		Unknown = 0,
		[OzA_NiceTypeName("Device")]
		Device,
		[OzA_NiceTypeName("Drive")]
		Drive,
		[OzA_NiceTypeName("Directory")]
		Directory,
		[OzA_NiceTypeName("File")]
		File,
		[OzA_NiceTypeName("Recents")]
		RecentsDirectory,
		[OzA_NiceTypeName("Recent File")]
		RecentFile,
	}

	public enum OzFM_FileAction : byte
	{
		[OzA_NiceTypeName("Copy")]
		Copy = 0,
		[OzA_NiceTypeName("Cut")]
		Cut,
		[OzA_NiceTypeName("Delete")]
		Delete,
		[OzA_NiceTypeName("Move")]
		Move,
		[OzA_NiceTypeName("New directory")]
		NewDir,
		[OzA_NiceTypeName("Rename")]
		Rename,
	}

	public enum OzFM_FileWatcherEvent : byte
	{
		Added = 0,
		Remove,
		Rename
	}
}
