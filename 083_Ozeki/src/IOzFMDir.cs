/*
 * Directory item operations: creating subdirectories and copying or moving files in and out.
 */
namespace Ozeki
{
	public interface IOzFMDir : IOzFM
	{
		void CreateDir(string dirName);
		void FileDownload(string sourcePath, bool afterCopyDeleted);
		void FileUpload(string destPath, IOzFileSystemProvider legoConn, bool afterCopyDeleted);
	}
}
