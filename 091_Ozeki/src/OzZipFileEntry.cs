namespace Ozeki
{
    /// <summary>
    /// One file in a zip archive, as OzZipStorer.ReadCentralDir lists it.
    /// </summary>
    public class OzZipFileEntry
    {
        public string FilenameInZip { get; set; }

        public long FileSize { get; set; }

        public long CompressedSize { get; set; }

        public System.DateTime ModifyTime { get; set; }

        public string Comment { get; set; }

        public override string ToString()
        {
            return FilenameInZip;
        }
    }
}
