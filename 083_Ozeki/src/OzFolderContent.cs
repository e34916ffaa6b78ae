/*
 * Mutable count of files and folders. GetFolderContent passes it by ref so the recursive count
 * updates it in place, and each event argument receives a copy.
 */
using System.IO;
using System.Timers;

namespace Ozeki
{
    public struct OzFolderContent
    {
        public int File;
        public int Folder;

        public OzFolderContent(int file, int folder)
        {
            File = file;
            Folder = folder;
        }
    }
}
