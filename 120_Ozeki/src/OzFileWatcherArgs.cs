/*
 * Read-only event data handed to subscribers of the wrapper's file events. It holds the change
 * type, full path and name, plus the previous path and name for renames, all set once in the
 * constructors.
 */
using System;
using System.IO;

namespace Ozeki
{
    public class OzFileWatcherEventArgs : EventArgs
    {
        public WatcherChangeTypes ChangeType { get; private set; }
        public string FullPath { get; private set; }
        public string Name { get; private set; }

        public OzFileWatcherEventArgs(WatcherChangeTypes changeType, string path, string name)
        {
            ChangeType = changeType;
            FullPath = path;
            Name = name;
        }
    }

    /// <summary>
    /// Used only for rename notifications.
    /// </summary>
    public class OzFileWatcherRenamedArgs : OzFileWatcherEventArgs
    {
        public string OldFullPath { get; private set; }
        public string OldName { get; private set; }

        public OzFileWatcherRenamedArgs(WatcherChangeTypes changeType, string path, string name, string oldPath, string oldName)
            : base(changeType, path, name)
        {
            OldFullPath = oldPath;
            OldName = oldName;
        }
    }
}
