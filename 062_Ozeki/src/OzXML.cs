/*
 * Reads and writes items as XML with a root element named by the type's plural nice name, one
 * element per item named by the singular nice name, and one child element per field. Spaces in
 * names become hyphens on export and are turned back on import, because XML names cannot contain
 * spaces. Import loads the whole document, turns each item element's children into parallel header
 * and value lists for SetImportList, then delivers all items at once. Export streams elements
 * through XmlWriter and names each field from _header by position. Errors are logged, and a failed
 * export reports progress 0 rather than 100.
 */
using System;
using System.Collections.Generic;
using Ozeki;
using System.Xml;
using System.Linq;

namespace Ozeki
{
    public class OzXML<T> : OzExportImport<T>
        where T : OzManagedItem
    {

        private string[] _header;

        public override OzExportImportTypes Format
        {
            get
            {
                return OzExportImportTypes.XML;
            }
        }

        public OzXML(string[] header = null)
        {
            _header = header;
        }


        protected override void DoImport(string path)
        {
            try
            {
                // A missing file returns quietly, and no import callback is made.
                if (!System.IO.File.Exists(path))
                {
                    return;
                }
                var importList = new List<T>();
                ReadfromXML(path, importList);
                CallOnAllItemImported(importList);
            }
            catch (Exception x1)
            {
                OzLogger.Log(logSource, LogLevel.Error, "OzXML is not working: " + x1.Message);
            }
        }

        private void ReadfromXML(string path, List<T> items)
        {
            var doc = new XmlDocument();
            // With no resolver, DTDs or external entities referenced by the file are not fetched
            // while loading.
            doc.XmlResolver = null;
            using (var stream = System.IO.File.Open(path, System.IO.FileMode.Open))
            {
                doc.Load(stream);
            }

            var entity = OzEntityDescription.Create(typeof(T));
            string text = entity.NiceTypeName.Replace(" ", "-");

            var headerList = new List<string>();
            var envList = new List<string>();
            // GetElementsByTagName matches elements at any depth, so the root element's name is
            // not checked.
            var list = doc.GetElementsByTagName(text);

            foreach (var item in list)
            {
                var node = item as XmlNode;

                // The two lists are reused across items and cleared first, so each SetImportList
                // call sees only one item's fields.
                headerList.Clear();
                envList.Clear();

                this.SetValues(node, headerList, envList);
                this.SetImportList(items, headerList, envList);
            }
        }

        private void SetValues(XmlNode node, List<string> headers, List<string> values)
        {
            foreach (var child in node.ChildNodes)
            {
                // Every child node adds a name/value pair, including text or comment nodes if
                // present.
                SetValue(child as XmlNode, headers, values);
            }
        }
        private void SetValue(XmlNode node, List<string> headers, List<string> values)
        {
            if (node == null)
            {
                return;
            }

            // InnerText joins all descendant text, so any markup nested inside a field is
            // flattened into one string.
            var envs = node.InnerText;
            // Reverses the export naming, so an element named Phone-number yields the header
            // "Phone number".
            var nodeName = node.Name.Replace("-", " ");

            headers.Add(nodeName);
            values.Add(envs);

        }

        protected override void DoExport(IEnumerable<T> list, string path)
        {
            XmlWriter writer = null;
            try
            {
                var count = (double)list.Count();

                // With zero items no file is created.
                if (count == 0)
                {
                    CallOnExportProgress(100, null);
                    return;
                }

                WriteToXML(writer, path, list, count);

                CallOnExportProgress(100, path);
            }
            catch (System.Exception ex)
            {
                OzLogger.Log(logSource, LogLevel.Error, ex.Message);
                CallOnExportProgress(0, null);
            }
            finally
            {
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
            }
        }

        private void WriteToXML(XmlWriter writer, string path, IEnumerable<T> itemList, double count)
        {
            var i = 0;
            var j = 0;
            // The file at path is overwritten, and disposing the writer completes the document.
            using (writer = XmlWriter.Create(path))
            {
                var entity = OzEntityDescription.Create(typeof(T));

                string itemElementName = entity.NiceTypeName.Replace(" ", "-");
                string listElementName = entity.NiceTypeNamePlural.Replace(" ", "-");

                writer.WriteStartElement(listElementName);
                foreach (var item in itemList)
                {
                    var exportList = OzManagedItemImportExport.Export(item);
                    // An item whose export array is null gets no element but is still counted
                    // toward progress.
                    if (exportList != null)
                    {
                        writer.WriteStartElement(itemElementName);
                        Writer(exportList, writer);
                        writer.WriteEndElement();
                        // Flushing after each item pushes that item's output to the file before
                        // the next one starts.
                        writer.Flush();
                    }

                    this.ExportProgressChange(ref i, ref j, path, count);
                }
                writer.WriteEndElement();

            }
        }

        private void Writer(string[] exportList, XmlWriter writer)
        {
            var count = exportList.Length;
            var i = 0;
            for (; i < count; ++i)
            {
                var data = CyneTraStrings.Trim(exportList[i]);
                // Values pair with headers by index, so _header must be non-null and have at least
                // as many entries as each export array.
                var header = _header[i].Replace(" ", "-");
                writer.WriteStartElement(header);
                // WriteString escapes characters such as < and & so they are written as text
                // rather than markup.
                writer.WriteString(data);
                writer.WriteEndElement();
            }
        }
    }
}
