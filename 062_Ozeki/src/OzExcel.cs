/*
 * Reads and writes .xlsx workbooks as lists of managed items for the shared import/export base.
 * Import loads the first sheet that has content, takes its column names as the header and turns
 * each later row into string values for SetImportList, then hands the whole list to
 * CallOnAllItemImported. Export writes an optional header row and then one row per item through
 * CreateRow, reporting progress after each item and a final 100 with the path, or with null on
 * failure or an empty list. Each row's index comes from the rows already appended, so rows must be
 * created and appended one after another.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// .xlsx workbook: the first row of the first sheet with rows holds the column names and each
    /// later row holds one record. The sheet is read as the SMS Messenger's Excel upload reads it.
    /// </summary>
    public class OzExcel<T> : OzExportImport<T> where T : OzManagedItem
    {
        public override OzExportImportTypes Format => OzExportImportTypes.XLSX;

        private string[] _header = null;

        /// <summary>
        /// The header is optional; without it the exported sheet starts straight with the data
        /// rows.
        /// </summary>
        public OzExcel(string[] header = null)
        {
            _header = header;
        }

        protected override void DoImport(string path)
        {
            try
            {
                // A missing file or a sheet that fails to load ends the import silently, so no
                // items and no completion callback are produced.
                if (!File.Exists(path))
                {
                    return;
                }
                if (!OzGPC_SMSBatch_ExcelImport.loadSheetNamesWithContent(path, out var sheets, out _))
                {
                    return;
                }
                var table = sheets.Values.First();
                var header = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
                var items = new List<T>();
                // Row 0 of the table repeats the header row.
                foreach (DataRow row in table.Rows.Cast<DataRow>().Skip(1))
                {
                    // Every cell is turned into text with ToString, so a DBNull cell becomes an
                    // empty string.
                    SetImportList(items, header, row.ItemArray.Select(v => v.ToString()).ToArray());
                }
                CallOnAllItemImported(items);
            }
            catch (Exception ex)
            {
                OzLogger.Log(logSource, LogLevel.Error, "OzExcel is not working: " + ex.Message);
            }
        }

        protected override void DoExport(IEnumerable<T> list, string path)
        {
            try
            {
                // The list is enumerated once here for the total and again in the loop below.
                double count = list.Count();
                if (count == 0)
                {
                    // An empty list creates no file and reports completion with a null path.
                    CallOnExportProgress(100, null);
                    return;
                }
                using (var doc = SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
                {
                    var workbook = doc.AddWorkbookPart();
                    workbook.Workbook = new Workbook();
                    var sheet = workbook.AddNewPart<WorksheetPart>();
                    var data = new SheetData();
                    if (_header != null)
                    {
                        data.Append(CreateRow(_header, data));
                    }
                    int i = 0;
                    int a = 0;
                    foreach (T t in list)
                    {
                        var values = OzManagedItemImportExport.Export(t);
                        // Items that Export turns into null are skipped but still count towards
                        // progress.
                        if (values != null)
                        {
                            data.Append(CreateRow(values, data));
                        }
                        ExportProgressChange(ref i, ref a, path, count);
                    }
                    sheet.Worksheet = new Worksheet(data);
                    workbook.Workbook.AppendChild(new Sheets(new Sheet { Id = workbook.GetIdOfPart(sheet), SheetId = 1, Name = "Sheet1" }));
                }
                // Completion is reported only after the using block has disposed the document, so
                // the file is written by then.
                CallOnExportProgress(100, path);
            }
            catch (Exception ex)
            {
                OzLogger.Log(logSource, LogLevel.Error, ex.Message);
                // A failure is logged and still reported as 100 percent, with a null path to
                // signal that no file is available.
                CallOnExportProgress(100, null);
            }
        }

        /// <summary>
        /// The next row of the sheet, with text cells that carry their references (A1, B1 ...).
        /// </summary>
        private static Row CreateRow(string[] values, SheetData data)
        {
            // The row index is one more than the rows already in the sheet data, so the first row
            // created is row 1. For a row to get the next number, the previous one must already be
            // appended.
            uint index = (uint)data.ChildElements.Count + 1;
            var row = new Row { RowIndex = index };
            for (int c = 0; c < values.Length; c++)
            {
                string column = "";
                // Converts the 1-based column number into letters. Example: c = 27 gives n = 28,
                // so (28 - 1) % 26 = 1 gives 'B', then n = 27 / 26 = 1 gives 'A', which makes
                // "AB".
                for (int n = c + 1; n > 0; n = (n - 1) / 26)
                {
                    column = (char)('A' + (n - 1) % 26) + column;
                }
                // Null values are written as empty inline strings, so every position still gets
                // its own cell.
                row.Append(new Cell { CellReference = column + index, DataType = CellValues.InlineString, InlineString = new InlineString(new Text(values[c] ?? "")) });
            }
            return row;
        }
    }
}
