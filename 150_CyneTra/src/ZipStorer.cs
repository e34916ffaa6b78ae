/*
 * Wraps a ZipArchive in create mode: Create opens the output file, AddFile copies whole files in
 * as entries, and Close or Dispose writes the archive and releases the file.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace CyneTra
{
    /// <summary>
    /// Writes zip files (used to pack rotated log files).
    /// </summary>
    public class ZipStorer : IDisposable
    {
        public enum Compression
        {
            Store,
            Deflate
        }

        private readonly ZipArchive archive;

        private ZipStorer(ZipArchive archive)
        {
            this.archive = archive;
        }

        /// <summary>
        /// Creates (or replaces) a zip file; the comment is not stored.
        /// </summary>
        public static ZipStorer Create(string fileName, string comment)
        {
            // FileMode.Create truncates an existing file; the archive owns the stream and closes
            // it when disposed.
            return new ZipStorer(new ZipArchive(new FileStream(fileName, FileMode.Create), ZipArchiveMode.Create));
        }

        public void AddFile(Compression method, string pathName, string fileNameInZip, string comment)
        {
            // Store maps to NoCompression, Deflate to Optimal.
            ZipArchiveEntry entry = archive.CreateEntry(fileNameInZip, method == Compression.Deflate ? CompressionLevel.Optimal : CompressionLevel.NoCompression);
            // The entry keeps the source file's last write time.
            entry.LastWriteTime = File.GetLastWriteTime(pathName);
            using (Stream target = entry.Open())
            using (FileStream source = File.OpenRead(pathName))
                source.CopyTo(target);
        }

        public void Close()
        {
            // No further AddFile calls can follow this.
            archive.Dispose();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
