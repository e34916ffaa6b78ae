/*
 * Root node of a brick's file tree, with path "/". The constructor subscribes to the provider's
 * watcher and file-data events and asks for the root listing. Each watcher event carries a parent
 * directory and its entries. CreateFileOrDir adds nodes for entries not yet in the tree, and
 * DeleteFileOrDir removes that parent's children that are missing from the listing. File-data
 * events go to the file node with the matching path, and SafeDispose removes both subscriptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ozeki.Common;
using Ozeki.Ext.FileManager;
using Ozeki.Ext.HW;

namespace Ozeki
{
    [OzA_NiceTypeName("File Manager lego drive")]
    public class OzFM_LegoDrive : OzFM_LegoDirectory
    {
        private static readonly char[] _separator = new[] { '/' };

        public override OzFM_ItemType Type 
        {
            get 
            {
                return OzFM_ItemType.Drive; 
            }
        }

        public override string GetIconPath()
        {
            return "EV3_Brick_TypeIcon.svg";
        }

        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        public OzFM_LegoDrive(OzFM parentDir, IOzFileSystemProvider legoConn) : base(parentDir, legoConn)
        {
            AbsolutePath = "/";
            _legoConn = legoConn;
            if(_legoConn == null)
            { return; }

            _legoConn.LegoFileSystemWatcher += LegoFileSystemWatcher;
            _legoConn.LegoFileData +=LegoConn_LegoFileData;
            // Passes null for the initial listing instead of a path.
            _legoConn.GetReadDirectory(null);
        }

        private void LegoConn_LegoFileData(object sender, OzFileSystemFileDataArgs e)
        {
            // A fileSize of -1 tells GetOzFM not to change the size of the node it finds.
            var fm = GetOzFM(e.FilePath, -1) as IOzFMFile;
            if(fm == null)
            { return; }

            fm.CallLegoFileData(e);  
        }

        private void LegoFileSystemWatcher(object sender, OzFileSystemWatcherArgs e)
        {
            // Adds new entries first, then prunes the entries that are gone, both from the same
            // event data.
            CreateFileOrDir(e);
            DeleteFileOrDir(e);
        }

        /// <summary>
        /// For each entry, GetOzFM returns the deepest existing node on the entry's path. If that
        /// node already has the entry's path, the entry is already in the tree and is skipped.
        /// Otherwise a new node is added under it. For example, with only /home present, the entry
        /// /home/prj finds /home and is added there.
        /// </summary>
        private void CreateFileOrDir(OzFileSystemWatcherArgs e)
        {
            foreach(var item in e.Information)
            {
                if(item.IsDir)
                {
                    var newParentDir = GetOzFM(item.AbsolutePath);
                    if(newParentDir == null)
                    { continue; }

                    if(newParentDir.AbsolutePath == item.AbsolutePath)
                    { continue; }

                    var newTempDir = new OzFM_LegoDirectory(newParentDir, _legoConn)
                    {
                        Name = item.Name,
                        AbsolutePath = item.AbsolutePath,
                        LastModified = DateTime.Now
                    };

                    newParentDir.Add(newTempDir);
                }
                else
                {
                    // Passing the size lets GetOzFM update the recorded size when the file already
                    // exists in the tree.
                    var newParentfile = GetOzFM(item.AbsolutePath, item.Size);
                    if (newParentfile == null)
                    { continue; }

                    if (newParentfile.AbsolutePath == item.AbsolutePath)
                    { continue; }

                    var newFile = new OzFM_LegoFile(newParentfile, _legoConn)
                    {
                        Name = item.Name,
                        AbsolutePath = item.AbsolutePath,
                        TotalSizeInBytes = item.Size,
                        LastModified = DateTime.Now
                    };
                    newParentfile.Add(newFile);
                }
            }

            
        }

        private void DeleteFileOrDir(OzFileSystemWatcherArgs e)
        {
            var fm = GetOzFM(e.ParentDir);
            if(fm == null)
            { return; }
            // Keeps every child of the listed parent whose AbsolutePath does not appear among the
            // event's entries.
            var removableItems = fm.Select().Query().FindAll(item => !e.Information.Exists(x => x.AbsolutePath == item.AbsolutePath));
            if(!removableItems.Any())
            { return; }

            fm.Remove(removableItems, true);
        }

        /// <summary>
        /// Splits the path on '/' and matches ever longer prefixes against the children's
        /// AbsolutePath, one level at a time. It stops at the first level that has no match and
        /// returns the deepest node found. It returns this drive when the path is empty or its
        /// first segment has no match. For example, with /home and /home/prj present,
        /// "/home/prj/a.rbf" returns /home/prj. When the node found is a file and a size other than
        /// -1 is given, the node's size is updated to match.
        /// </summary>
        private OzFM GetOzFM(string fullPath, long fileSize = -1)
        {
            int depth = 0;

            string[] array = fullPath.Split(_separator, StringSplitOptions.RemoveEmptyEntries);
            if (array.Length == 0)
            { return this; }
            
            string subPath = GetLegoSubPath(array, depth);


            OzFM foundItem = this.Select().Query().FirstOrDefault(x => x.AbsolutePath == subPath); 
            if (foundItem == null)
            {
                return this;
            }
            depth++;

            for (; depth < array.Length; depth++)
            {
                subPath = GetLegoSubPath(array, depth);
                OzFM item = foundItem.Select().Query().FirstOrDefault(x => x.AbsolutePath == subPath);
                if (item == null)
                {
                    break;
                }
                foundItem = item;
            }

            if (foundItem.Type == OzFM_ItemType.File && foundItem.TotalSizeInBytes != fileSize && fileSize != -1)
            {
                foundItem.TotalSizeInBytes = fileSize;
            }
            return foundItem;
        }

        /// <summary>
        /// Unsubscribes first, so the provider no longer calls handlers on a disposed drive.
        /// </summary>
        protected override void SafeDispose()
        {
            if (_legoConn != null)
            {
                _legoConn.LegoFileSystemWatcher -= LegoFileSystemWatcher;
                _legoConn.LegoFileData -= LegoConn_LegoFileData;
            }
            base.SafeDispose();
        }
    }

}
