using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Represents a class for exporting data to an SQL file format.
    /// </summary>
    /// <typeparam name="T">The type of items to be exported.</typeparam>
    public class OzSQLExport<T> : OzExportImport<T> where T : OzManagedItem
    {
        private readonly string[] _header;

        /// <summary>
        /// Gets the export format as OzExportImportTypes.SQL.
        /// </summary>
        public override OzExportImportTypes Format { get { return OzExportImportTypes.SQL; } }

        /// <summary>
        /// Initializes a new instance of the OzSQLExport class with the specified header.
        /// </summary>
        /// <param name="header">The header of the SQL export.</param>
        public OzSQLExport(string[] header)
        {
            _header = header;
        }

        /// <summary>
        /// Performs the export operation to an SQL file.
        /// </summary>
        /// <param name="list">The collection of items to be exported.</param>
        /// <param name="path">The path of the export file.</param>
        protected override void DoExport(IEnumerable<T> list, string path)
        {
            StreamWriter file = null;
            try
            {
                // Enumerates the list once just to count it, and the loop below enumerates it
                // again, so the source has to yield the same items both times. An empty list
                // reports completion with a null path and never creates a file.
                double count = list.Count();
                if (count == 0)
                {
                    CallOnExportProgress(100, null);
                    return;
                }
                // The local writer stays null because it is passed by value, so the finally block
                // below never disposes anything; the using block inside WriteToFile closes the
                // stream.
                WriteToFile(file, path, list, count);

                CallOnExportProgress(100, path);
            }
            catch (Exception e)
            {
                // Any failure, including one thrown halfway through, is logged and reported as
                // finished with a null path, which leaves a partial file on disk.
                OzLogger.Log(logSource, LogLevel.Error, e.Message);
                CallOnExportProgress(100, null);
            }
            finally
            {
                if (file != null)
                {
                    file.Dispose();
                    file = null;
                }
            }
        }

        /// <summary>
        /// Writes the exported data to the output file.
        /// </summary>
        /// <param name="file">The StreamWriter file instance used for writing operations.</param>
        /// <param name="path">The path of the output file to which data will be written.</param>
        /// <param name="list">The collection of items to be exported.</param>
        /// <param name="count">The total number of items to be exported.</param>
        private void WriteToFile(StreamWriter file, string path, IEnumerable<T> list, double count)
        {
            // The file is opened with overwrite, so an existing file is replaced. It is written as
            // UTF-8 without a byte order mark, matching the utf8 character set of the table.
            using (file = new StreamWriter(path, false, new UTF8Encoding(false)))
            {
                OzSQLTableInfo tableInfo = OzSQLTableInfo.Create(typeof(T));
                // The create statement goes first so that the inserts that follow have a table to
                // load into.
                string createTable = OzPersistenceSQL_Base.CreateTableQuery(tableInfo.TableName, tableInfo, false, "CHARACTER SET=utf8;");
                file.WriteLine(createTable + ";");

                int rownumber = 0;
                int progress = 0;
                foreach (var item in list)
                {
                    ExportItem(item, tableInfo, file);

                    // Gets the running counters by reference so they carry over between items;
                    // count is a double so that the percentage is not cut off by integer division.
                    ExportProgressChange(ref progress, ref rownumber, path, count);
                }
                file.Close();
            }
        }

        /// <summary>
        /// Exports an individual item to the output file.
        /// </summary>
        /// <param name="export">The item to be exported.</param>
        /// <param name="tableInfo">The information about the table structure.</param>
        /// <param name="file">The StreamWriter file instance used for writing operations.</param>
        private void ExportItem(T export, OzSQLTableInfo tableInfo, StreamWriter file)
        {
            // Since T is constrained to OzManagedItem, this cast fails only for a null item, and
            // such items are skipped without writing a line.
            OzManagedItem item = export;
            if (item == null)
            {
                return;
            }
            string insertQuery = OzPersistenceSQL_Base.GenerateInsertQuery(tableInfo.TableName, tableInfo, item, false);
            file.WriteLine(insertQuery + ";");
        }
    }
}
