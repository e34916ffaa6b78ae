using System;
using System.Collections.Generic;
using System.IO;

namespace ozAddressbookAPI.ImportExport
{
    /// <summary>
    /// One implementation per file format. The two Export overloads differ in scope: the list form
    /// writes only contacts, while the address-book form also writes each contact's groups.
    /// </summary>
    interface IImportExport
    {

        /// <summary>
        /// Import the excel file
        /// </summary>
        /// <param name="fileName">name of the import file</param>
        /// <param name="phonebook">generating addressbook</param>
        /// <returns>success, or fail</returns>
        ContactResult Import(String fileName, OzAddressbookEventsImpl phonebook);


        /// <summary>
        /// Export contactgroup
        /// </summary>
        /// <param name="ms">memory stream for export to (full file)</param>
        /// <param name="list">contactgroup to export</param>
        ContactResult Export(MemoryStream ms, List<ozContact> list);


        /// <summary>
        /// Export all contacts and contactgroups
        /// </summary>
        /// <param name="ms">memory stream for export to (full file)</param>
        /// <param name="phonebook">addressbook to export</param>
        ContactResult Export(MemoryStream ms, OzAddressbookEventsImpl phonebook);
    }
}
