/*
 * Reads and writes managed items as delimited text files. Import opens the file and takes the
 * first line as the header, detecting the separator from that line. It then splits every later
 * non-blank line with the same separator, passes header and values to the base class's
 * SetImportList, and raises the all-imported event once with the whole list. Export writes the
 * optional header given to the constructor, then one row per item from
 * OzManagedItemImportExport.Export. It reports progress after each row, then a final 100 with the
 * path, or with null on empty input or failure.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Ozeki
{
    public class OzCsv<T> : OzExportImport<T> where T: OzManagedItem
    {
       public override OzExportImportTypes Format
       {
           get
           {
               return OzExportImportTypes.CSV;
           }
       }

        /// <summary>
        /// Column names written as the first export row; when null no header row is written,
        /// because WriteLine returns early on a null array.
        /// </summary>
        private string[] _header = null;

       public OzCsv(string[] header = null)
        {
            _header = header;
        }
        /// <summary>
        /// A missing file returns without raising any event, so a listener waiting for the
        /// all-imported event gets nothing. Any exception is logged and passed to
        /// CallOnExceptionOccurred rather than rethrown.
        /// </summary>
        protected override void DoImport(string path)
        {
            FileStream fs = null;
            try
            {
                if (File.Exists(path) == false)
                {
                    return;
                }

                using (fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    ReadFromFileStream(fs);
                }
                return;
            }
            catch (Exception ex)
            {
                OzLogger.Log(logSource, LogLevel.Error, "OzCsv is not working: " + ex.Message);
                CallOnExceptionOccurred(ex);
                return;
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

        private void ReadFromFileStream(FileStream fs)
        {
            StreamReader sr = null;
            try
            {
                using (sr = new StreamReader(fs, Encoding.UTF8))
                {

                    // Default separator, replaced by the one ReadHeader detects from the first
                    // line.
                    char delimiterChar = ';';
                    string[] header   = null;
                    // The loop body runs at most once and reads the header only when the stream is
                    // not empty. An empty file leaves header null and skips the value loop, so the
                    // event is raised with an empty list.
                    while (sr.EndOfStream == false)
                    {
                        header = ReadHeader(sr, ref delimiterChar);
                        break;
                     }

                    var items = new List<T>();
                    while (sr.EndOfStream == false)
                    {
                        ReadValue(sr, items, delimiterChar, header);
                    }
                    CallOnAllItemImported(items);
                }
                return;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Dispose();
                    sr = null;
                }
            }
        }
        
        /// <summary>
        /// The separator is taken from the header line itself, so every later row is split with the
        /// character the header uses, e.g. a comma-separated header makes all rows split on commas.
        /// </summary>
        private string[] ReadHeader(StreamReader sr, ref char separator)
        {
            string line = sr.ReadLine();
            separator = OzCSVSeparator.FindSeparatorChar(line);
            return OzCSVSeparator.SplitCsvLine(line, separator);
        }

        /// <summary>
        /// Blank or whitespace-only lines are skipped and return false; the caller ignores the
        /// return value and keeps reading until the end of the stream.
        /// </summary>
        private bool  ReadValue(StreamReader sr,List<T>items,char separator,string[] header)
        {
            string line = sr.ReadLine();
            if (string.IsNullOrWhiteSpace(line))
            {
                return false;
            }
            string[] dbs = OzCSVSeparator.SplitCsvLine(line, separator);
            SetImportList(items, header, dbs);
            return true;
        }

        /// <summary>
        /// Writes nothing for a null or empty array or for a row that joins to an empty string, so
        /// a missing header never produces a blank first line.
        /// </summary>
        private static void WriteLine(object[] items, StreamWriter file)
        {
            if (items == null)
            {
                return;
            }

            if (items.Length ==0)
            {
                return;
            }
            // The delimiter comes from the current culture, e.g. a comma under en-US, so the
            // exported separator depends on the machine's regional settings.
            var row = string.Join(CultureInfo.CurrentCulture.TextInfo.ListSeparator, items);

            if(string.IsNullOrEmpty(row))
            {
                return;
            }

            file.WriteLine(row);
        }
        /// <summary>
        /// An empty list reports 100 with a null path, which listeners can read as nothing to
        /// download. An exception is logged and also ends with 100 and null, so listeners always
        /// receive a final progress call.
        /// </summary>
        protected override void DoExport(IEnumerable<T> list, string path)
        {
            StreamWriter file = null;
            try
            {
                double count = list.Count();
                if (count == 0)
                {
                    CallOnExportProgress(100, null);
                    return;
                   
                }
                WriteToFile(file, path, list, count);
                CallOnExportProgress(100, path);
                return;
            }
            catch (Exception ex)
            {
                OzLogger.Log(logSource, LogLevel.Error, ex.Message);
                CallOnExportProgress(100, null);
                return;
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

        private void WriteToFile(StreamWriter file, string path, IEnumerable<T> itemList,double count)
        {
            using (file = new StreamWriter(path, false, Encoding.UTF8))
            {
                {
                    // Counters kept across the loop and advanced by the base class's
                    // ExportProgressChange once per written item.
                    int i = 0;
                    int a = 0;
                     var first = _header;
                        {
                            WriteLine(first, file);
                        }

                    foreach (T t in itemList)
                    {
                        var row = OzManagedItemImportExport.Export(t);
                        WriteLine(row, file);
                        ExportProgressChange(ref i, ref a, path, count);
                    }
                }
                file.Close();
            }
        }
    }
    
}
