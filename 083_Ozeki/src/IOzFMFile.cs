/*
 * File item contract: upload, access to its provider and in-memory bytes, plus an event carrying
 * file data from that provider.
 */
using System;

namespace Ozeki
{
	public interface IOzFMFile : IOzFM
	{
		void FileUpload();
		void FileUpload(string destiantionFilePath, bool afterCopyDeleted);
		OzHttpRequestParams Request { get; set; }
		IOzFileSystemProvider LegoConn();
		string FileName { get; }
		byte[] FileData { get; set; }
		void CallLegoFileData(OzFileSystemFileDataArgs e);
		event EventHandler<OzFileSystemFileDataArgs> LegoFileData;
	}
}
