/*
 * Represents one folder in the file-manager tree and keeps its children in step with the disk.
 * FM_Refresh lists the real subdirectories and files, adds nodes for paths not yet present and
 * removes nodes whose paths have disappeared, matching by AbsolutePath. InitFMDirectory and
 * InitFMFile build child nodes and are reused by OzFM_Drive when watcher events arrive.
 * GetFolderContent separately counts every nested folder and file on a background job and reports
 * progress through OnFolderContent until a final event marks the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Timers;

namespace Ozeki
{
    [OzA_NiceTypeName("File Manager directory")]
    public class OzFM_Directory : OzFM
    {
        public override OzFM_ItemType Type
        {
            get { return OzFM_ItemType.Directory; }
        }

        public override string GetIconPath()
        {
            return "folder_icon_closed.svg";
        }

        public OzFM_Directory(OzFM parentDir) :
            base(parentDir) { }

        /// <summary>
        /// The exception handler wraps both passes, so an exception in RefreshDirectories, such as
        /// access being denied, also skips RefreshFiles.
        /// </summary>
        public override void FM_Refresh()
        {
            try
            {
                RefreshDirectories();
                RefreshFiles();
            }
            catch (Exception e)
            {
                OzLogger.Log(M.LogSource, LogLevel.Critical, e.Message);
            }
        }

        /// <summary>
        /// The current children are captured once, but the Where is deferred. A path is kept only
        /// if no child has exactly that AbsolutePath, so for the source ["C:\a", "C:\b"] with child
        /// "C:\a", only "C:\b" is yielded.
        /// </summary>
        protected IEnumerable<string> GetItemsToAdd(IEnumerable<string> source)
        {
            List<OzFM> select = Select().Query();

            return source.Where(
                x => !select.Exists(item => item.AbsolutePath == x)
            );
        }

        /// <summary>
        /// The type filter keeps the directory pass from removing file nodes, and the file pass
        /// from removing directory nodes, since each pass sees only one kind of path.
        /// </summary>
        protected List<OzFM> GetItemsToRemove(IEnumerable<string> source, OzFM_ItemType type)
        {
            return Select().Where(x => x.Type == type && !source.Contains(x.AbsolutePath)).Query();
        }

        private void RefreshDirectories()
        {
            // EnumerateDirectories is lazy, so the listing is read again by each pass over it:
            // once by the add filter and once for each child checked by GetItemsToRemove.
            IEnumerable<string> directories = Directory.EnumerateDirectories(AbsolutePath);
            IEnumerable<string> toAddDirectories = GetItemsToAdd(directories);
            // The removal list is built before anything is added, so children created in the loop
            // below cannot end up in it.
            List<OzFM> toRemove = GetItemsToRemove(directories, OzFM_ItemType.Directory);

            foreach (string directory in toAddDirectories)
            {
                // A failure on one entry is logged, and the rest of the entries are still
                // processed.
                try
                {
                    DirectoryInfo info = new DirectoryInfo(directory);
                    OzFM_Directory child = InitFMDirectory(info);
                    if (child == null)
                        continue;
                    Add(child);
                }
                catch (Exception e)
                {
                    OzLogger.Log(M.LogSource, LogLevel.Critical, e.Message);
                }
            }

            Remove(toRemove);
        }
        private void RefreshFiles()
        {
            IEnumerable<string> files = Directory.EnumerateFiles(AbsolutePath);
            IEnumerable<string> toAddFiles = GetItemsToAdd(files);
            List<OzFM> toRemove = GetItemsToRemove(files, OzFM_ItemType.File);

            foreach (string filePath in toAddFiles)
            {
                try
                {
                    FileInfo info = new FileInfo(filePath);
                    OzFM_File child = InitFMFile(info);
                    if (child == null)
                        continue;
                    Add(child);
                }
                catch (Exception e)
                {
                    OzLogger.Log(M.LogSource, LogLevel.Critical, e.Message);
                }
            }

            Remove(toRemove);
        }

        /// <summary>
        /// With no parent given, the new node hangs under this directory. OzFM_Drive passes the
        /// watcher event's parent node instead.
        /// </summary>
        protected OzFM_Directory InitFMDirectory(System.IO.DirectoryInfo info, OzFM parent = null)
        {
            try
            {
                OzFM parentNode = parent;
                if (parentNode == null)
                    parentNode = this;

                OzFM_Directory newDir = new OzFM_Directory(parentNode)
                {
                    Name = info.Name,
                    AbsolutePath = info.FullName,
                    LastModified = info.LastWriteTime,
                    CreateDate = info.CreationTime,
                    LastAccessDate = info.LastAccessTime
                };

                return newDir;
            }
            catch (Exception e)
            {
                OzLogger.Log(M.LogSource, LogLevel.Critical, e.Message);
                return null;
            }
        }

        /// <summary>
        /// isRecent picks the OzFM_RecentFile subclass. All other properties are copied from the
        /// FileInfo the same way for both types. Any exception, such as one from reading Length,
        /// yields null.
        /// </summary>
        protected OzFM_File InitFMFile(System.IO.FileInfo info, OzFM parent = null, bool isRecent = false)
        {
            try
            {
                OzFM parentNode = parent;
                if (parentNode == null)
                    parentNode = this;
                
                OzFM_File newFile = null;
                if (isRecent)
                {
                    newFile = new OzFM_RecentFile(parentNode);
                }
                else
                {
                    newFile = new OzFM_File(parentNode);
                }


                newFile.Name = info.Name;
                newFile.AbsolutePath = info.FullName;
                newFile.LastModified = info.LastWriteTime;
                newFile.CreateDate = info.CreationTime;
                newFile.LastAccessDate = info.LastAccessTime;
                newFile.TotalSizeInBytes = info.Length;

                return newFile;

            }
            catch (Exception e)
            {
                OzLogger.Log(M.LogSource, LogLevel.Critical, e.Message);
                return null;
            }
        }
        /// <summary>
        /// Each child gets a lazy refresh, and its parent is then told the item changed. Children
        /// are not added or removed here.
        /// </summary>
        public override void RefreshItems()
        {
            foreach (OzFM item in Select().Query())
            {
                item.FM_LazyRefresh();
                UpdateItem(item);
            }
        }
        public event EventHandler<OzFileSystemFolderContentArgs> OnFolderContent;

        /// <summary>
        /// The flag ignores a second call while a scan is running. Folder starts at -1 because
        /// Content counts the start folder itself. For example, a folder with two empty subfolders
        /// ends with Folder = -1 + 3 = 2.
        /// </summary>
        public void GetFolderContent()
        {
            if (_isFolderContentReading)
            {
                return;
            }
            _isFolderContentReading = true;
            FolderContent = new OzFolderContent(0, -1);

            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzFM_Directory/GetFolderContent", () =>
            {
                // The timer raises a progress event every 1500 ms while the blocking recursive
                // count runs, each carrying a copy of the counts so far with IsEnd false.
                System.Timers.Timer timer = new System.Timers.Timer() { Interval = 1500, AutoReset = true, Enabled = true };
                timer.Elapsed += TimerFolderContent_Elapsed;
                Content(AbsolutePath, ref FolderContent);
                timer.Elapsed -= TimerFolderContent_Elapsed;
                timer.Dispose();

                // The final event carries IsEnd true. The flag is cleared only after it is raised,
                // so a new scan can start after that point.
                OnFolderContent.Raise(this, new OzFileSystemFolderContentArgs(FolderContent, true));
                _isFolderContentReading = false;
            });
        }

        private void TimerFolderContent_Elapsed(object sender, ElapsedEventArgs e)
        {
            OnFolderContent.Raise(this, new OzFileSystemFolderContentArgs(FolderContent, false));
        }

        /// <summary>
        /// Folder is incremented before listing the folder, so a folder whose listing throws is
        /// still counted. Its files and subfolders are then left out, because the empty catch ends
        /// work on that branch.
        /// </summary>
        private static OzFolderContent Content(string path, ref OzFolderContent content)
        {
            try
            {
                content.Folder++;
                content.File += Directory.GetFiles(path).Length;

                foreach (string d in Directory.GetDirectories(path))
                {
                    Content(d, ref content);
                }

            }
            catch
            {

            }
            return content;
        }

        /// <summary>
        /// This is a public field rather than a property, so it can be passed by ref to Content and
        /// updated in place as the count runs.
        /// </summary>
        public OzFolderContent FolderContent;
        private bool _isFolderContentReading;
    }
}
