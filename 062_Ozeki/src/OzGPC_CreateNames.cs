namespace Ozeki
{
    /// <summary>
    /// Names the export controls give to the files they create.
    /// </summary>
    public static class OzGPC_CreateNames
    {
        /// <summary>
        /// The file extension of an export format, e.g. "csv" for CSV.
        /// </summary>
        public static string A_FileExtensionForExportFormat(OzExportImportTypes format)
        {
            return format.ToString().ToLowerInvariant();
        }
    }
}
