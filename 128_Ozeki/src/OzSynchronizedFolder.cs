/*
 * Watches one configured file or directory and collects the change events it raises, so that a
 * periodic sync job can take them and send them to other cluster computers. Setting ConfigPath
 * disposes any previous watcher and clears pending events. It then creates a new
 * FileSystemWatcher: for a file it filters on the file name, for a directory it watches
 * recursively. Events are recorded only while this node is the started cluster master, and only
 * one event is kept per full path. Callers drain the pending list through GetAndClearFileArgs,
 * under the same lock the watcher handler uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;


namespace Ozeki
{
    [OzA_ListHeader("SynchronizedFolders", IndexVisible = OzVisibility.Hidden, EmptyRowVisible = OzVisibility.Hidden, Label = "Synchronized folders")]
    [OzA_Icon("OzSystemConfig_icon.svg")]
    [OzA_NiceTypeName("Synchronized folder", ShortName = "Synced")]
    [DataContract(Name = "OzServiceConfig", Namespace = "Ozeki")]
    [OzA_FormHeader(
        DescriptionLabel = "Setting up a synchronized folder will help you share your "
                            + "configurations with other computers in the cluster. "
                            + "Modifications in the config files will be synchronized "
                            + "on the slave computers immediately."
        )]
    public class OzSynchronizedFolder : OzManagedItemWithName, IDisposable
    {
        private string _configPath;
        private object _sync;
        /// <summary>
        /// Pending events, at most one per FullPath; always accessed under sync.
        /// </summary>
        private List<FileSystemEventArgs> _eventArgs;

        [OzA_List("Configuration path")]
        [OzA_Form("ConfigPath",
        Type = typeof(OzGPC_TextBox),
        Label = "Path",
        Description = "Please provide a file or directory path.",
        GroupBox = "Folder",
        CSSStyle = "width: 280px;",
        Popup = "The absolute path of the directory, "
                + "which contains the configuration "
                + "files for the service.")]
        [OzA_Validator(typeof(OzValidator_Path))]
        [DataMember(Name = "ConfigPath")]
        public string ConfigPath
        {
            get { return _configPath; }
            set
            {
                setConfigPath(value);
            }
        }

        /// <summary>
        /// Creates the list when it is null. Otherwise it empties the list, so no event from a
        /// previous path survives a path change.
        /// </summary>
        private void resetEventArgs()
        {
            lock (sync)
            {
                if (_eventArgs == null)
                {
                    _eventArgs = new List<FileSystemEventArgs>();
                    return;
                }

                _eventArgs.Clear();
            }
        }

        /// <summary>
        /// Assigning the same path again returns here, keeping the running watcher and its pending
        /// events.
        /// </summary>
        private void setConfigPath(string value)
        {
            if (_configPath == value)
            {
                return;
            }

            _configPath = value;

            // Events are cleared and the old watcher is disposed before the new path is examined.
            // A null or empty path therefore leaves Watcher null, and no handlers are attached.
            resetEventArgs();
            DisposeWatcher();

            if (string.IsNullOrEmpty(_configPath))
            {
                return;
            }

            // Create watcher for directory
            if (System.IO.Directory.Exists(_configPath))
            {
                createWatcherForDir();
            }
            // Create watcher for config file
            else if (System.IO.File.Exists(_configPath))
            {
                createWatcherForFile();
            }
            // Config file not found!
            else
            {
                // A missing path gets an unconfigured watcher with raising never enabled, so the
                // handlers attached below do not fire. IsPathExist false lets the manager drop
                // this entry at startup, and Type keeps its previous value.
                Watcher = new FileSystemWatcher();
                IsPathExist = false;
            }

            // Create watcher function
            Watcher.NotifyFilter = NotifyFilters.FileName
                                   | NotifyFilters.DirectoryName
                                   | NotifyFilters.Size
                                   | NotifyFilters.LastWrite
                ;

            // Add event handlers
            Watcher.Changed += Watcher_Changed;
            // All four change kinds go to one handler, which tells them apart by ChangeType.
            Watcher.Deleted += Watcher_Changed;
            Watcher.Created += Watcher_Changed;
            Watcher.Renamed += Watcher_Changed;
        }

        private void createWatcherForFile()
        {
            if(System.IO.File.Exists(_configPath))
            {
                // A file is watched through its containing directory, filtered to its name: a file
                // "app.xml" in folder "cfg" watches "cfg" with the filter "app.xml".
                Watcher = new FileSystemWatcher(Path.GetDirectoryName(_configPath), System.IO.Path.GetFileName(_configPath));
                IsPathExist = true;
                Watcher.EnableRaisingEvents = true;
            }
            else
            {
                Watcher = new FileSystemWatcher();
                IsPathExist = false;
            }
            Type = FileOrDir.File;
        }

        private void createWatcherForDir()
        {
            if(System.IO.Directory.Exists(_configPath))
            {
                Watcher = new FileSystemWatcher(_configPath);
                IsPathExist = true;
                Watcher.EnableRaisingEvents = true;
            }
            else
            {
                Watcher = new FileSystemWatcher();
                IsPathExist = false;
            }
            // IncludeSubdirectories makes changes in nested folders reported as well.
            Watcher.IncludeSubdirectories = true;
            Type = FileOrDir.Dir;
        }

        /// <summary>
        /// Not serialized. It is set only by the path handling above, and the manager removes
        /// stored folders where it is false.
        /// </summary>
        internal bool IsPathExist { get; set; }

        public FileSystemWatcher Watcher { get; private set; }

        [DataMember(Name = "Type")]
        public FileOrDir Type { get; private set; }

        /// <summary>
        /// Lazily created on first use, because _sync is not assigned anywhere else.
        /// </summary>
        private object sync
        {
            get
            {
                return _sync ?? (_sync = new object());
            }
        }

        /// <summary>
        /// Keeps one entry per FullPath. A later event for the same path overwrites the earlier one
        /// in place, so a Created then Changed on one file leaves only the Changed event, at the
        /// original position. Null events and blank paths are ignored.
        /// </summary>
        private void AddOrReplaceFileEventArgs(FileSystemEventArgs fsEventArgs)
        {
            if (fsEventArgs == null || string.IsNullOrWhiteSpace(fsEventArgs.FullPath))
            {
                return;
            }

            lock (sync)
            {

                int index = _eventArgs.FindIndex(x => x.FullPath == fsEventArgs.FullPath);
                if (index >= 0)
                {
                    _eventArgs[index] = fsEventArgs;
                    return;
                }

                _eventArgs.Add(fsEventArgs);
            }
        }

        public void FileArgsClear()
        {
            lock (sync)
            {
                _eventArgs.Clear();
            }
        }

        /// <summary>
        /// The copy and the clear happen inside one lock. A concurrent event therefore lands either
        /// in the returned list or in the next one, never between them.
        /// </summary>
        public List<FileSystemEventArgs> GetAndClearFileArgs()
        {
            lock (sync)
            {
                List<FileSystemEventArgs> result = _eventArgs.ToList();
                _eventArgs.Clear();
                return result;
            }
        }

        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // On any node that is not the started master, events are discarded rather than queued.
            if (!OzClusterManager.Instance.IsStarted || OzClusterComputerManager.Instance.MyComputer.CurrentRole != OzClusterNodeRole.Master)
            {
                return;
            }

            // Rename events are recorded whether the new name is a file or a directory.
            if (e.ChangeType == WatcherChangeTypes.Renamed)
            {
                AddOrReplaceFileEventArgs(e);
                return;
            }

            // Be warned: this event is fired for an existing directory, when something is changed in it!
            if (System.IO.Path.GetExtension(e.FullPath) != string.Empty || !System.IO.Directory.Exists(e.FullPath))
            {
                // Kept when the path has an extension, even a folder such as "conf.d", or when it
                // is not an existing directory, which covers deleted items. Only existing
                // directories without an extension are skipped.
                AddOrReplaceFileEventArgs(e);
            }
        }

        public OzSynchronizedFolder()
        {
            _eventArgs = new List<FileSystemEventArgs>();
        }

        public OzSynchronizedFolder(string path)
            : this()
        {
            ConfigPath = path;
        }

        /// <summary>
        /// Restores the list if deserialization left it null, so that adding, clearing and draining
        /// events do not hit a null.
        /// </summary>
        protected override void OnDeserialized()
        {
            base.OnDeserialized();

            if (_eventArgs == null)
            {
                _eventArgs = new List<FileSystemEventArgs>();
            }
        }

        /// <summary>
        /// The watcher is disposed before the list is cleared, so no handler can add events after
        /// the clear.
        /// </summary>
        protected override void SafeDispose()
        {
            DisposeWatcher();

            FileArgsClear();

            base.SafeDispose();
        }

        /// <summary>
        /// Raising is disabled and the handlers detached before Dispose. Setting Watcher to null
        /// makes repeated calls return early.
        /// </summary>
        private void DisposeWatcher()
        {
            if (Watcher == null)
            {
                return;
            }

            Watcher.EnableRaisingEvents = false;
            Watcher.Changed -= Watcher_Changed;
            Watcher.Deleted -= Watcher_Changed;
            Watcher.Created -= Watcher_Changed;
            Watcher.Renamed -= Watcher_Changed;
            Watcher.Dispose();
            Watcher = null;
        }

    }
}
