/*
 * Reads and writes items as semicolon-separated text with one header line followed by one line per
 * item. Export writes the _header row, then one row per item from
 * OzManagedItemImportExport.Export, with WriteLine escaping backslashes and semicolons. Import
 * takes the file's own first line as the header, splits each later non-blank line with GetColumns,
 * which undoes that escaping, and pairs header and values through SetImportList. Collected items
 * reach CallOnAllItemImported after the whole file is read. Errors in either direction are logged,
 * and export ends with progress 100 that carries the path only on success.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;

namespace Ozeki
{
    public class OzTXT<T> : OzExportImport<T>
        where T : OzManagedItem
    {

        private string[] _header;

        public override OzExportImportTypes Format => OzExportImportTypes.TXT;

        public OzTXT(string[] header = null)
        {
            _header = header;
        }

        protected override void DoImport(string path)
        {

            FileStream fs = null;
            try
            {
                // A missing file returns quietly, and no import callback is made.
                if (!File.Exists(path))
                {
                    return;
                }
                ReadFromFileStream(fs, path);
            }
            catch (System.Exception ex)
            {
                OzLogger.Log(logSource, LogLevel.Error, "OzTXT is not working: " + ex.Message);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Dispose();
                    fs = null;
                }
            }
        }

        private void ReadFromFileStream(FileStream fs, string path)
        {
            using (fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                using (var sr = new StreamReader(fs, System.Text.Encoding.UTF8))
                {
                    string[] header = null;
                    //read header
                    while (!sr.EndOfStream)
                    {
                        // Column names come from the file itself rather than from _header.
                        header = GetColumns(sr.ReadLine());
                        break;
                    }

                    var items = new List<T>();
                    // Blank or whitespace-only lines are consumed and skipped: ReadValues returns
                    // false for them, and that result is not checked.
                    while (!sr.EndOfStream)
                    {
                        this.ReadValues(sr, items, header);
                    }

                    CallOnAllItemImported(items);
                }
            }
        }
        private bool ReadValues(StreamReader sr, List<T> items, string[] header)
        {
            var line = sr.ReadLine();
            if (string.IsNullOrWhiteSpace(line))
            {
                return false;
            }
            var values = GetColumns(line);
            SetImportList(items, header, values);
            return true;
        }

        private static string[] GetColumns(string line)
        {
            // Fast path: with no backslash escape a plain split is enough.
            if (line.Contains("\\"))
            {
                var length = line.Length;
                var columns = new List<string>();
                var sb = new System.Text.StringBuilder();
                for (var i = 0; i < length; ++i)
                {
                    if (line[i] == '\\' && i + 1 < length)
                    {
                        // A backslash escapes the next character, so an escaped semicolon is data.
                        sb.Append(line[++i]);
                    }
                    else if (line[i] == ';')
                    {
                        columns.Add(sb.ToString());
                        sb.Clear();
                    }
                    else
                    {
                        sb.Append(line[i]);
                    }
                }
                // The last column is added after the loop, so n separators always yield n+1
                // columns, the same as the Split path; for example "a;;b" gives "a", "" and "b".
                columns.Add(sb.ToString());
                return columns.ToArray();
            }
            else
            {
                return line.Split(';');
            }
        }

        private static string[] SplitAt(string source, params int[] index)
        {
            index = index.Distinct().OrderBy(x => x).ToArray();
            string[] output = new string[index.Length + 1];
            int pos = 0;

            for (int i = 0; i < index.Length; ++i)
            {
                var offset = index[i] - pos;
                if (offset == 1)
                {
                    index[i]++;
                }
                else
                {
                    output[i] = source.Substring(pos, offset);
                }
                pos = index[i];
            }

            output[index.Length] = source.Substring(pos);
            return output;
        }

        protected override void DoExport(IEnumerable<T> list, string path)
        {
            StreamWriter file = null;
            try
            {
                // With zero items no file is created, and progress 100 is reported with a null
                // path.
                var count = (double)list.Count();

                if (count == 0)
                {
                    CallOnExportProgress(100, null);
                    return;
                }

                WriteToFile(file, path, list, count);

                CallOnExportProgress(100, path);
            }
            catch (System.Exception ex)
            {
                OzLogger.Log(logSource, LogLevel.Error, ex.Message);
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

        private void WriteToFile(StreamWriter file, string path, IEnumerable<T> itemList, double count)
        {
            using (file = new StreamWriter(path, false, System.Text.Encoding.UTF8))
            {
                // write header
                WriteLine(_header, file);

                var i = 0;
                var j = 0;
                foreach (var item in itemList)
                {
                    // A null export array for an item likewise produces no line.
                    var exportList = OzManagedItemImportExport.Export(item);
                    WriteLine(exportList, file);
                    this.ExportProgressChange(ref j, ref i, path, count);
                }
                file.Close();
            }
        }

        private void WriteLine(string[] items, StreamWriter file)
        {
            if (items == null)
            {
                return;
            }

            var count = items.Length;
            if (count == 0)
            {
                return;
            }

            var i = 0;
            while (true)
            {
                var item = items[i];
                // A null or empty value writes nothing, but the separator after it is still
                // written, so later columns keep their positions.
                if (!string.IsNullOrEmpty(item))
                {
                    // Backslashes must be doubled before semicolons are escaped. Otherwise the
                    // backslash added for a semicolon would itself be doubled, and GetColumns
                    // would then read that semicolon as a separator. Example: a;b\c becomes
                    // a\;b\\c and reads back as "a;b\c".
                    if (item.Contains("\\"))
                    {
                        item = item.Replace("\\", "\\\\");
                    }
                    if (item.Contains(";"))
                    {
                        item = item.Replace(";", "\\;");
                    }
                    file.Write(item);
                }
                // Separators go only between values, so a row never ends with a semicolon.
                if (++i == count)
                {

                    break;
                }
                file.Write(";");
            }
            file.WriteLine();
        }
    }
}
