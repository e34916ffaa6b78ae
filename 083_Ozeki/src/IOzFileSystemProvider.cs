/*
 * Contract for a file system backend that items work through: it lists directories, copies files
 * in both directions (also straight to another provider), creates and deletes entries, runs a
 * file, and exposes two events for watcher changes and file data.
 */
using System;

namespace Ozeki
{
	public interface IOzFileSystemProvider
	{
		string ConnID { get; }
		event EventHandler<OzFileSystemWatcherArgs> LegoFileSystemWatcher;
		event EventHandler<OzFileSystemFileDataArgs> LegoFileData;
		void GetReadDirectory(string path = null);
		void FileDownload(string filePath, string legoFilePath, bool afterCopyDeleted);
		void FileDownload(string legoFilePath, byte[] fileBytes);
		void FileUpload(string legoFilePath, string destPath, bool afterCopyDeleted);
		void FileUpload(string legoFilePath, string destPath, IOzFileSystemProvider toLego, bool afterCopyDeleted);
		void CreateDirectory(string path, string dirName);
		void Delete(string path);
		void RunEV3File(string path);
		object CreateFMDrive(object fmDevice);
	}
}
