/*
 * Lets a user upload an .xlsx workbook, reads each worksheet that has rows into a DataTable of
 * strings, and raises OnDataSetLoaded with the chosen table and the uploaded file name. The upload
 * handler checks the file and calls loadSheetNamesWithContent, which opens the package read-only
 * and runs loadItemsFromSheet for each sheet. That method walks the rows through GetCells, which
 * pads missing columns, and turns each cell into text through GetValue and the format helpers.
 * displaySheetSelector then stores the tables in _sheets, shows a label or a combo of sheet names,
 * and raises the event for the first sheet; later combo picks raise it for the picked sheet.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Ozeki
{
    class OzGPC_SMSBatch_ExcelImport : OzGPC_List
    {
        /// <summary>
        /// Holds the "Sheet:" caption, the name label used for a single sheet and the combo used
        /// for several; it starts hidden until a workbook has loaded.
        /// </summary>
        OzGPC_List _sheetSelector;
        OzGPC_Label _sheetNameLabel;
        OzGPC_ComboBox<string> _sheetNameCombo;

        /// <summary>
        /// Builds the sheet row hidden, with both the label and the combo inside, and
        /// displaySheetSelector later reveals it. It reads fontSize, so it must run after the
        /// constructor sets that field.
        /// </summary>
        private void createSheetSelector()
        {
            _sheetSelector = new OzGPC_List();
            _sheetSelector.Orientation = OzListItemType.Vertical;
            _sheetSelector.ItemDistance = "10px";
            _sheetSelector.CSS.Box.Display = BoxDisplay.None;
            _sheetSelector.CSSUpdate();

            var sheetLab = new OzGPC_Label("Sheet:");
            _sheetSelector.Add(sheetLab);

            _sheetNameLabel = new OzGPC_Label("Please upload a file");
            _sheetSelector.Add(_sheetNameLabel);

            _sheetNameCombo = new OzGPC_ComboBox<string>();
            _sheetNameCombo.CSS.Box.Display = BoxDisplay.None;
            _sheetNameCombo.CSS.Box.Width = "190px";
            _sheetNameCombo.CSS.Text.FontSize = fontSize;
            _sheetNameCombo.CSSUpdate();
            _sheetNameCombo.OnInputValueChanged += _sheetNameCombo_OnInputValueChanged;
            _sheetSelector.Add(_sheetNameCombo);

            this.Add(_sheetSelector);
        }

        /// <summary>
        /// The picked text is a key of _sheets, because the combo lists the same names that
        /// displaySheetSelector stored, so the lookup finds the table to raise.
        /// </summary>
        private void _sheetNameCombo_OnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<string> e)
        {
            var dataSet = _sheets[e.Item];
            CallOnDataSetLoaded(dataSet);
        }

        private void switchToSheetSelectorLabel(string sheetName)
        {
            _sheetSelector.CSS.Box.Display = BoxDisplay.None;
            _sheetSelector.CSSUpdate();

            _sheetNameCombo.CSS.Box.Display = BoxDisplay.None;
            _sheetNameCombo.CSSUpdate();

            _sheetNameLabel.CSS.Box.Display = BoxDisplay.None;
            _sheetNameLabel.CSSUpdate();

            _sheetNameLabel.Text = sheetName;
            _sheetNameLabel.Refresh();

            _sheetSelector.Refresh();
        }

        /// <summary>
        /// Replaces any earlier options, so names from a previous upload do not linger in the list.
        /// </summary>
        private void switchToSheetSelectorCombo(List<string> sheetNames)
        {
            _sheetNameLabel.CSS.Box.Display = BoxDisplay.None;
            _sheetNameLabel.CSSUpdate();
            _sheetNameLabel.Text = "";
            _sheetNameLabel.Refresh();

            _sheetNameCombo.CSS.Box.Display = BoxDisplay.Inline;
            _sheetNameCombo.CSSUpdate();
            _sheetNameCombo.Options.Clear();
            _sheetNameCombo.AddOptions(sheetNames);
            _sheetNameCombo.Refresh();

            _sheetSelector.Refresh();
        }

        /// <summary>
        /// Stores the tables for later combo picks and raises OnDataSetLoaded at once with the
        /// first entry enumerated, so a subscriber gets data without waiting for a pick.
        /// </summary>
        private void displaySheetSelector(Dictionary<string, DataTable> sheets)
        {
            _sheetSelector.CSS.Box.Display = BoxDisplay.Inline_Block;
            _sheetSelector.CSSUpdate();
            _sheetSelector.Refresh();

            _sheets = sheets;

            // One sheet needs no choice, so only its name is shown; with more sheets the combo
            // lists every name.
            if (sheets.Count() == 1)
            {
                var name = sheets.First().Key;
                switchToSheetSelectorLabel(name);

                var dataSet = sheets.Values.First();
                CallOnDataSetLoaded(dataSet);
            }
            else
            {
                switchToSheetSelectorCombo(sheets.Keys.ToList());

                var dataSet = sheets.Values.First();
                CallOnDataSetLoaded(dataSet);
            }
        }

        private void displaySelectedSheet(string sheetName)
        {
            _sheetNameLabel.Text = sheetName;
            _sheetNameLabel.Refresh();
        }

        /// <summary>
        /// Tables keyed by sheet name from the last successful upload, read by the combo handler.
        /// </summary>
        Dictionary<string, DataTable> _sheets;
        /// <summary>
        /// File name without its directory from the last upload, sent with every OnDataSetLoaded
        /// and set to null by Reset.
        /// </summary>
        string _filename;

        /// <summary>
        /// Keeps only the sheets that loadItemsFromSheet accepts, meaning sheets with at least one
        /// row, and returns true if any was kept. Per-sheet messages are dropped, so errorMessage
        /// stays empty. Failures to open the file, or malformed parts, throw to the caller.
        /// </summary>
        internal static bool loadSheetNamesWithContent(string path, out Dictionary<string, DataTable> sheetsWithContent, out string errorMessage)
        {
            sheetsWithContent = new Dictionary<string, DataTable>();
            errorMessage = string.Empty;

            // The package is opened read-only, and the using block disposes it once every table
            // has been filled with plain strings.
            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                var sheets = doc.WorkbookPart.Workbook.GetFirstChild<Sheets>().Elements<Sheet>();
                var sheetCount = sheets.Count();
                var success = false;
                foreach (var sheet in sheets)
                {
                    var loaded = loadItemsFromSheet(doc, sheet, out var guestBatch, out var error);
                    if (loaded)
                    {
                        success = true;
                        sheetsWithContent.Add((string)sheet.Name, guestBatch);
                    }
                }

                return success;
            }
        }

        /// <summary>
        /// The texts of the first row become the column names, and every row, including the first,
        /// is then added as a data row of strings. The method returns false only when the sheet has
        /// no rows.
        /// </summary>
        private static bool loadItemsFromSheet(SpreadsheetDocument doc, Sheet s, out DataTable dt, out string errorMessage)
        {
            errorMessage = "";
            dt = new DataTable();

            string relationshipId = s.Id.Value;
            WorksheetPart wsPart = (WorksheetPart)doc.WorkbookPart.GetPartById(relationshipId);
            // The worksheet part is found through the sheet's relationship id, not through its
            // position in the workbook.
            IEnumerable<Row> rows = wsPart.Worksheet.GetFirstChild<SheetData>().Descendants<Row>();

            var count = rows.Count();
            if (count != 0)
            {
                // The column count is that of the widest row, gaps included; columns beyond the
                // header's last cell get default names.
                var maxColCount = rows.Max(r => GetCells(r).Count());
                // For example, header cells A1 and B1 plus a row running from A2 to D2 give
                // maxColCount 4: two named columns, then two added with empty names.
                var firstRow = GetCells(rows.First()).Take(maxColCount);
                foreach (Cell cell in firstRow)
                {
                    dt.Columns.Add(GetValue(cell, doc));
                }
                // An empty name makes DataTable assign a default name such as Column1. Two equal
                // non-empty header texts make Columns.Add throw a DuplicateNameException, which
                // reaches the upload handler's catch.
                while (dt.Columns.Count < maxColCount)
                    dt.Columns.Add("");

                // Each row gives as many values as its last cell's column position plus one, and
                // never more than maxColCount.
                foreach (Row row in rows)
                {
                    List<string> rowData = new List<string>();
                    foreach (Cell cell in GetCells(row))
                    {
                        string value = GetValue(cell, doc);
                        rowData.Add(value);
                    }
                    dt.Rows.Add(rowData.ToArray());
                }
            }

            if (count == 0)
            {
                errorMessage = "No data found on this sheet '" + (string)s.Name + "'";
                return false;
            }
            else
                return true;
        }

        // Extracts string value from sheet's cell 
        private static string GetValue(Cell cell, SpreadsheetDocument document)
        {
            // A shared-string cell stores an index into the workbook's string table, so CellValue
            // "3" returns the text of the fourth entry. Other cells go through the number-format
            // logic. A cell with no children, or any failure such as a bad index, gives an empty
            // string.
            string value = string.Empty;
            try
            {
                if (cell != null && cell.ChildElements.Count > 0)
                {
                    SharedStringTablePart stringTablePart = document.WorkbookPart.SharedStringTablePart;
                    if (cell.DataType != null && cell.DataType == CellValues.SharedString)
                        value = stringTablePart.SharedStringTable.ChildElements[Int32.Parse(cell.CellValue.InnerText)].InnerText;
                    else
                        value = GetCellFormatedValue(cell, document);
                }
            }
            catch (Exception)
            {
                value = string.Empty;
            }
            return value;
        }
        // Parses value from cell depending on it's type (date, integer, decimal number)
        private static string GetCellFormatedValue(Cell cell, SpreadsheetDocument document)
        {
            CellFormat cf = GetCellFormat(cell, document);
            return GetFormatedValue(cell, cf, document);
        }
        /// <summary>
        /// The first pass turns cells with the listed date format ids into date text. The second
        /// pass looks up a custom format and may reformat the value as a date. Any exception, such
        /// as non-numeric text in a date-formatted cell, falls through to the end and returns the
        /// raw stored text.
        /// </summary>
        private static string GetFormatedValue(Cell cell, CellFormat cf, SpreadsheetDocument document)
        {
            string formatedValue;
            try
            {
                formatedValue = cell.CellValue?.InnerText ?? cell.InnerText;
                // In case it's date
                if (cf != null)
                {
                    // The stored number is an OLE Automation date, counted in days from
                    // 1899-12-30. So 1.5 means 1899-12-31 12:00, and with id 14 it becomes
                    // "31/12/1899", where the "/" is the current culture's date separator.
                    if ((cf.NumberFormatId >= 14 && cf.NumberFormatId <= 22) ||
                        (cf.NumberFormatId >= 165 && cf.NumberFormatId <= 180) ||
                        cf.NumberFormatId == 278 ||
                        cf.NumberFormatId == 185 ||
                        cf.NumberFormatId == 196 ||
                        cf.NumberFormatId == 217 ||
                        cf.NumberFormatId == 326)
                    {
                        var time = DateTime.FromOADate(double.Parse(cell.CellValue?.InnerText ?? cell.InnerText, CultureInfo.InvariantCulture));
                        var format = getDateFormatString((int)cf.NumberFormatId.Value);
                        // Ids that getDateFormatString does not map fall back to the current
                        // culture's default date-time text.
                        if (format == null)
                            formatedValue = time.ToString();
                        else
                            formatedValue = time.ToString(format);
                    }
                }

                // In case if it's formated
                if (cf != null && cf.NumberFormatId != 0)
                {
                    // Built-in format ids have no entry in NumberingFormats, so for them the value
                    // computed above is returned as is.
                    NumberingFormats numberingFormats = document.WorkbookPart.WorkbookStylesPart.Stylesheet.NumberingFormats;
                    // A workbook with no custom formats keeps the result of the first pass.
                    if (numberingFormats == null)
                        return formatedValue;

                    var numberingFormat = numberingFormats.Elements<NumberingFormat>().Where(i => i.NumberFormatId.Value == cf.NumberFormatId.Value).FirstOrDefault();
                    if (numberingFormat == null)
                        return formatedValue;
                    // Once a custom format is found it decides the result. A date-like format
                    // reformats the value; any other format falls through to the end, which
                    // returns the raw text and drops the first pass's date text.
                    string format = numberingFormat.FormatCode;
                    double v = double.Parse(cell.CellValue?.InnerText ?? cell.InnerText, CultureInfo.InvariantCulture);

                    // Excel uses mm representing both month and minutes. Only mm seems to be used in excel's formatCodes, so cheat a bit. 
                    format = format.Replace("-mm", "-MM").Replace("mm-", "MM-");
                    // Only an "mm" next to a separator becomes "MM", so "yyyy-mm-dd" turns into
                    // "yyyy-MM-dd" while "h:mm" keeps its minutes.
                    format = format.Replace("/mm", "/MM").Replace("mm/", "MM/");
                    format = format.Replace(".mm", ".MM").Replace("mm.", "MM.");

                    if (format.Contains("hh") || format.Contains("MM")) // pretty sure we are dealing with a date
                    {
                        // Excel dates are stored as doubles, so convert them the way Excel does internally
                        formatedValue = DateTime.FromOADate(v).ToString(format);
                        return formatedValue;
                    }
                }
            }
            catch
            {

            }

            // Reached when the cell has no style, the format id is 0, a found custom format is not
            // date-like, or an exception occurred. For example, the format "0.00" on a stored
            // 3.14159 returns "3.14159" unformatted.
            formatedValue = cell.CellValue?.InnerText ?? cell.InnerText;
            return formatedValue;
        }
        /// <summary>
        /// Maps a number format id to a .NET date-time pattern, returning null for any id without a
        /// case.
        /// </summary>
        private static string getDateFormatString(int formatID)
        {
            switch (formatID)
            {
                case 14: return "dd/MM/yyyy";
                case 22: return "g"; // m/d/yyyy h:mm
                case 30: return "M/d/yyyy";
                case 45: return "mm:ss";
                case 46: return "h:mm:ss";
                case 47: return "h:mm:ss AM/PM";
                case 165: return "M/d/yyyy h:mm";
                case 166: return "M/d/yyyy h:mm:ss";
                case 167: return "M/d/yyyy h:mm:ss AM/PM";
                case 168: return "h:mm";
                case 169: return "h:mm:ss";
                case 170: return "M/d/yyyy h:mm";
                case 171: return "M/d/yyyy h:mm:ss";
                case 172: return "M/d/yyyy h:mm:ss AM/PM";
                case 173: return "yyyy-MM-dd";
                case 174: return "yyyy-MM-dd HH:mm:ss";
                case 175: return "yyyy-MM-dd HH:mm:ss.fff";
                case 176: return "MM/dd/yyyy HH:mm:ss";
                case 177: return "yyyy-MM-ddTHH:mm:ss";
                case 178: return "yyyy-MM-ddTHH:mm:ss.fff";
                case 179: return "MM/dd/yyyy HH:mm";
                case 180: return "yyyy-MM-dd HH:mm";
                default: return null;
            }
        }
        // CellFormat which is used to describe how the cell value 
        // should be displayed (style). 
        private static CellFormat GetCellFormat(Cell cell, SpreadsheetDocument document)
        {
            // StyleIndex is a position in the stylesheet's CellFormats list. A cell without one
            // has no format, and GetFormatedValue then returns its raw text.
            WorkbookPart workbookPart = document.WorkbookPart;
            if (cell.StyleIndex == null)
                return null;

            int cellFormatIndex = (int)cell.StyleIndex.Value;
            return (CellFormat)workbookPart.WorkbookStylesPart.Stylesheet.CellFormats.ElementAt(cellFormatIndex);
        }
        /// <summary>
        /// Fills gaps so that items follow their zero-based column positions up to the last real
        /// cell; a row holding only B1 and D1 yields a blank, B1, a blank, then D1. The
        /// placeholders have an empty value and no style, so GetValue turns them into empty
        /// strings. The row is re-walked on every enumeration.
        /// </summary>
        private static IEnumerable<Cell> GetCells(Row row)
        {
            int count = 0;
            foreach (Cell cell in row.Descendants<Cell>())
            {
                var index = ConvertColumnNameToNumber(GetColumnName(cell.CellReference.ToString()));
                while (count < index)
                {
                    var c = new Cell();
                    c.DataType = null;
                    c.CellValue = new CellValue(string.Empty);
                    yield return c;
                    count++;
                }
                yield return cell;
                count++;
            }
        }

        /// <summary>
        /// Takes the letters of a reference, so "AB12" gives "AB".
        /// </summary>
        private static string GetColumnName(string reference)
        {
            var regex = new System.Text.RegularExpressions.Regex("(?i)[a-z]+");
            var match = regex.Match(reference);
            var res = match.Value;

            return res;
        }
        /// <summary>
        /// Converts column letters to a zero-based index: "A" is 0, "Z" is 25, and "AA" is 1*26+0 =
        /// 26. Input that is not all uppercase letters throws ArgumentException, which propagates
        /// up to the upload handler's catch.
        /// </summary>
        private static int ConvertColumnNameToNumber(string name)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^[A-Z]+$");

            if (!regex.IsMatch(name))
            {
                throw new ArgumentException();
            }

            char[] characters = name.ToCharArray();
            Array.Reverse(characters);

            int sum = 0;
            for (int i = 0; i < characters.Length; i++)
            {
                // The last letter counts from 0 and each earlier letter counts from 1, each
                // weighted by its power of 26.
                sum += ((i == 0 ? (characters[i] - 65) : (characters[i] - 64)) * (int)(Math.Pow(26, i)));
            }
            return sum;
        }

        /// <summary>
        /// Carries the chosen sheet's table together with the uploaded file name.
        /// </summary>
        public event EventHandler<OzEventArgs<DataTable, string>> OnDataSetLoaded;

        /// <summary>
        /// Does nothing when there are no subscribers; otherwise it sends the table with the
        /// current _filename.
        /// </summary>
        private void CallOnDataSetLoaded(DataTable dataSet)
        {
            if (OnDataSetLoaded == null)
                return;
            OnDataSetLoaded.Raise(this, new OzEventArgs<DataTable, string>(dataSet, _filename));
        }

        /// <summary>
        /// Children are added in this order, which also sets their on-page order: uploader, error
        /// label, file-name row, sheet selector.
        /// </summary>
        public OzGPC_SMSBatch_ExcelImport()
        {
            ItemDistance = "5px";

            // Must be set before createSheetSelector, which copies it into the combo's font size.
            // A later change to this field does not reach the combo.
            fontSize = "20px";

            this.CSS.Box.Width = "100%";
            this.CSSUpdate();

            createFileUploader();
            createErrorLabel();
            createFilenameDisplay();
            this.createSheetSelector();
        }

        /// <summary>
        /// Clears the file name, the sheet label and the error text, but leaves _sheets and the
        /// combo options as they are.
        /// </summary>
        public void Reset()
        {
            _filename = null;
            switchToSheetSelectorLabel("");
            displayErrorMessage("");
        }

        OzGPC_FileUploadDragNDrop _uploader;
        public string fontSize;

        private void createFileUploader()
        {
            _uploader = new OzGPC_FileUploadDragNDrop();
            _uploader.CSS.Box.Width = "240px";
            _uploader.CSSUpdate();
            _uploader.Image.Src = "smsmessenger_xlsx.svg";
            _uploader.Uploader.OnFileUploaded += Uploader_OnFileUploaded;
            this.Add(_uploader);
        }
        /// <summary>
        /// Checks that the file exists and ends in .xlsx, loads the sheets, shows the selector
        /// (which raises OnDataSetLoaded), then deletes the uploaded file. Files rejected for their
        /// extension or for having no rows are deleted as well, and any exception shows a generic
        /// format error.
        /// </summary>
        private void Uploader_OnFileUploaded(object sender, FileUploadEventArgs e)
        {
            try
            {
                _uploader.ClearUploadItems(null);

                var path = e.Path;
                if (!File.Exists(path))
                {
                    displayErrorMessage("Document upload failed. Uploaded document not found.");
                    return;
                }
                if (!path.ToLower().EndsWith(".xlsx"))
                {
                    displayErrorMessage("Document upload failed. This does not look loke an Excel file. Please use .xlsx files.");
                    ZenbeNex.DeleteFile(path, out var deleteError);
                    return;
                }

                // Set before loading, so that the events raised from displaySheetSelector carry
                // this upload's name.
                _filename = Path.GetFileName(path);

                var loaded = loadSheetNamesWithContent(path, out var sheets, out var error);
                if (!loaded)
                {
                    displayErrorMessage("Document upload failed. No excel sheets were found.");

                    ZenbeNex.DeleteFile(path, out var deleteError);

                    return;
                }

                displaySheetSelector(sheets);

                ZenbeNex.DeleteFile(path, out var deleteFileError);
            }
            catch (Exception)
            {
                displayErrorMessage("Document upload failed. Invalid excel file format. Please use .xlsx files.");
            }
        }

        /// <summary>
        /// Red label for upload errors; setting empty text clears it.
        /// </summary>
        OzGPC_Label _errorLabel;
        private void createErrorLabel()
        {
            _errorLabel = new OzGPC_Label();
            _errorLabel.CSS.Color.Color = OzColor.Red;
            _errorLabel.CSSUpdate();
            this.Add(_errorLabel);
        }
        private void displayErrorMessage(string message)
        {
            _errorLabel.Text = message;
            _errorLabel.Refresh();
        }

        /// <summary>
        /// Row showing the uploaded file's name; it is created hidden and revealed by
        /// displayFileName.
        /// </summary>
        OzGPC_List _fileNameDisplay;
        OzGPC_Label _fileNameLabel;
        private void createFilenameDisplay()
        {
            _fileNameDisplay = new OzGPC_List();
            _fileNameDisplay.Orientation = OzListItemType.Vertical;
            _fileNameDisplay.ItemDistance = "10px";

            _fileNameDisplay.CSS.Box.Display = BoxDisplay.None;
            _fileNameDisplay.CSS.Box.MinWidth = "340px";
            _fileNameDisplay.CSSUpdate();

            var fileLab = new OzGPC_Label("File:");
            fileLab.CSS.Box.Width = "100px";
            fileLab.CSSUpdate();
            _fileNameDisplay.Add(fileLab);

            _fileNameLabel = new OzGPC_Label("Please upload a file");
            _fileNameDisplay.Add(_fileNameLabel);

            this.Add(_fileNameDisplay);
        }
        /// <summary>
        /// Reveals the file-name row and shows only the last segment of the path.
        /// </summary>
        private void displayFileName(string filename)
        {
            _fileNameDisplay.CSS.Box.Display = BoxDisplay.Block;
            _fileNameDisplay.CSSUpdate();
            _fileNameDisplay.Refresh();

            var fname = Path.GetFileName(filename);
            _fileNameLabel.Text = fname;
            _fileNameLabel.Refresh();
        }

        /// <summary>
        /// Detaches the upload handler before base disposal, so the uploader no longer calls into
        /// this control.
        /// </summary>
        public override void Dispose()
        {
            if (_uploader != null && _uploader.Uploader != null)
            {
                _uploader.Uploader.OnFileUploaded -= Uploader_OnFileUploaded;
            }

            base.Dispose();
        }
    }
}
