using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Ozeki
{
    /// <summary>
    /// Payload for export progress events. Progress stays below 100 while work is running; 100
    /// marks the end of an export.
    /// </summary>
    public class OzExportImportArgs : EventArgs
    {
        /// <summary>
        /// Process from 1 to 100
        /// </summary>
        public int Progress { get; private set; }
        /// <summary>
        /// If exportation, this contain the exported file.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// A null path is passed for intermediate steps and for an empty export, so handlers must
        /// not assume a file exists until progress is 100 with a path.
        /// </summary>
        public OzExportImportArgs(int progress, string path)
        {
            this.Progress = progress;
            this.Path = path;
        }
    }

    /// <summary>
    /// Base exporter and importer for a specific ExportImport format (.XLX, .JSON, .XML, .TXT, .CSV)
    /// Override DoExport(...) to make it available in that format
    /// Override DoImport(...) to make it available in that format
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class OzExportImport<T> : OzDisposeable where T : OzManagedItem
    {
        /// <summary>
        /// Not read by this class; setting it does not change when the export, import or exception
        /// events fire.
        /// </summary>
        public bool RaiseEvent { get; set; } = false;

        /// <summary>
        /// Cached once per closed generic type, so each T gets its own value, used when creating
        /// items during import.
        /// </summary>
        protected static Type tType = typeof(T);

        protected static OzLogSource logSource = OzLogSource.Create("ExportImport");
        public virtual OzExportImportTypes Format { get; }

        /// <summary>
        /// This is the base folder where all Import/Export functions would happen if necessary
        /// </summary>
        protected static string Folder = Path.Combine(ZenbeNex.DataDir, "Imports");

        public OzExportImport()
        { }

        #region Exception event

        /// <summary>
        /// Report exceptions what may occur in a saparate thread
        /// </summary>
        public event EventHandler<OzEventArgs<Exception>> OnExceptionOccurred;
        /// <summary>
        /// A failure inside a subscriber is logged at Info level instead of being thrown, so one
        /// faulty handler cannot break the background work.
        /// </summary>
        protected virtual void CallOnExceptionOccurred(Exception exception) =>
            OnExceptionOccurred.Raise(this, new OzEventArgs<Exception>(exception),
                (ex) =>
                {
                    OzLogger.Log(logSource, LogLevel.Info, $"Problem in an ExportImport event: {ex.Message}");
                });

        #endregion

        #region Export

        /// <summary>
        /// Export to a specific file from a specific List
        /// </summary>
        /// <param name="list"></param>
        /// <param name="path"></param>
        public void Export(IEnumerable<T> list, string path)
        {
            // Fire-and-forget: the caller returns at once, and results arrive only through the
            // progress and import events. Exceptions thrown by DoExport are passed to
            // OnExceptionOccurred.
            Task.Factory.StartNew(() =>
           {
               try
               {
                   DoExport(list, path);
               }
               catch (Exception ex)
               {
                   CallOnExceptionOccurred(ex);
               }
           });
        }

        /// <summary>
        /// This method is called from the thread
        /// </summary>
        /// <param name="list"></param>
        /// <param name="path"></param>
        protected virtual void DoExport(IEnumerable<T> list, string path)
        { }

        /// <summary>
        /// Directly export to a specific stream from a specific List
        /// </summary>
        /// <param name="list"></param>
        /// <param name="stream"></param>
        public virtual void Export(IEnumerable<T> list, Stream stream)
        { }


        /// <summary>
        /// Help to compare an index in the loop, with an index that is not incremented in the loop
        /// </summary>
        /// <param name="index"></param>
        /// <param name="progress"></param>
        /// <param name="path"></param>
        protected void ExportProgressChange(ref int index, ref int progress, string path, double count)
        {
            // Index counts from 1, so an item count of 4 gives 25, 50, 75 and 100.
            index += 1;
            // Count is a double, which keeps the division fractional. For example, 1 of 3 gives
            // 33.33, which rounds to 33.
            int nowProgress = (int)Math.Round((index / count) * 100);
            // Only a rise is reported, so with many items the same percentage is not raised again
            // for every item.
            if (nowProgress > progress)
            {
                progress = nowProgress;
                // 100 is withheld here; the caller sends the final 100 together with the finished
                // path.
                if (progress < 100)
                {
                    CallOnExportProgress(progress, path);
                }
            }

        }

        #endregion

        #region Export Progress Event

        /// <summary>
        /// Report the progress of an export running in a saparate thread
        /// </summary>
        public event EventHandler<OzExportImportArgs> OnExportProgress;
        /// <summary>
        /// The log text names another component, but this method raises the generic export progress
        /// event.
        /// </summary>
        protected virtual void CallOnExportProgress(int progress, string path) =>
            OnExportProgress.Raise(this, new OzExportImportArgs(progress, path),
                (exception) =>
                {
                    OzLogger.Log(logSource, LogLevel.Info, $"Problem in an OzExcel event: {exception.Message}");
                });

        #endregion

        #region Import Progress Event
        /// <summary>
        /// Report the progress of an import
        /// </summary>
        public event EventHandler<OzExportImportArgs> OnImportProgress;
        #endregion

        #region Import
        /// <summary>
        /// Import from a specific file to a specific List
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public void Import(string path)
        {
            // Runs on a pool thread like Export, so the import completion event also fires on that
            // thread and not on the caller's.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    DoImport(path);
                }
                catch (Exception ex)
                {
                    CallOnExceptionOccurred(ex);
                }
            });
        }

        /// <summary>
        /// This method is called from the thread
        /// </summary>
        /// <param name="path"></param>
        protected virtual void DoImport(string path)
        { }

        /// <summary>
        /// Directly import from a specific stream to a specific List
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public void Import(Stream stream)
        {
        }

        /// <summary>
        /// Convenience overload that converts the lists to arrays and forwards to the array
        /// version.
        /// </summary>
        protected void SetImportList(List<T> items, List<string> headers, List<string> values)
        {
            SetImportList(items, headers.ToArray(), values.ToArray());
        }
        protected void SetImportList(List<T> items, string[] headers, string[] values)
        {
            // Needs a public parameterless constructor on the runtime type; otherwise
            // CreateInstance throws and the import aborts.
            var item = Activator.CreateInstance(tType) as T;
            // A row is kept only if mapping succeeds. A rejected item is disposed so its resources
            // are not left behind.
            if (OzManagedItemImportExport.Import(item, headers, values))
                items.Add(item);
            else
            {
                item?.Dispose();
            }
        }

        /// <summary>
        /// Send after successful import
        /// </summary>
        public event EventHandler<OzEventArgs<List<T>>> OnAllItemImported;
        protected virtual void CallOnAllItemImported(List<T> items)
        {
            // An empty result raises no event, so subscribers never see an empty list and get no
            // signal that nothing was imported.
            if (items.Count == 0)
                return;

            OnAllItemImported.Raise(this, new OzEventArgs<List<T>>(items),
                (exception) =>
                {
                    OzLogger.Log(logSource, LogLevel.Info, $"Problem in an OzExportImport event: {exception.Message}");
                });
        }

        #endregion

    }

    public class OzExportImport_C_JSON : OzExportImport<OzC>
    {
        public override OzExportImportTypes Format => OzExportImportTypes.JSON;

        protected override void DoExport(IEnumerable<OzC> list, string path)
        {
            // The zip goes in a "ZIP" subfolder beside the target, named after the target file
            // without its extension. Any earlier zip of that name is deleted first, so each run
            // replaces it.
            var dir = Path.GetDirectoryName(path);
            var zipDir = Path.Combine(dir, "ZIP");
            ZenbeNex.CreateDirIfNe(zipDir);

            var zipPath = Path.Combine(zipDir, $"{Path.GetFileNameWithoutExtension(path)}.zip");
            ZenbeNex.DeleteFile(zipPath);
            using (OzZipStorer zip = OzZipStorer.Create(zipPath))
            {
                // This enumerates the list once here and again in the loop, so a lazy sequence is
                // evaluated twice.
                var count = list.Count();
                if (count == 0)
                {
                    // An empty list finishes at 100 with a null path, and no zip path is reported.
                    CallOnExportProgress(100, null);
                    return;
                }

                // Each item is written to a randomly named temp folder and then added to the zip.
                // The folder is removed at the end.
                var tempDir = Path.Combine(dir, "Temp" + CyneTraStrings.RandomString());
                var ext = Path.GetExtension(path);
                ZenbeNex.CreateDirIfNe(tempDir);

                // Ceiling of 100 / count. For example, 3 items give 34 per item, which reports 34
                // and 68; 150 items give 1 per item.
                var part = (100+ count - 1)/ count;
                int progress = 0;
                foreach (OzC one in list)
                {
                    // Null entries are skipped, but they still count toward the total, so progress
                    // never reaches 100 inside the loop.
                    if (one == null)
                        continue;
                    // The file name comes from the item ID. Two IDs that sanitize to the same name
                    // map to the same temp file.
                    string tmpPath = Path.Combine(tempDir, CyneTraStrings.MakeValidFileName(one.ID) + ext);
                    var zipFilename = Path.GetFileName(tmpPath);
                    var json = OzSerialize.SerializeJsonEnvToString(one);
                    ZenbeNex.WriteFile(tmpPath, json);
                    zip.AddFile(OzCompression.Deflate, tmpPath, zipFilename);

                    progress += part;
                    if (progress < 100)
                        CallOnExportProgress(progress, null);
                }
                ZenbeNex.DeleteDirIfE(tempDir);
            }
            CallOnExportProgress(100, zipPath);
        }

        protected override void DoImport(string path)
        {
            var list = new List<OzC>();

            var ext = Path.GetExtension(path);
            // Format.ToString() gives "JSON", so the comparison is against the upper-cased
            // extension, ".JSON".
            string checkExt = "." + Format.ToString();
            // Each import unzips into a fresh random folder under Folder, so parallel imports do
            // not share files.
            var dir = Path.Combine(Folder, CyneTraStrings.RandomIntString());
            if (ext.ToLower() == ".zip")
            {
                if (OzZip.TryUnZip(path, dir, out List<string> paths))
                {
                    foreach (var one in paths)
                    {
                        // Entries of any other type in the archive are ignored.
                        if (Path.GetExtension(one).ToUpper() != checkExt)
                            continue;

                        // If the payload is not an OzC, this adds a null entry to the list.
                        var item = OzSerialize.DeserializeJsonEnv(ZenbeNex.ReadToEnd(one)) as OzC;
                        list.Add(item);
                    }
                    ZenbeNex.DeleteDirIfE(dir);
                    // If unzipping fails, no event is raised and the import ends silently.
                    CallOnAllItemImported(list);
                }
            }
            else
            {
                // A file that is not a zip is read as a single item, whatever its extension.
                var item = OzSerialize.DeserializeJsonEnv(ZenbeNex.ReadToEnd(path)) as OzC;
                list.Add(item);
                CallOnAllItemImported(list);
            }
        }
    }

    public class OzExportImport_C_XML : OzExportImport<OzC>
    {
        public override OzExportImportTypes Format => OzExportImportTypes.XML;

        protected override void DoExport(IEnumerable<OzC> list, string path)
        {
            var dir = Path.GetDirectoryName(path);


            var zipDir = Path.Combine(dir, "ZIP");
            ZenbeNex.CreateDirIfNe(zipDir);

            var zipPath = Path.Combine(zipDir, $"{Path.GetFileNameWithoutExtension(path)}.zip");
            ZenbeNex.DeleteFile(zipPath);
            using (OzZipStorer zip = OzZipStorer.Create(zipPath))
            {
                var count = list.Count();
                if (count == 0)
                {
                    CallOnExportProgress(100, null);
                    return;
                }

                // The same temp-folder and zip steps as the JSON exporter, with each item saved
                // through OzSerialize.Save.
                var tempDir = Path.Combine(dir, "Temp" + CyneTraStrings.RandomString());
                var ext = Path.GetExtension(path);
                Directory.CreateDirectory(tempDir);

                // Ceiling of 100 / count. For example, 3 items add 34 per step.
                var part = (100 + count - 1) / count;
                int progress = 0;
                foreach (OzC one in list)
                {
                    if (one == null)
                        continue;
                    string tmpPath = Path.Combine(tempDir, CyneTraStrings.MakeValidFileName(one.ID) + ext);
                    var zipFilename = Path.GetFileName(tmpPath);

                    OzSerialize.Save(one, tmpPath);

                    zip.AddFile(OzCompression.Deflate, tmpPath, zipFilename);

                    progress += part;
                    if (progress < 100)
                        CallOnExportProgress(progress, null);
                }
                Directory.Delete(tempDir, true);
            }
            CallOnExportProgress(100, zipPath);
        }

        protected override void DoImport(string path)
        {
            var list = new List<OzC>();

            var ext = Path.GetExtension(path);
            // Gives ".XML", which is compared with the upper-cased extension of each entry.
            string checkExt = "."+ Format.ToString();
            var dir = Path.Combine(Folder, CyneTraStrings.RandomIntString());
            if (ext.ToLower() == ".zip")
            {
                if (OzZip.TryUnZip(path, dir, out List<string> paths))
                {
                    foreach (var one in paths)
                    {
                        if (Path.GetExtension(one).ToUpper() != checkExt)
                            continue;

                        // If an entry does not load as an OzC, a null is added to the list.
                        list.Add(OzSerialize.Load(one) as OzC);
                    }
                    ZenbeNex.DeleteDirIfE(dir);
                    CallOnAllItemImported(list);
                }
            }
            else
            {
                list.Add(OzSerialize.Load(path) as OzC);
                CallOnAllItemImported(list);
            }
        }

    }
}
