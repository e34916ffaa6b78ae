/*
 * Reads and writes managed items as one JSON object that holds a single array under the type's
 * plural display name. Export turns each item into its exported strings and pairs them by index
 * with the header names given to the constructor, skipping empty values. It writes the whole
 * object at once, after reporting progress per item. Import parses that object, collects the
 * non-empty name/value pairs of each array element, and passes them to SetImportList. It then
 * raises the all-imported event once with the full list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ozeki
{
    public class OzJson<T> : OzExportImport<T> where T : OzManagedItem
    {
        /// <summary>
        /// Property names used on export, matched to exported values by position; it needs at least
        /// as many entries as an item exports values.
        /// </summary>
        private string[] _header = null;

        public override OzExportImportTypes Format
        {
            get
            {
                return OzExportImportTypes.JSON;
            }
        }

        public OzJson(string[] header = null)
        {
            _header = header;
        }

        /// <summary>
        /// A missing file or a missing array returns without raising any event; exceptions are
        /// logged only.
        /// </summary>
        protected override void DoImport(string path)
        {
            try
            {
                if (File.Exists(path) == false)
                {
                    return;
                }

                string json = File.ReadAllText(path);
                // The array is looked up under the same plural name that WriteToFile writes, e.g.
                // an entity with plural Contacts is read from {"Contacts":[...]}.
                JArray array = JObject.Parse(json)[OzEntityDescription.Create(typeof(T)).NiceTypeNamePlural] as JArray;
                if (array == null)
                {
                    return;
                }
                List<string> headers = new List<string>();
                List<string> values  = new List<string>();

                var list = new List<T>();
                foreach (JToken item in array.Children())
                {
                    // Both lists are reused for every element and cleared first, so names and
                    // values from one item do not carry into the next.
                    headers.Clear();
                    values.Clear();
                    SetValues(item, headers, values);
                    SetImportList(list, headers, values);
                }
                CallOnAllItemImported(list);
            }
            catch (Exception ex)
            {
                OzLogger.Log(logSource, LogLevel.Error, "OzJson is not working: " + ex.Message);
                return;
            }
        }

        private void SetValues(JToken entity, List<string> headers, List<string> values)
        {
            foreach (var item in entity.Children())
            {
                SetValue(item, headers, values);
            }
        }

        /// <summary>
        /// Non-property tokens and empty values are skipped. Name and value are always added
        /// together, so both lists stay aligned by index.
        /// </summary>
        private void SetValue(JToken item, List<string> headers, List<string> values)
        {
            JProperty p = item as JProperty;
            if (p == null)
            {
                return;
            }
            string v = p.Value.ToString();
            if (string.IsNullOrEmpty(v))
            {
                return;
            }
            headers.Add(p.Name);
            values.Add(v);
        }

        /// <summary>
        /// An empty list or an exception ends with progress 100 and a null path, just as in the CSV
        /// export.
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

        /// <summary>
        /// The whole array is built before the file is opened, so every per-item progress step is
        /// reported before anything is written.
        /// </summary>
        private void WriteToFile(StreamWriter file, string path, IEnumerable<T> itemList, double count)
        {
            var prop    = OzEntityDescription.Create(typeof(T));
            string plural = prop.NiceTypeNamePlural;

            var itemArray = getItemArray(itemList,path,count);
            JObject o = new JObject(new JProperty(plural,itemArray));
            if (o.Count == 0)
            {
                return;
            }
            using (file = new StreamWriter(path, false, Encoding.UTF8))
            {
                file.Write(o.ToString(Formatting.None));
                file.Flush();
                file.Close();
            }
        }

        /// <summary>
        /// Items whose export is null still advance progress. Items whose values are all empty are
        /// left out of the array.
        /// </summary>
        private JArray getItemArray<E>(IEnumerable<E> itemList, string path, double count) where E : OzManagedItem, T
        {
            JArray rarr = new JArray();
            int i = 0;
            int a = 0;
            foreach (var item in itemList)
            {
                var exportList = OzManagedItemImportExport.Export(item);
                if (exportList == null)
                {
                    ExportProgressChange(ref i, ref a, path, count);
                    continue;
                }
                JObject temp = new JObject();

                AddToJObject(exportList, temp);
                if (temp.Count == 0)
                {
                    continue;
                }
                rarr.Add(temp);
                ExportProgressChange(ref i, ref a, path, count);
            }
            return rarr;
        }

        /// <summary>
        /// Values and header names pair by index, e.g. values ["Ann","","5"] with header [Name,
        /// Mail, Age] give {"Name":"Ann","Age":"5"}; empty values are dropped rather than written
        /// as empty strings.
        /// </summary>
        private void AddToJObject(string[] exportList, JObject temp)
        {
            int l = exportList.Length;
            for (int i = 0; i < l; i++)
            {
                string item = exportList[i];
                if (string.IsNullOrEmpty(item) == false)
                {
                    temp.Add(new JProperty(_header[i], item));
                }
            }
        }
    }
}
