/*
 * Local-disk file on top of OzFile. Init creates the directory and an empty file as needed and
 * sets _fileIsAvailable, which gates Append and ReadToEnd. OpenForAppend keeps one StreamWriter
 * open in _sw for Append, and Close releases it. ReadLines closes the writer, reads, and reopens
 * for append. Write replaces the whole content through a separate stream. A single static lock
 * serializes close, open, read and append calls across every instance. Static helpers zip and
 * unzip through OzZipStorer, keeping extracted entries inside the target directory.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Ozeki
{
    public class OzFileLocal : OzFile
    {
        /// <summary>
        /// Static, so operations on different files also wait for each other. Monitor locks are
        /// re-entrant, which lets OpenForAppend call Close while it holds this lock.
        /// </summary>
        private static readonly object lockObject = new object();

        private bool _fileIsAvailable = false;
        public string FullFilePath
        {
            get { return Path.Combine(Directoryname, Filename); }
        }

        public FileInfo FileInfo
        {
            get { return new FileInfo(FullFilePath); }
        }

        private System.IO.StreamWriter _sw;

        public string Directoryname;

        public OzFileLocal(string fullFilePath)
            : base(Path.GetFileName(fullFilePath))
        {
            Init(Path.GetDirectoryName(fullFilePath), Path.GetFileName(fullFilePath));
        }

        public OzFileLocal(string directoryName, string fileName)
            : base(fileName)
        {
            Init(directoryName, fileName);
        }

        public void Init(string directoryName, string fileName)
        {
            Directoryname = directoryName;
            // A null or empty directory leaves the file unusable, and nothing is created.
            if (string.IsNullOrEmpty(Directoryname))
            {
                _fileIsAvailable = false;
                return;
            }

            _fileIsAvailable = true;

            if (!Directory.Exists(Directoryname))
                _fileIsAvailable = ZenbeNex.CreateDir(directoryName);

            // A directory at the file's path blocks creation and marks the file unavailable.
            if (Directory.Exists(FullFilePath))
            {
                Log(LogLevel.Error, "Cannot create file '" + FullFilePath + "'. A directory with the same name exists.");
                _fileIsAvailable = false;
                return;
            }

            // An existing file is left as it is and stays available, but no writer is open until
            // OpenForAppend.
            if (!File.Exists(FullFilePath))
            {
                _fileIsAvailable = this.Create();
                return;
            }
        }

        public override void Dispose()
        {
            try
            {
                if (_sw != null)
                {
                    _sw.Dispose();
                    _sw = null;
                }
            }
            catch
            {
            }

            base.Dispose();
        }

        public override string ToString()
        {
            return FullFilePath;
        }


        public override bool Close()
        {
            // Checked again under the lock. Clearing the flag makes Append and ReadToEnd refuse
            // until the file is reopened.
            if (!_fileIsAvailable && _sw == null)
                return true;
            lock (lockObject)
            {
                if (!_fileIsAvailable && _sw == null)
                    return true;
                _fileIsAvailable = false;
                try
                {
                    if (_sw != null)
                    {
                        _sw.Close();
                        _sw.Dispose();
                        _sw = null;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    Log(LogLevel.Error, "Cannot close file '" + FullFilePath + "'. " + ex.Message);
                    return false;
                }
            }
        }

        public override bool Delete()
        {
            try
            {
                // Runs without the shared lock and marks the file unavailable after deletion.
                File.Delete(FullFilePath);
                _fileIsAvailable = false;
                return true;
            }
            catch (Exception ex)
            {
                Log(LogLevel.Error, "Cannot delete file '" + FullFilePath + "'. " + ex.Message);
                return false;
            }
        }

        public override bool Create()
        {
            try
            {
                // FileMode.CreateNew throws if the file already exists, so an existing file is
                // logged as an error and Create returns false.
                using (FileStream _fs = new FileStream(FullFilePath, FileMode.CreateNew))
                {
                    using (System.IO.StreamWriter swc = new System.IO.StreamWriter(_fs))
                    {
                        swc.Write(string.Empty);
                        _fileIsAvailable = true;
                    }
                }
                File.SetCreationTime(FullFilePath, DateTime.Now);

                return true;
            }
            catch (Exception ex)
            {
                Log(LogLevel.Error, "File creation not possible '" + FullFilePath + "'. " + ex.Message);
                _fileIsAvailable = false;
                return false;
            }
        }

        /// <summary>
        /// The file's encoding depends on the operating system: Latin-1 on Linux, UTF-16
        /// elsewhere. Appending and ReadTail both use it.
        /// </summary>
        private static Encoding FileEncoding => CommonOS.Os == OsType.Linux ? Encoding.GetEncoding("iso-8859-1") : Encoding.Unicode;

        public override bool OpenForAppend()
        {
            lock (lockObject)
            {
                // Releases any earlier writer first, so each instance holds at most one open
                // writer.
                Close();
                try
                {
                    // append: true keeps the existing content and positions writes at the end.
                    _sw = new System.IO.StreamWriter(FullFilePath, true, FileEncoding);

                    _fileIsAvailable = true;
                    return true;
                }
                catch (Exception ex)
                {
                    string logmsg = "Cannot open file for append '" + FullFilePath + "'. " + ex.Message;
                    Log(LogLevel.Error, logmsg);
                    _fileIsAvailable = false;
                    return false;
                }
            }
        }

        public override string ReadToEnd()
        {
            // Reads with Encoding.Default rather than the FileEncoding that OpenForAppend uses.
            return ReadToEnd(Encoding.Default);
        }

        public string ReadToEnd(Encoding encoding)
        {
            // Returns null when the file is not available, and an empty string if reading fails.
            if (!_fileIsAvailable)
                return null;

            string str = string.Empty;
            lock (lockObject)
            {
                try
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(FullFilePath, encoding))
                    {
                        str = sr.ReadToEnd();
                        sr.Close();
                    }
                }
                catch (Exception ex)
                {
                    Log(LogLevel.Error, "Cannot read file '" + FullFilePath + "'. " + ex.Message);
                }
                return str;
            }
        }

        public override string ReadTail(int byteCount)
        {
            string result = string.Empty;
            lock (lockObject)
            {
                try
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(FullFilePath, FileEncoding))
                    {
                        // Seeks to byteCount bytes before the end. For a 10000-byte file and a
                        // byteCount of 4096, only the last 4096 bytes are decoded, and a smaller
                        // file is read whole. Unlike ReadToEnd, this does not check
                        // _fileIsAvailable.
                        if (sr.BaseStream.Length > byteCount)
                        {
                            sr.BaseStream.Seek(-byteCount, System.IO.SeekOrigin.End);
                        }
                        result = sr.ReadToEnd();
                        sr.Close();
                    }
                }
                catch (Exception ex)
                {
                    Log(LogLevel.Error, "Cannot read log cache '" + FullFilePath + "'. " + ex.Message);
                }

                return result;
            }
        }

        public override List<string> ReadLines()
        {
            lock (lockObject)
            {
                // Closes the writer so the reader can open the file.
                Close();
                try
                {
                    List<string> list = new List<string>();
                    using (StreamReader reader = new StreamReader(FullFilePath))
                    {
                        while (!reader.EndOfStream)
                        {
                            list.Add(reader.ReadLine());
                        }
                    }

                    // Reopens for append after reading, so the file ends up open for appending
                    // even if it was not before. On failure, null is returned and the writer stays
                    // closed.
                    OpenForAppend();

                    return list;
                }
                catch (Exception ex)
                {
                    Log(LogLevel.Error, "Cannot read line '' from file '" + FullFilePath + "'. " + ex.Message);
                    return null;
                }
            }
        }

        public override bool Write(string s)
        {
            // FileMode.Create truncates an existing file, so Write replaces the content in UTF-8.
            return WriteWithMode(s, FileMode.Create);
        }

        private bool WriteWithMode(string s, FileMode filemode = FileMode.Append)
        {
            FileStream fs = null;
            try
            {
                using (fs = new FileStream(FullFilePath, filemode))
                {
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fs, Encoding.UTF8))
                    {
                        sw.Write(s);
                        _fileIsAvailable = true;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log(LogLevel.Error, "Cannot write file '" + FullFilePath + "'. " + ex.Message);
                _fileIsAvailable = false;
                return false;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                    fs = null;
                }
            }
        }




        /// <summary>
        /// Relies on _sw having been opened by OpenForAppend. An exception from the writer is
        /// logged and marks the file unavailable.
        /// </summary>
        public override bool Append(string s, bool addnewline = false)
        {
            lock (lockObject)
            {
                try
                {
                    if (_fileIsAvailable)
                    {
                        if (addnewline)
                        {
                            // addnewline appends a CRLF line ending regardless of platform.
                            s += "\r\n";
                        }
                        _sw.Write(s);
                        // Flushing after each write puts every appended piece on disk right away.
                        _sw.Flush();
                        return true;
                    }

                    Log(LogLevel.Error, "Cannot write line '" + s + "' into file '" + FullFilePath + "'. The file is not open for writing.");
                    return false;
                }
                catch (Exception ex)
                {
                    Log(LogLevel.Error, "Cannot write line '" + s + "' into file '" + FullFilePath + "'. " + ex.Message);
                    _fileIsAvailable = false;
                    return false;
                }
            }
        }

        public bool Zip(string zipFileName)
        {
            try
            {
                // The archive goes into the same directory, holding a single deflated entry named
                // after the file.
                using (OzZipStorer zip = OzZipStorer.Create(Path.Combine(Directoryname, zipFileName), ""))
                {
                    zip.AddFile(OzCompression.Deflate, FullFilePath, Filename, string.Empty);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log(LogLevel.Error, "Cannot zip file '" + FullFilePath + "' as '" + zipFileName + "'. " + ex.Message);
                return false;
            }
        }

        public static string Zip(string path, string targetDirectory, string comment = "")
        {
            string fileName = Path.GetFileName(path);
            // The archive name is the file name plus .zip. For example, /logs/a.txt with target
            // /arch becomes /arch/a.txt.zip.
            string zipfilename = Path.Combine(targetDirectory, fileName) + ".zip";
            OzZipStorer zip = OzZipStorer.Create(zipfilename, comment);
            zip.AddFile(OzCompression.Deflate, path, fileName, comment);
            zip.Close();
            return zipfilename;
        }

        public static List<string> UnZip(string path, string targetDirectory)
        {
            OzZipStorer zip = OzZipStorer.Open(path, FileAccess.Read);
            List<OzZipFileEntry> list = zip.ReadCentralDir();
            List<string> result = new List<string>();
            foreach (OzZipFileEntry item in list)
            {
                string filePath = Path.Combine(targetDirectory, item.FilenameInZip);
                // Entries whose resolved path leaves targetDirectory, such as names containing
                // "..", are skipped and left out of the returned list.
                if (!IsInsideDirectory(targetDirectory, filePath))
                    continue;
                zip.ExtractFile(item, filePath);
                result.Add(filePath);
            }
            zip.Close();
            return result;
        }

        private static bool IsInsideDirectory(string directory, string filePath)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
            // The trailing separator stops a sibling such as /data/outside from matching the base
            // /data/out.
            basePath = Path.TrimEndingDirectorySeparator(basePath) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(filePath);
            // The comparison ignores case on Windows and is exact elsewhere.
            return fullPath.StartsWith(basePath, OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }
    }
}
