/*
 * Event data carrying a parent directory path and the list of entries reported for it.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzFileSystemWatcherArgs : EventArgs
    {
        public List<OzFileSystemDirectoryEntry> Information { get; private set; }
        public string ParentDir { get; private set; }

        public OzFileSystemWatcherArgs(string parentDir, List<OzFileSystemDirectoryEntry> information)
        {
            ParentDir = parentDir;
            Information = information;
        }
    }
}
