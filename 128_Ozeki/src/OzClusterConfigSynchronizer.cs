/*
 * Keeps cluster configuration and selected files in step between the master and the other nodes.
 * To send, the master serializes five manager lists into one message and turns file-system events
 * into a per-computer queue keyed by path. One worker at a time per computer drains that queue,
 * posting each event over HTTP and moving failures into a retry map that
 * MoveFailedFileEventsToSendingQueue later returns to the queue. To receive,
 * SaveReceivedFolderOrFile maps the posted path to a configured synchronized entry and applies a
 * save, delete or rename. It does this with that entry's watcher events switched off, then
 * switches them back on. FileSyncLock keeps received changes from interleaving with SetConfigs
 * replacing the synchronized-folder list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

using Ozeki;

using System.Runtime;

namespace Ozeki
{
    public class OzClusterConfigSynchronizer
    {
        public bool FileSyncLockInProgress = false;
        /// <summary>
        /// Shared by SaveReceivedFolderOrFile and SetConfigs, so matching a received path and
        /// swapping the synchronized-folder list never overlap.
        /// </summary>
        public object FileSyncLock;

        #region GET/SET

        private static OzClusterConfigSynchronizer _instance;
        private static readonly object _sync = new object();

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both saw null from each building one.
        /// </summary>
        public static OzClusterConfigSynchronizer Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzClusterConfigSynchronizer();
                        }
                    }
                }
                return _instance;
            }
        }

        #endregion

        /// <summary>
        /// Private, so Instance is the only way to get an object; it creates the lock object that
        /// received file changes and SetConfigs share.
        /// </summary>
        private OzClusterConfigSynchronizer()
        {
            FileSyncLock = new object();
        }

        #region File synchronization

        /// <summary>
        ///  This function refreshes a file or folder on the slave node.
        /// </summary>
        public void SaveReceivedFolderOrFile(Dictionary<string, string> collection, OzHttpRequestEventArgs e)
        {
            lock (FileSyncLock)
            {
                // A missing "path" or "action" key throws from the dictionary indexer here, before
                // the try, so the exception reaches the caller. getSynchronizedFolder builds a Uri
                // from the path, so a relative path also throws at this point.
                var postedPath = OzHttpUtility.UrlDecode(collection["path"]);
                var action = collection["action"];
                var synchronizedFolder = getSynchronizedFolder(postedPath);
                // A path outside every configured entry is ignored without logging; nothing is
                // written and no watcher is touched.
                if (synchronizedFolder == null)
                {
                    return;
                }

                try
                {
                    // "delete" and "rename" have their own branches, and any other action,
                    // including "file" as sent by CreateQueryString, saves the request body to the
                    // path.
                    switch (action)
                    {
                        case "delete":
                            deleteFolder(synchronizedFolder, postedPath);
                            break;
                        case "rename":
                            if (!collection.TryGetValue("oldpath", out var oldPath)) {
                                throw new Exception("Old path is missing for rename action.");
                            }
                            // A blank oldpath passes this test and is rejected inside
                            // renameFolder, which logs and returns without moving anything.
                            if (!string.IsNullOrWhiteSpace(oldPath) && getSynchronizedFolder(oldPath) == null)
                            {
                                throw new Exception("Old path is not inside a synchronized folder.");
                            }
                            // The watcher switched off and on is the one for the entry holding the
                            // new path, even when the old path lies in a different synchronized
                            // entry.
                            renameFolder(synchronizedFolder, oldPath, postedPath);
                            break;
                        default:
                            saveFolder(synchronizedFolder, postedPath, e);
                            break;
                    }
                } catch (Exception ex)
                {
                    OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, "Error during synchronization. " + ex.Message + ".");
                } finally
                {
                    // deleteFolder and renameFolder already re-enable events in their own finally
                    // blocks, but saveFolder does not. This block is what turns events back on
                    // after a save, including a save that threw.
                    try
                    {
                        if (synchronizedFolder.Watcher != null)
                        {
                            synchronizedFolder.Watcher.EnableRaisingEvents = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, "Error during folder synchronization. " + ex.Message + ".");
                    }
                }
            }
        }

        /// <summary>
        /// Writes the uploaded body to path, then points the entry's watcher back at its configured
        /// location. Watcher events are still off when this method returns; the caller's finally
        /// turns them on.
        /// </summary>
        private void saveFolder(OzSynchronizedFolder folder, string path, OzHttpRequestEventArgs e)
        {
            folder.Watcher.EnableRaisingEvents = false;

            // Called with the parent directory of path before the upload is written.
            ZenbeNex.CreateDirIfNe(Path.GetDirectoryName(path));
            
            try
            {
                OzHttpListenerRequestDotNet request = new OzHttpListenerRequestDotNet(e.Request);

                // A failed write is only logged. The method carries on, so IsPathExist is still
                // set and the watcher is still re-pointed.
                OzHttpRequestFilterFileUpload.SaveFile(path, request);
            }
            catch (Exception ex)
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, "Error while synchronizing folder. " + ex.Message + ".");
            }

            folder.IsPathExist = true;

            // A file entry is watched through its parent directory, with the file name as the
            // filter. For example, ConfigPath C:\cfg\app.ini gives Path C:\cfg and Filter app.ini.
            // A directory entry watches the directory itself.
            if (folder.Type == FileOrDir.File)
            {
                folder.Watcher.Path = Path.GetDirectoryName(folder.ConfigPath);
                folder.Watcher.Filter = Path.GetFileName(folder.ConfigPath);
            }
            else
            {
                folder.Watcher.Path = folder.ConfigPath;
            }

            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Info, "A configuration file has been synchronized at " + path);
        }

        /// <summary>
        /// Removes path as a file or, failing that, as a directory tree. When neither exists,
        /// nothing is removed but the deletion message is still logged.
        /// </summary>
        private void deleteFolder(OzSynchronizedFolder folder, string path)
        {
            folder.Watcher.EnableRaisingEvents = false;

            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                // Delete the directory if it exists
                else if (Directory.Exists(path))
                {
                    // The recursive flag removes the contents too; without it a non-empty
                    // directory would throw an IOException.
                    Directory.Delete(path, true);
                }
            }
            catch
            {
                // Any delete failure returns without logging; the finally below still runs and
                // re-enables events.
                return;
            } 
            finally
            {
                folder.Watcher.EnableRaisingEvents = true;
            }

            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Info, "The following file/folder has been deleted: " + path);
        }

        /// <summary>
        /// Moves a file or directory from oldPath to newPath with events off. Each outcome is
        /// logged, and no exception leaves this method.
        /// </summary>
        private void renameFolder(OzSynchronizedFolder folder, string oldPath, string newPath)
        {
            folder.Watcher.EnableRaisingEvents = false;

            try
            {
                // Check if the paths are valid before performing the rename
                if (string.IsNullOrWhiteSpace(oldPath) || string.IsNullOrWhiteSpace(newPath))
                {
                    OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, "Rename failed because the old path or new path is null or empty. Old path: " + oldPath + ", New path: " + newPath);
                    return; // Exit the function if paths are null or empty
                }

                // Check if the source path exists and is a file or directory, then perform the rename
                if (File.Exists(oldPath))
                {
                    // File.Move throws if newPath already exists; that case lands in the catch
                    // below and is logged.
                    File.Move(oldPath, newPath);

                    OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Info, "The following file has been renamed. Old path: " + oldPath + ", New path: " + newPath);
                }
                else if (Directory.Exists(oldPath))
                {
                    // Directory.Move likewise throws when the destination exists or lies inside
                    // the source.
                    Directory.Move(oldPath, newPath);

                    OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Info, "The following folder has been renamed. Old path: " + oldPath + ", New path: " + newPath);
                }
                else
                {
                    OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Warning, "Rename failed because the source path does not exist. Old path: " + oldPath + ", New path: " + newPath);
                }
            }
            catch (Exception ex)
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, $"Failed to rename path. {ex.Message} Old path: {oldPath}, New path: {newPath}");
            }
            finally
            {
                folder.Watcher.EnableRaisingEvents = true;
            }
        }


        /// <summary>
        /// This function matches the posted folder or file path to the saved paths. If a matching folder or file exists we return with that (SynchronizedFolder object).
        /// In the other case we return null and no folder or file will be synchronized.
        /// </summary>
        private OzSynchronizedFolder getSynchronizedFolder(string path)
        {
            // The Uri constructor needs an absolute path and throws UriFormatException otherwise.
            var pathUri = new Uri(path);

            // Entries are tried in the order the manager returns them, and the first match wins.
            var synchronizedFolders = OzSynchronizedFolderManager.Instance.Select().Query();
            foreach (var folder in synchronizedFolders)
            {
                // A file entry matches only on exact string equality with the posted path, so a
                // difference in letter case or separator style is not a match here.
                if (folder.Type == FileOrDir.File && folder.ConfigPath == path)
                {
                    return folder;
                }

                // Every entry gets the prefix test, including a file entry whose path was not an
                // exact match.
                if (isSubFolderOf(pathUri, folder))
                {
                    return folder;
                }
            }

            return null;
        }

        private bool isSubFolderOf(Uri pathUri, OzSynchronizedFolder folder)
        {
            Uri baseUri = null;
            // The trailing directory separator (a backslash on Windows) makes IsBaseOf treat the entry as a folder. For example,
            // C:\cfg\ is the base of C:\cfg\a.txt but not of C:\cfg2\a.txt.
            if (!folder.ConfigPath.EndsWith(Path.DirectorySeparatorChar))
            {
                baseUri = new Uri(folder.ConfigPath + Path.DirectorySeparatorChar);
            }
            else
            {
                baseUri = new Uri(folder.ConfigPath);
            }

            // IsBaseOf compares the full base path, so a trailing separator on the base is what
            // limits matches to paths inside the folder.
            if (baseUri.IsBaseOf(pathUri))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Covers online computers other than this one and returns true when at least one event was
        /// moved for any of them.
        /// </summary>
        public bool MoveFailedFileEventsToSendingQueue()
        {
            var items = OzClusterComputerManager.Instance.Select().Where(x => x.State == OzComputerState.Online && x.ID != OzClusterComputerManager.Instance.MyComputer.ID).Query();
            bool moved = false;
            foreach (var item in items)
            {
                if (!item.FailedToSendFileEvents.IsEmpty)
                {
                    // The call sits before || so it still runs for every computer after moved has
                    // become true.
                    moved = MoveFailedFileEventsToSendingQueue(item) || moved;
                }
            }
            return moved;
        }

        /// <summary>
        /// Returns false for a null computer, for this computer, or when nothing has failed;
        /// otherwise returns true only when at least one event went back to the sending queue.
        /// </summary>
        public bool MoveFailedFileEventsToSendingQueue(OzClusterComputer computer)
        {
            if (computer == null)
            {
                return false;
            }

            if (computer.ID == OzClusterComputerManager.Instance.MyComputer.ID)
            {
                return false;
            }

            if (computer.FailedToSendFileEvents.IsEmpty)
            {
                return false;
            }

            bool moved = false;
            try
            {
                foreach (var kvp in computer.FailedToSendFileEvents)
                {
                    var key = kvp.Key;
                    // Entries whose CanRetryNow is false stay in the failed map for a later pass.
                    if (!kvp.Value.CanRetryNow())
                    {
                        continue;
                    }

                    // Losing the TryRemove means another thread already took this entry, so it is
                    // skipped.
                    if (!computer.FailedToSendFileEvents.TryRemove(key, out var transferItem))
                    {
                        continue;
                    }

                    var fsArgs = transferItem?.EventArgs;
                    if (fsArgs == null || string.IsNullOrWhiteSpace(fsArgs.FullPath))
                    {
                        continue;
                    }

                    // A non-delete event whose file has vanished is dropped, since it has already
                    // been removed and has no content left to send. Delete events are requeued
                    // regardless.
                    if (fsArgs.ChangeType != WatcherChangeTypes.Deleted && !File.Exists(fsArgs.FullPath))
                    {
                        OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Info, $"File does not exist anymore. Removing from failed events. Computer: {computer.IPAddress}, File: {fsArgs.FullPath}, Change type: {fsArgs.ChangeType}");
                        continue;
                    }

                    // TryAdd fails when the sending queue already holds this key. The queued entry
                    // is kept and this failed one is discarded.
                    if (!computer.SendingFileEvents.TryAdd(GetKey(transferItem), transferItem))
                    {
                        OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Info, $"Could not enqueue file event back to sending queue because there is already a newer event for the same file. Computer: {computer.IPAddress}, File: {fsArgs.FullPath}, Change type: {fsArgs.ChangeType}");
                        continue;
                    }

                    // Moving only enqueues the event. Draining happens the next time
                    // SendFileEventsUnsafe runs for this computer, which SendFileEventsUnsafeAsync
                    // allows even with an empty list as long as the queue is not empty.
                    moved = true;
                    OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Info, $"Moving failed file event back to sending queue. Computer: {computer.IPAddress}, File: {fsArgs.FullPath}, Change type: {fsArgs.ChangeType}");
                }
            }
            catch (Exception ex)
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, "Error while moving failed file events to sending queue. " + ex.Message + " Computer: " + computer.IPAddress);
            }
            return moved;
        }

        #endregion

        #region Send synchronized files

        /// <summary>
        /// Sends the Cluster configurations and files we need to synchronize to Slave computers after a Master is elected.
        /// </summary>
        public List<OzClusterComputer> SendConfigsAndSynchronizedFilesToSlaves(List<OzClusterComputer> ignore = null)
        {
            // Holds the computers a send was scheduled for, not the ones that confirmed delivery.
            List<OzClusterComputer> success = new List<OzClusterComputer>();
            var computers = OzClusterComputerManager.Instance.Select().Where(x => x.State == OzComputerState.Online && x.ID != OzClusterComputerManager.Instance.MyComputer.ID).Query();
            if (computers.Count == 0)
            {
                // Passing any ignore list, even an empty one, suppresses the warning.
                if (ignore == null)
                {
                    OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Warning, "Could not find any slave computers on the network. Cannot send configuration to them.");
                }
                return success;
            }

            var ips = new StringBuilder();
            foreach (var computer in computers)
            {
                if (ignore != null && ignore.Contains(computer)) continue;

                ips.Append(computer.IPAddress.ToString() + ";");
            }

            // The count is for all online computers, ignored ones included, while the IP list
            // leaves ignored ones out. For example, 3 online with 1 ignored logs 3 with two
            // addresses.
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Info, "Sending configuration to " + computers.Count.ToString() + " online slave computer(s): " + ips.ToString());

            // Serialized once and shared by every slave. A null result means serialization failed,
            // and no computer is scheduled.
            string msg = OzClusterConfigSynchronizer.Instance.GetPersistentDataToSend();
            if (msg == null) return success;

            foreach (var computer in computers)
            {
                if (ignore != null && ignore.Contains(computer)) continue;

                // SendConfigToSlave only schedules a background job, so being added to success
                // does not mean the send has finished.
                SendConfigToSlave(computer, msg);
                success.Add(computer);
            }

            return success;
        }


        /// <summary>
        /// Sends the Cluster configurations and files we need to synchronize to Slave computers after a Master is elected.
        /// </summary>
        public void SendConfigToSlave(OzClusterComputer slave, string msg = null)
        {
            // Runs on the background network thread. The configuration message goes first, then
            // the full file resync, and msg is built lazily when the caller passed none.
            OzFeatureBackground.Instance.BackgroundThreadNetwork.RunJobAsync("OzClusterConfigSynchronizer/SendConfigToSlave", () =>
            {
                msg = msg ?? GetPersistentDataToSend();
                if (msg == null)
                {
                    return;
                }

                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Info, "Sending configuration to " + slave.IPAddress + ".");

                OzClusterManager.Instance.SendToComputer(slave, "config", msg);

                // That method checks at run time that this node is master, so the file part is
                // skipped if the role changed after scheduling.
                SendSynchronizedFilesAndDirectoriesToComputer(slave);
            });


        }

        /// <summary>
        /// Full file resync for one computer, done only by the master and never to itself. It
        /// replaces whatever was pending with a Created event for every file of every synchronized
        /// entry.
        /// </summary>
        public void SendSynchronizedFilesAndDirectoriesToComputer(OzClusterComputer computer)
        {
            var myComputer = OzClusterComputerManager.Instance.MyComputer;
            if (myComputer == null)
            {
                return;
            }

            if (myComputer.CurrentRole != OzClusterNodeRole.Master)
            {
                return;
            }

            if (computer.ID == OzClusterComputerManager.Instance.MyComputer.ID)
            {
                // Do not send configs to myself
                return;
            }

            // Both maps are cleared because the complete list built below covers every file,
            // making pending and failed events for this computer redundant.
            computer.FailedToSendFileEvents.Clear();
            computer.SendingFileEvents.Clear();

            var list = new List<FileSystemEventArgs>();
            var synchronizedFolders = OzSynchronizedFolderManager.Instance.Select().Query();
            foreach (var folder in synchronizedFolders)
            {
                var items = GetFileEventsForSynchronizedFolder(folder);
                list.AddRange(items);
            }

            // Runs on the calling thread. If another worker is already draining this computer, the
            // events stay queued for that worker and this call returns false.
            SendFileEventsUnsafe(computer, list);
        }

        /// <summary>
        /// Builds synthetic Created events: one for a file entry's ConfigPath, one per file from
        /// ListFilesRecursive for a directory entry, and none for any other type. Each path is
        /// split back into directory and name; for example, C:\cfg\a.txt gives C:\cfg and a.txt,
        /// which FullPath joins again.
        /// </summary>
        private List<FileSystemEventArgs> GetFileEventsForSynchronizedFolder(OzSynchronizedFolder folder)
        {
            var files =
                        folder.Type == FileOrDir.File ? new List<string>() { folder.ConfigPath } :
                        folder.Type == FileOrDir.Dir ? ZenbeNex.ListFilesRecursive(folder.ConfigPath) :
                        new List<string>();

            var items = files
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .Select(path => new FileSystemEventArgs(WatcherChangeTypes.Created, Path.GetDirectoryName(path), Path.GetFileName(path)))
                .ToList();

            return items;
        }

        /// <summary>
        /// Pushes filesystem event to all cluster computers and executes them on the remote computers.
        /// </summary>
        public void SendAndDeleteFilesOnRemoteComputers(List<FileSystemEventArgs> list)
        {
            // Only logs for a non-empty list; the loop below still runs for an empty list so that
            // already-queued events can be flushed.
            if (list.Count > 0)
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Info, $"File synchronization. Pushing {list.Count} files/folders to slave nodes.");
            }

            var computers = OzClusterComputerManager.Instance.Select().Where(x => x.State == OzComputerState.Online && x.ID != OzClusterComputerManager.Instance.MyComputer.ID).Query();
            foreach (var computer in computers)
            {
                // Each computer gets its own background job, and all jobs share the same list
                // instance.
                SendFileEventsUnsafeAsync(computer, list);
            }
        }

        /// <summary>
        /// Pushes every file of a synchronized folder to all other online computers.
        /// </summary>
        public void SendFolderToAllComputers(OzSynchronizedFolder folder)
        {
            // Every file in the entry is sent as a Created event, which the receiving side saves
            // as an upload.
            SendAndDeleteFilesOnRemoteComputers(GetFileEventsForSynchronizedFolder(folder));
        }

        /// <summary>
        /// Schedules a drain for one computer. An empty list is scheduled only when no worker is
        /// running and the queue holds events. For example, with an empty list and a busy worker
        /// this returns at once; with an empty list, an idle worker and 2 queued events a job is
        /// started.
        /// </summary>
        public void SendFileEventsUnsafeAsync(OzClusterComputer computer, List<FileSystemEventArgs> fsEvents)
        {
            if (fsEvents.Count == 0)
            {
                if (computer.IsSendingFileEvents == 1)
                {
                    return;
                }

                bool hasSendingFileEvents = computer.SendingFileEvents.Count > 0;
                if (!hasSendingFileEvents)
                {
                    return;
                }
            }

            OzFeatureBackground.Instance.BackgroundThreadNetwork.RunJobAsync("OzClusterConfigSynchronizer/SendFileEventsUnsafeAsync", () =>
            {
                // A false result means another worker held the sending flag, so these events were
                // only queued for it.
                if (!SendFileEventsUnsafe(computer, fsEvents))
                {
                    OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Info, $"File events added to synchronization queue. Computer: {computer.IPAddress}, Added: {fsEvents.Count}, Total: {computer.SendingFileEvents.Count}");
                }
            });
        }


        /// <summary>
        /// Two phases: first enqueue every event under the computer's lock, then try to become the
        /// only drainer. Keys come from GetKey, so a later event for the same path replaces an
        /// earlier one; for example, Changed then Deleted on C:\cfg\a.txt leaves only the Deleted
        /// event.
        /// </summary>
        public bool SendFileEventsUnsafe(OzClusterComputer computer, IEnumerable<FileSystemEventArgs> fsEvents)
        {
            lock (computer.SendingFileEventsLock)
            {
                foreach (var fsArgs in fsEvents)
                {
                    if (fsArgs == null || string.IsNullOrWhiteSpace(fsArgs.FullPath))
                    {
                        continue;
                    }

                    var transferItem = new FileTransferItem(fsArgs);
                    var key = GetKey(transferItem);
                    computer.SendingFileEvents[key] = transferItem;
                }
            }

            // CompareExchange sets the flag from 0 to 1 and returns the previous value, so a
            // non-zero result means another thread is already draining this computer.
            if (Interlocked.CompareExchange(ref computer.IsSendingFileEvents, 1, 0) != 0)
            {
                return false;
            }

            bool acquired = false;
            try
            {
                ProcessSendingFileEvents(computer);
                // Set only after draining completes. If ProcessSendingFileEvents throws, the
                // exception propagates and the finally still clears the flag, so the computer is
                // not left marked busy.
                acquired = true;
            }
            finally
            {
                Interlocked.Exchange(ref computer.IsSendingFileEvents, 0);
            }
            return acquired;
        }

        private void ProcessSendingFileEvents(OzClusterComputer computer)
        {
            // Each event is removed before it is handled, and failures go to the failed map rather
            // than back into this queue. The loop therefore ends once producers stop adding.
            while (!computer.SendingFileEvents.IsEmpty)
            {

                // Pick a key atomically-ish (visit under concurrency: we'll re-check below).
                var key = computer.SendingFileEvents.Keys.FirstOrDefault();
                // FirstOrDefault yields null when the queue emptied between the IsEmpty test and
                // this read.
                if (key == null)
                {
                    break;
                }

                // Another thread removed this key first; the loop picks another.
                if (!computer.SendingFileEvents.TryRemove(key, out var transferItem))
                {
                    continue;
                }

                var fsArgs = transferItem?.EventArgs;
                if (fsArgs == null || string.IsNullOrWhiteSpace(fsArgs.FullPath))
                {
                    continue;
                }

                // Renamed and Deleted get their own handlers, and every other change type is
                // treated as a create or change, which uploads the file.
                switch (fsArgs.ChangeType)
                {
                    case WatcherChangeTypes.Renamed:
                        HandleFileEventRenamed(computer, transferItem);
                        break;

                    case WatcherChangeTypes.Deleted:
                        HandleFileEventDeleted(computer, transferItem);
                        break;

                    case WatcherChangeTypes.Created:
                    case WatcherChangeTypes.Created | WatcherChangeTypes.Deleted: // Sometimes created events are reported as deleted and created events at the same time
                    case WatcherChangeTypes.Changed:
                    default:
                        HandleFileEventCreatedOrChanged(computer, transferItem);
                        break;
                }
            }
        
        }

        /// <summary>
        /// Uploads the file to the computer. A missing file or a self-target is dropped, a success
        /// is logged, and a failure is retried through the failed map until the retry counter
        /// refuses, at which point an alert is raised.
        /// </summary>
        private void HandleFileEventCreatedOrChanged(OzClusterComputer computer, FileTransferItem transferItem)
        {
            var fsArgs = transferItem.EventArgs;

            if (!File.Exists(fsArgs.FullPath))
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Info, $"The file no longer exists. Removing from queue. Computer: {computer.IPAddress}, Path: {fsArgs.FullPath}, Change type: {fsArgs.ChangeType}");
                return;
            }

            if (computer == OzClusterComputerManager.Instance.MyComputer)
            {
                // Do not send configs to myself
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, $"Attempted to send file to self. Removing from queue. Path: {fsArgs.FullPath}, Change type: {fsArgs.ChangeType}");
                return;
            }

            var key = GetKey(transferItem);
            computer.FailedToSendFileEvents.TryRemove(key, out _);

            OzPostData sendingPost = new OzPostData(computer.IPAddress, computer.Port);
            var queryString = CreateQueryString(fsArgs);

            var success = OzClusterHttpClient.PostFile(computer, sendingPost, queryString, out var error, out var isIOError);
            if (success)
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Info, $"File sent successfully. Computer: {computer.IPAddress}, Path: {fsArgs.FullPath}, Change type: {fsArgs.ChangeType}");
                return;
            }

            // The isIOError flag from the post only changes the wording of the log and alert text.
            var reason = isIOError ? "Failed to send file due to I/O error." : "Failed to send file.";
            // A failed upload of a file that has since disappeared is dropped rather than retried.
            if (!File.Exists(fsArgs.FullPath))
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Warning, $"{reason} The file no longer exists. Computer: {computer.IPAddress}, Error: {error}, Path: {fsArgs.FullPath}, Change type: {fsArgs.ChangeType}");
                return;
            }

            // When TryIncrementRetryCounter returns false, the event is dropped for good and an
            // alert notification is sent.
            if (!transferItem.TryIncrementRetryCounter(error))
            {
                var alert = $"{reason} Retry limit reached. Computer: {computer.IPAddress}, Error: {error}, Path: {fsArgs.FullPath}, Change type: {fsArgs.ChangeType}";
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, alert);
                OzClusterManager.Instance.SendAlertNotification(OzClusterEvent.FileSyncError, alert);
                return;
            }

            // Parked here until CanRetryNow allows MoveFailedFileEventsToSendingQueue to put it
            // back in the sending queue.
            computer.FailedToSendFileEvents[key] = transferItem;
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Warning, $"{reason} It will be retried. Computer: {computer.IPAddress}, Next attempt: {transferItem.RetryInfo}, Error: {error}, Path: {fsArgs.FullPath}, Change type: {fsArgs.ChangeType}");

        }

        /// <summary>
        /// Sends a delete request with no file body, using Post instead of PostFile. Local
        /// existence is not checked, because the path is expected to be gone.
        /// </summary>
        private void HandleFileEventDeleted(OzClusterComputer computer, FileTransferItem transferItem)
        {
            var fsArgs = transferItem.EventArgs;
        
            if (computer == OzClusterComputerManager.Instance.MyComputer)
            {
                // Do not send configs to myself
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, "Attempted to send path delete request to self. Removing from queue. Path: " + fsArgs.FullPath);
                return;
            }

            var key = GetKey(transferItem);
            computer.FailedToSendFileEvents.TryRemove(key, out _);

            OzPostData sendingPost = new OzPostData(computer.IPAddress, computer.Port);
            var queryString = CreateQueryString(fsArgs);

            var success = OzClusterHttpClient.Post(computer, sendingPost, queryString, out var error);
            if (success)
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Info, "Path delete request sent successfully. Computer: " + computer.IPAddress + ", Path: " + fsArgs.FullPath);
                return;
            }

            if (!transferItem.TryIncrementRetryCounter(error))
            {
                var alert = $"Failed to send path delete request. Retry limit reached. Computer: {computer.IPAddress}, Error: {error}, Path: {fsArgs.FullPath}";
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, alert);
                OzClusterManager.Instance.SendAlertNotification(OzClusterEvent.FileSyncError, alert);
                return;
            }

            computer.FailedToSendFileEvents[key] = transferItem;
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Warning, $"Failed to send path delete request. It will be retried. Computer: {computer.IPAddress}, Error: {error}, Path: {fsArgs.FullPath}");
        }

        /// <summary>
        /// Needs RenamedEventArgs, because the receiving side requires oldpath, which only
        /// OldFullPath supplies. A Renamed change type carried on plain event args is dropped.
        /// </summary>
        private void HandleFileEventRenamed(OzClusterComputer computer, FileTransferItem transferItem)
        {
            var fsArgs = transferItem.EventArgs;
            if (fsArgs is not RenamedEventArgs renamedArgs)
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, $"Received a rename event with invalid event args type. Removing from queue. Computer: {computer.IPAddress}, Path: {fsArgs.FullPath}, Change type: {fsArgs.ChangeType}");
                return;
            }

            if (computer == OzClusterComputerManager.Instance.MyComputer)
            {
                // Do not send configs to myself
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, "Attempted to send path rename request to self. Removing from queue. Path: " + renamedArgs.FullPath + ", Old path: " + renamedArgs.OldFullPath);
                return;
            }

            var key = GetKey(transferItem);
            computer.FailedToSendFileEvents.TryRemove(key, out _);

            OzPostData sendingPost = new OzPostData(computer.IPAddress, computer.Port);
            var queryString = CreateQueryString(renamedArgs);

            var success = OzClusterHttpClient.Post(computer, sendingPost, queryString, out var error);
            if (success)
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Info, $"Path rename request sent successfully. Computer: {computer.IPAddress}, Path: {renamedArgs.FullPath}, Old path: {renamedArgs.OldFullPath}");
                return;
            }

            if (!transferItem.TryIncrementRetryCounter(error))
            {
                var alert = $"Failed to send path rename request. Retry limit reached. Computer: {computer.IPAddress}, Error: {error}, Path: {renamedArgs.FullPath}, Old path: {renamedArgs.OldFullPath}";
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, alert);
                OzClusterManager.Instance.SendAlertNotification(OzClusterEvent.FileSyncError, alert);
                return;
            }

            computer.FailedToSendFileEvents[key] = transferItem;
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Warning, $"Failed to send path rename request. It will be retried. Computer: {computer.IPAddress}, Next attempt: {transferItem.RetryInfo}, Error: {error}, Path: {renamedArgs.FullPath}, Old path: {renamedArgs.OldFullPath}");
        }

        /// <summary>
        /// Maps the change type to the action the receiver switches on. Deleted gives delete and
        /// Renamed gives rename; everything else, including the combined Created|Deleted value,
        /// gives file. For example, Changed on C:\cfg\a.txt yields action=file and
        /// path=C:\cfg\a.txt.
        /// </summary>
        private NameValueCollection CreateQueryString(FileSystemEventArgs fsArgs)
        {
            var action = fsArgs.ChangeType switch
            {
                WatcherChangeTypes.Deleted => "delete",
                WatcherChangeTypes.Renamed => "rename",
                _ => "file",
            };

            var queryString = new NameValueCollection
            {
                { "action", action },
                { "path", fsArgs.FullPath }
            };

            // oldpath is added only for rename events, matching the key the receiving side
            // requires for its rename branch.
            if (fsArgs is RenamedEventArgs renamed)
            {
                queryString.Add("oldpath", renamed.OldFullPath);
            }

            return queryString;
        }

        /// <summary>
        /// A rename is keyed on both paths, for example C:\cfg\a.txt-&gt;C:\cfg\b.txt. This gives
        /// it a queue slot separate from a create or change keyed on C:\cfg\b.txt alone.
        /// </summary>
        private static string GetKey(FileTransferItem transferItem)
        {
            if (transferItem.EventArgs is RenamedEventArgs renamed)
            {
                return renamed.OldFullPath + "->" + renamed.FullPath;
            }

            return transferItem.EventArgs.FullPath;
        }

        #endregion

        #region Send and receive config

        /// <summary>
        /// Saves the configuration items we have received from the Master computer.
        /// </summary>
        public void SetConfigs(OzClusterMessage clusterConfig)
        {
            // The lists are replaced one after another. An exception part-way leaves the earlier
            // lists replaced and the later ones unchanged, and it is logged rather than thrown.
            try
            {
                OzClusterComputerManager.Instance.SerializedItemList = clusterConfig.Computers;
                OzClusterIPManager.Instance.SerializedItemList = clusterConfig.IPAddresses;
                OzSynchronizedServiceManagerSelected.Instance.SerializedItemList = clusterConfig.Services;

                // The folder list is swapped under FileSyncLock, so it cannot change while a
                // received path is being matched and applied.
                lock (FileSyncLock)
                {
                    OzSynchronizedFolderManager.Instance.SerializedItemList = clusterConfig.ServiceConfigs;
                }

                OzAppCluster.Instance.AlertManager.SerializedItemList = clusterConfig.Alerts;
            }
            catch (Exception ex)
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, "Received configuration could not be set. Reason: " + ex.Message);
            }
        }

        public string GetPersistentDataToSend()
        {
            try
            {
                // Packs the same five lists that SetConfigs unpacks on the receiving node. A
                // serialization failure returns null, which the send methods treat as nothing to
                // send.
                return OzSerialize.SerializeJsonEnvToString(
                    new OzClusterMessage
                    {
                        Computers = OzClusterComputerManager.Instance.SerializedItemList,
                        IPAddresses = OzClusterIPManager.Instance.SerializedItemList,
                        Services = OzSynchronizedServiceManagerSelected.Instance.SerializedItemList,
                        ServiceConfigs = OzSynchronizedFolderManager.Instance.SerializedItemList,
                        Alerts = OzAppCluster.Instance.AlertManager.SerializedItemList,
                    });
            }
            catch (Exception ex)
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, "Configuration to send could not be created. Reason: " + ex.Message);
                return null;
            }
        }

        #endregion
    }
}
