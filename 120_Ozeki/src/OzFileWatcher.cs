/*
 * Wraps a FileSystemWatcher and re-raises its created, changed, deleted and renamed notifications
 * as its own events. This wrapper is the sender, and the event data is copied into Ozeki argument
 * types. The constructor attaches the handlers, but nothing is raised until StartWatcher turns
 * event raising on, and StopWatcher pauses it again. After Dispose the inner watcher is null, the
 * getters return empty values, and the setters, StartWatcher and StopWatcher do nothing.
 */
using System;
using System.IO;

namespace Ozeki
{
    /// <summary>
    /// FileSystemWatcher wrapper class
    /// </summary>
    public class OzFileWatcher : IOzFileWatcher, IDisposable
    {
        /// <summary>
        /// Null after Dispose; every member checks it before use.
        /// </summary>
        public FileSystemWatcher FileWatcher { private set; get; }

        public string Path
        {
            get
            {
                // Gives an empty string instead of an exception once the watcher has been
                // disposed.
                return (FileWatcher != null) ? FileWatcher.Path : string.Empty;
            }
            set
            {
                if (FileWatcher != null)
                {
                    FileWatcher.Path = value;
                }
            }
        }

        public string Filter
        {
            get
            {
                return (FileWatcher != null) ? FileWatcher.Filter : string.Empty;
            }
            set
            {
                if (FileWatcher != null)
                {
                    FileWatcher.Filter = value;
                }
            }
        }

        /// <summary>
        /// Watches all files in the directory, using the "*.*" filter.
        /// </summary>
        public OzFileWatcher(string path) : this(path, "*.*")
        {
        }

        public OzFileWatcher(string path, string filter)
        {
            // FileSystemWatcher throws if the path is empty or names a directory that does not
            // exist, so construction fails for such a path.
            FileWatcher = new FileSystemWatcher(path, filter);

            SubscribeEvents();
        }

        public void StartWatcher()
        {
            if (FileWatcher != null)
            {
                FileWatcher.EnableRaisingEvents = true;
            }
        }

        public void StopWatcher()
        {
            if (FileWatcher != null)
            {
                FileWatcher.EnableRaisingEvents = false;
            }
        }

        public bool IncludeSubdirectories
        {
            set
            {
                if (FileWatcher != null)
                {
                    FileWatcher.IncludeSubdirectories = value;
                }
            }
            get
            {
                // Reports false after disposal.
                return (FileWatcher != null) ? FileWatcher.IncludeSubdirectories : false;
            }
        }

        /// <summary>
        /// SynchronizingObject is not set, so handlers run on the threads FileSystemWatcher uses
        /// for its callbacks, not on the thread that started the watcher.
        /// </summary>
        public event EventHandler<OzFileWatcherEventArgs> OnChanged;
        public event EventHandler<OzFileWatcherEventArgs> OnCreated;
        public event EventHandler<OzFileWatcherEventArgs> OnDeleted;
        public event EventHandler<OzFileWatcherRenamedArgs> OnRenamed;

        private void SubscribeEvents()
        {
            if (FileWatcher != null)
            {
                FileWatcher.Created += FileWatcher_Created;
                FileWatcher.Changed += FileWatcher_Changed;
                FileWatcher.Renamed += FileWatcher_Renamed;
                FileWatcher.Deleted += FileWatcher_Deleted;
            }
        }

        private void UnsubscribeEvents()
        {
            if (FileWatcher != null)
            {
                FileWatcher.Created -= FileWatcher_Created;
                FileWatcher.Changed -= FileWatcher_Changed;
                FileWatcher.Renamed -= FileWatcher_Renamed;
                FileWatcher.Deleted -= FileWatcher_Deleted;
            }
        }

        private void FileWatcher_Created(object sender, FileSystemEventArgs e)
        {
            var args = CreateEventArgs(e);
            OnCreated.Raise(this, args);
        }

        private void FileWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            var args = CreateEventArgs(e);
            OnDeleted.Raise(this, args);
        }

        private void FileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            var args = CreateEventArgs(e);
            OnChanged.Raise(this, args);
        }

        /// <summary>
        /// Renames get their own argument type, which also carries the old path and old name.
        /// </summary>
        private void FileWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            var args = CreateRenamedArgs(e);
            OnRenamed.Raise(this, args);
        }

        /// <summary>
        /// Copies the change type, full path and name, so subscribers never receive the framework's
        /// event arguments.
        /// </summary>
        private OzFileWatcherEventArgs CreateEventArgs(FileSystemEventArgs e)
        {
            return new OzFileWatcherEventArgs(e.ChangeType, e.FullPath, e.Name);
        }

        private OzFileWatcherRenamedArgs CreateRenamedArgs(RenamedEventArgs e)
        {
            return new OzFileWatcherRenamedArgs(e.ChangeType, e.FullPath, e.Name, e.OldFullPath, e.OldName);
        }

        public void Dispose()
        {
            if (FileWatcher != null)
            {
                // Handlers are detached before the watcher is disposed so it no longer references
                // this wrapper. A second Dispose finds null and does nothing.
                UnsubscribeEvents();
                FileWatcher.Dispose();
                FileWatcher = null;
            }
        }
    }
}
