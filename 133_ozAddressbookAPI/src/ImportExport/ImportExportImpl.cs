/*
 * Base import/export handler in which every operation returns NotSupported, so a format overrides
 * only what it handles and the rest report NotSupported to the address book.
 */
using System.Collections.Generic;
using System.IO;

namespace ozAddressbookAPI.ImportExport
{
    internal class ImportExportImpl : IImportExport
    {
        public virtual ContactResult Import(string fileName, OzAddressbookEventsImpl phonebook)
        {
            return ContactResult.NotSupported;
        }

        public virtual ContactResult Export(MemoryStream ms, List<ozContact> list)
        {
            return ContactResult.NotSupported;
        }

        public virtual ContactResult Export(MemoryStream ms, OzAddressbookEventsImpl phonebook)
        {
            return ContactResult.NotSupported;
        }
    }
}
