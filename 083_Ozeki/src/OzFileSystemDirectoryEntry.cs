/*
 * Holds one directory listing entry: its name, absolute path, size and whether it is a folder, all
 * fixed once constructed.
 */
namespace Ozeki
{
    public class OzFileSystemDirectoryEntry
    {
        public string Name { get; private set; }
        public string AbsolutePath { get; private set; }
        public int Size { get; private set; }
        public bool IsDir { get; private set; }

        public OzFileSystemDirectoryEntry(string name, string absolutePath, int size, bool isDir)
        {
            Name = name;
            AbsolutePath = absolutePath;
            Size = size;
            IsDir = isDir;
        }
    }
}
