/*
 * Ties the deletion of uploaded-file records to the disk: deleting a record first removes every
 * same-named file under the configured upload directory, then hands off to the base deletion
 * handling.
 */
using System.IO;
using System.Linq;

namespace Ozeki
{
    public class OzUploadedFileManager : OzItemManager<OzUploadedFile>
    {
        #region Event handlers

        protected override void CallOnItemDeleted(OzUploadedFile item, bool raiseEvent = true)
        {
            DeleteFileFromServer(item);
            base.CallOnItemDeleted(item, raiseEvent);
        }

        private void DeleteFileFromServer(OzUploadedFile i)
        {
            // ToList snapshots all paths up front, so deleting files does not disturb the
            // enumeration.
            foreach (var dir in Directory.EnumerateFiles(OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig.UploadDirectory,
                         "*", SearchOption.AllDirectories).ToList())
            {
                try
                {
                    // Exact match on the file name, so every file with this name in any
                    // subfolder is deleted.
                    if (Path.GetFileName(dir) == i.FileName)
                    {
                        File.Delete(dir);
                    }
                }
                catch { }
            }
        }
        #endregion
    }
}
