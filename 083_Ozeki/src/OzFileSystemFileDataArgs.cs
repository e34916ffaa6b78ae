/*
 * Event data pairing a source file path and a destination path with a byte payload, all set only
 * through the constructor.
 */
using System;

namespace Ozeki
{
    public class OzFileSystemFileDataArgs : EventArgs
    {
        public string DestPath { get; private set; }
        public string FilePath { get; private set; }
        public byte[] Bytes { get; private set; }

        public OzFileSystemFileDataArgs(string filePath, string destPath, byte[] bytes)
        {
            FilePath = filePath;
            DestPath = destPath;
            Bytes = bytes;
        }
    }
}
