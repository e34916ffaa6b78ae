/*
 * Base for the import/export formats. Each member returns NotSupported unless a subclass, such as
 * ImportExportExcel, overrides it.
 */
using System.Collections.Generic;

namespace ozAddressbookAPI.ImportExport
{
    /// <summary>
    /// The ImportExportImpl is data type implementation basic interface class
    /// </summary>
    class ImportExportImpl : IImportExport
    {
        #region IImportExport Members

        /// <summary>
        /// Fallback for formats without import support; the phonebook is not touched.
        /// </summary>
        public virtual ContactResult Import(string fileName, OzAddressbookEventsImpl phonebook)
        {
            return ContactResult.NotSupported;
        }

        
        public virtual ContactResult Export(System.IO.MemoryStream ms, List<ozContact> list)
        {
            return ContactResult.NotSupported;
        }

        public virtual ContactResult Export(System.IO.MemoryStream ms, OzAddressbookEventsImpl phonebook)
        {
            return ContactResult.NotSupported;
        }
        #endregion


        
    }
}
