/*
 * Imports and exports managed items as nested JSON, where the file holds one serialized list and
 * each entry of that list is a separately serialized item. DoExport counts the items.
 * getItemListSerialized then serializes each item, calling the IOzExport hooks around it and
 * reporting progress per item, and WriteToFile writes the outer list in one go. DoImport reverses
 * this: it deserializes the outer list, then each entry, runs the IOzImport hook and hands the
 * surviving items to CallOnAllItemImported. Errors are logged rather than thrown, and every export
 * ends with a progress report of 100 that carries the path only on success.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.IO;
using System;
using static System.Text.Encoding;
using System.Linq;

namespace Ozeki
{
    public class OzExportImportOzeki<T> : OzExportImport<T>
        where T : OzManagedItem
    {
        private string[] _header;


        public override OzExportImportTypes Format
        {
            get
            {
                return OzExportImportTypes.OZEKI;
            }
        }

        public OzExportImportOzeki(string[] header = null)
        {
            _header = header;
        }

        protected override void DoImport(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return;
                }

                // The file must deserialize to a list of strings, each one a serialized item.
                // Anything else gives null, and the import stops without calling
                // CallOnAllItemImported.
                var list = OzSerialize.DeserializeJsonEnv(File.ReadAllText(path)) as List<string>;
                if (list == null)
                {
                    return;
                }

                var importList = new List<T>();
                foreach (var item in list)
                {
                    try
                    {
                        // Each record is deserialized inside its own try, so a bad record is
                        // logged and skipped while the rest still import. A record of another type
                        // throws at the cast to T and lands in the same catch.
                        var obj = OzSerialize.DeserializeJsonEnv(item);
                        if (obj is IOzImport)
                        {
                            ((IOzImport)obj).HandleImportComplete();
                        }
                        importList.Add((T)obj);
                    }
                    catch (Exception ex)
                    {
                        OzLogger.Log(logSource, LogLevel.Error, "Error while importing Ozeki format data record: " + ex.Message);
                    }
                }
                // Only records that deserialized and cast successfully reach the callback; an
                // empty list is still delivered.
                CallOnAllItemImported(importList);
            }
            catch (Exception x1)
            {
                OzLogger.Log(logSource, LogLevel.Error, "Error while importing Ozeki format: " + x1.Message);
            }
        }

        private void SetValues(JToken entity, List<string> headers, List<string> values)
        {
            // Iterate through the children of entity
            foreach (var child in entity.Children())
            {
                SetValue(child, headers, values);
            }
        }
        private void SetValue(JToken item, List<string> headers, List<string> values)
        {
            var child = item as JProperty;
            if (child == null)
            {
                return;
            }
            var value = child.Value.ToString();
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            headers.Add(child.Name);
            values.Add(value);

        }

        protected override void DoExport(IEnumerable<T> list, string path)
        {

            StreamWriter file = null;
            try
            {
                // Count() walks the sequence once, and serialization walks it again, so the
                // sequence must be re-enumerable. With zero items no file is created or touched,
                // and progress 100 is reported with a null path.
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
                // A null path with progress 100 marks the export as finished without a usable
                // file.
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
            var list = this.getItemListSerialized<T>(itemList, path, count);

            // An empty serialization result leaves any existing file at the path unchanged.
            if (string.IsNullOrEmpty(list))
            {
                return;
            }
            // The false argument overwrites the file instead of appending; Encoding.UTF8 makes the
            // writer emit a byte order mark.
            using (file = new StreamWriter(path, false, UTF8))
            {
                file.Write(list);
                file.Flush();
                file.Close();
            }
        }

        private string getItemListSerialized<E>(IEnumerable<E> itemList, string path, double count) where E : OzManagedItem, T
        {
            var list = new List<string>();
            var i = 0;
            var j = 0;
            foreach (var item in itemList)
            {
                // The hooks bracket this item's own serialization. If SerializeJsonEnvToString
                // throws, HandleExportComplete is skipped for that item and the whole export falls
                // into DoExport's catch.
                if (item is IOzExport)
                {
                    ((IOzExport)item).HandleExportGetReady();
                }
                var json = OzSerialize.SerializeJsonEnvToString(item);
                if (item is IOzExport)
                {
                    ((IOzExport)item).HandleExportComplete();
                }
                list.Add(json);

                // Both counters are kept across the loop and passed by reference, so the base
                // class can update them between items.
                ExportProgressChange(ref i, ref j, path, count);
            }
            // The per-item JSON strings are serialized again as one list of strings. This double
            // encoding is what DoImport unpacks in two stages.
            return OzSerialize.SerializeJsonEnvToString(list);
        }
    }
}
