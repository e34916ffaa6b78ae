using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// A zip archive on disk: Create starts a new one to add files to, Open reads an existing one.
    /// Close (or Dispose) finishes writing it.
    /// </summary>
    public class OzZipStorer : IDisposable
    {
        private readonly ZipArchive _archive;

        private OzZipStorer(ZipArchive archive)
        {
            _archive = archive;
        }

        public static OzZipStorer Create(string fileName, string comment)
        {
            var archive = ZipFile.Open(fileName, ZipArchiveMode.Create);
            if (!string.IsNullOrEmpty(comment)) archive.Comment = comment;
            return new OzZipStorer(archive);
        }

        public static OzZipStorer Create(string fileName)
        {
            return Create(fileName, null);
        }

        public static OzZipStorer Open(string fileName, FileAccess access)
        {
            return new OzZipStorer(ZipFile.Open(fileName, access == FileAccess.Read ? ZipArchiveMode.Read : ZipArchiveMode.Update));
        }

        public void AddFile(OzCompression method, string pathName, string fileNameInZip)
        {
            AddFile(method, pathName, fileNameInZip, null);
        }

        public void AddFile(OzCompression method, string pathName, string fileNameInZip, string comment)
        {
            var level = method == OzCompression.Store ? CompressionLevel.NoCompression : CompressionLevel.Optimal;
            ZipArchiveEntry entry = _archive.CreateEntryFromFile(pathName, fileNameInZip, level);
            if (!string.IsNullOrEmpty(comment)) entry.Comment = comment;
        }

        public List<OzZipFileEntry> ReadCentralDir()
        {
            return _archive.Entries
                .Where(e => !e.FullName.EndsWith("/"))
                .Select(e => new OzZipFileEntry { FilenameInZip = e.FullName, FileSize = e.Length, CompressedSize = e.CompressedLength, ModifyTime = e.LastWriteTime.LocalDateTime, Comment = e.Comment })
                .ToList();
        }

        /// <summary>
        /// Writes the file out, creating its folder; an existing file is replaced.
        /// </summary>
        public bool ExtractFile(OzZipFileEntry entry, string fileName)
        {
            ZipArchiveEntry zipEntry = _archive.GetEntry(entry.FilenameInZip);
            if (zipEntry == null) return false;
            string dir = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            zipEntry.ExtractToFile(fileName, true);
            return true;
        }

        public void Close()
        {
            _archive.Dispose();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
