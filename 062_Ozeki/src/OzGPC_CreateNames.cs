namespace Ozeki
{
    /// <summary>
    /// Names the export pages give their files.
    /// </summary>
    public static class OzGPC_CreateNames
    {
        /// <summary>
        /// The file extension of an export format: its name in lower case (".csv", ".json" ...).
        /// </summary>
        public static string A_FileExtensionForExportFormat(OzExportImportTypes format)
        {
            return "." + OzA_NiceTypeName.Get(format).ToLowerInvariant();
        }
    }
}
