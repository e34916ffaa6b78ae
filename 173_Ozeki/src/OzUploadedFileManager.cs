/*
 * Keeps the list of uploaded files and, when an item is removed, deletes the matching files from
 * disk before the base manager completes the removal.
 */
using System;
using System.IO;
using System.Linq;

namespace Ozeki
{
    public class OzUploadedFileManager : OzItemManager<OzUploadedFile>
    {
        /// <summary>
        /// Disk files are removed first; the base class then completes the deletion and raises its
        /// event.
        /// </summary>
        protected override void CallOnItemDeleted(OzUploadedFile item, bool raiseEvent = true)
        {
            DeleteFileFromServer(item);
            base.CallOnItemDeleted(item, raiseEvent);
        }

        /// <summary>
        /// Searches the whole upload directory tree, including every station subdirectory, and
        /// deletes each file whose name equals the item's FileName, so same-named files in several
        /// subdirectories all go. The list is built before any deletion.
        /// </summary>
        private void DeleteFileFromServer(OzUploadedFile i)
        {
            var files = Directory.EnumerateFiles(OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig.UploadDirectory, @"*", SearchOption.AllDirectories).ToList();
            foreach (var file in files)
            {
                try
                {
                    if (Path.GetFileName(file) == i.FileName)
                    {
                        File.Delete(file);
                    }
                }
                catch
                {
                    // Something bad happened for this item, we don't want to stop with
                    // this error and delete other files.
                }
            }
        }
    }

    [OzA_NiceTypeName("Uploaded file")]
    public class OzUploadedFile : OzManagedItem
    {
        [OzA_List("Filename", Label = "Name")]
        public string FileName { get; set; }

        [OzA_List("UploadDate", Label = "Upload date")]
        public DateTime UploadTime { get; set; }

        /// <summary>
        /// Held as display text rather than as a byte count.
        /// </summary>
        [OzA_List("Size")]
        public string Size { get; set; }

        public OzUploadedFile()
        {
        }

        public OzUploadedFile(string name, DateTime uploadTime, string size)
        {
            FileName = name;
            UploadTime = uploadTime;
            Size = size;
        }
    }
}
