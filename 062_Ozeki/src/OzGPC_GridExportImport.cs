/*
 * Builds a horizontal toolbar beside a grid that exports the grid's items to a file and imports
 * items from uploaded files, in formats picked from a combo. init creates a hidden progress bar, a
 * hidden download link, the format combo (shown only with more than one format), and the Export
 * and Import buttons for whichever lists were given. Clicking Export disposes any earlier
 * provider, gets a new one, swaps the combo for the progress bar, and exports to a timestamped
 * file in the shared Exports folder. The progress handler then restores the controls and points
 * the link at the file. An upload runs an import provider whose all-imported event adds the items
 * to the grid's item manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Globalization;
using System.Reflection;

namespace Ozeki
{
    public class OzGPC_GridExportImport<T> : OzGPC_List where T : OzManagedItem, new()
    {
        private OzGPC_TaskProgress _progress;

        private OzGPC_Hyperlink _link;

        private OzGPC_ExportTypeCombo _combo;

        private OzGPC_Button _exportBtn;

        private OzGPC_FileUploadButton _importFileManager;

        /// <summary>
        /// Provider of the latest export; replaced and disposed on each click and on Dispose.
        /// </summary>
        private OzExportImport<T> _export;

        /// <summary>
        /// Provider of the latest import, disposed before each new upload and on Dispose.
        /// </summary>
        private OzExportImport<T> _import;

        /// <summary>
        /// Formats offered for export; when null no Export button is created.
        /// </summary>
        private List<OzExportImportTypes> _exports;

        /// <summary>
        /// Formats offered for import; when null no Import upload button is created.
        /// </summary>
        private List<OzExportImportTypes> _imports;
        private OzGPC_Grid<T>             _grid;
        /// <summary>
        /// Optional item type: when set, only items assignable to it are exported and its display
        /// name prefixes the file name. When null it is filled from the grid's item manager the
        /// first time a file name is built.
        /// </summary>
        protected System.Type             _type;

        /// <summary>
        /// File name of the next export, rebuilt by setFileNameInHref before every export.
        /// </summary>
        private string _path;

        /// <summary>
        /// Fixed file extension; when empty the extension follows the format selected in the combo.
        /// </summary>
        private string _ext;

        /// <summary>
        /// Shared folder under DataDir that receives every export, created once by the static
        /// constructor.
        /// </summary>
        private static string Folder;

        static OzGPC_GridExportImport()
        {
            Folder = System.IO.Path.Combine(ZenbeNex.DataDir, "Exports");
            System.IO.Directory.CreateDirectory(Folder);
        }

        /// <summary>
        /// Both lists start as the same format list, and the mode decides which of them is passed
        /// to init. A null list means the matching button is never created.
        /// </summary>
        public OzGPC_GridExportImport(OzGPC_Grid<T> grid, OzExportImportMode mode, string fileExtension, params OzExportImportTypes[] types)
        {
            _ext = fileExtension;
            List<OzExportImportTypes> exports = types.ToList();
            List<OzExportImportTypes> imports = types.ToList();
            if (mode == OzExportImportMode.Both)
            {
                init(exports, imports, grid);
            }
            else if (mode == OzExportImportMode.Export)
            {
                init(exports, null, grid);
            }
            else if (mode == OzExportImportMode.Import)
            {
                init(null, imports, grid);
            }
        }

        public OzGPC_GridExportImport(List<OzExportImportTypes> exports, List<OzExportImportTypes> imports, OzGPC_Grid<T> grid, System.Type type = null)
        {
            init(exports, imports, grid, type);
        }

        /// <summary>
        /// values is the union of both lists, exports first, with duplicates from imports dropped,
        /// e.g. exports CSV and imports CSV, JSON give CSV, JSON.
        /// </summary>
        private void init(List<OzExportImportTypes> exports, List<OzExportImportTypes> imports, OzGPC_Grid<T> grid, System.Type type = null)
        {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "10px";
            _grid = grid;
            _type = type;
            AddClass("GridExport");
            // The progress bar starts hidden and is shown only while an export runs.
            _progress = new OzGPC_TaskProgress(0);
            _progress.CSS.Box.Display = BoxDisplay.None;
            _progress.CSSUpdate();
            Add(_progress);
            var img = new OzGPC_Image("export_download.svg");
            img.CSS.Box.Width = img.CSS.Box.Height = "16px";
            img.CSSUpdate();
            // The download link stays hidden until an export finishes with a file that exists.
            _link = new OzGPC_Hyperlink("", img,OzTargetPage._self);
            _link.CSS.Box.Display = BoxDisplay.None;
            _link.CSSUpdate();
            _link.Download = true;
            Add(_link);
            List<OzExportImportTypes> values = new List<OzExportImportTypes>();
            if (exports != null)
            {
                values = values.Concat(exports).ToList();
            }

            if (imports != null)
            {
                foreach (var import in imports)
                {
                    if (values.Contains(import) == false)
                    {
                        values.Add(import);
                    }
                }
            }

            _exports = exports;
            _imports = imports;
            _combo   = new OzGPC_ExportTypeCombo(values);
            _combo.OnInputValueChanged += _combo_OnInputValueChanged;
            // With a single format there is nothing to choose, so the combo is not added, though
            // its value still decides the extension and the providers.
            if (values.Count > 1)
            {
                Add(_combo, "auto", "100%");
            } 
            addExportBtn();
            addImportBtn();
            // Builds the first file name and href during setup, without refreshing the control.
            setFileNameInHref(false);
        }

        private void addExportBtn()
        {
            if (_exports == null)
            {
                return;
            }
            _exportBtn         =  new OzGPC_Button("Export");
            _exportBtn.JS.OnClick += Export_OnClick;
            _exportBtn.Class      =  "OzGrayControlButton OzControlButton";
            Add(_exportBtn);
        }

        private void addImportBtn()
        {
            if (_imports == null)
            {
                return;
            }
            _importFileManager        =  new OzGPC_FileUploadButton("filemanager", "Uploads");
            _importFileManager.Multiple = true;
            _importFileManager.UploadButton.Label = "Import";
            _importFileManager.UploadButton.Class =  "OzGrayControlButton OzControlButton";
            _importFileManager.Extension          =  SetExtension();
            _importFileManager.OnFileUploaded     += _importFileManager_OnFileUploaded;
            _importFileManager.UploadButton.CSS.Box.Margin = "0px";
            _importFileManager.CSSUpdate();
            Add(_importFileManager);
        }

        /// <summary>
        /// Returns the fixed extension or, when none is set, the combo value's text, always with a
        /// leading dot, e.g. csv becomes .csv.
        /// </summary>
        protected virtual string SetExtension()
        {
            string extension = _ext;
            if (string.IsNullOrEmpty(extension))
            {
                extension = _combo.Value.ToString();
            }

            if (extension.StartsWith(".") == false)
            {
                extension = "." + extension;
            }

            return extension;
        }

        /// <summary>
        /// The import format is read from the combo at upload time, so each upload uses whatever
        /// format is selected then; a null provider ends the import without any message.
        /// </summary>
        private void _importFileManager_OnFileUploaded(object sender, FileUploadEventArgs e)
        {
            ImportDispose();
            var type = _combo.Value;
            _import = GetImportProvider(type);
            if (_import == null)
            {
                return;
            }
            _import.OnAllItemImported += Import_OnAllItemImported;
            _import.Import(e.Path);
        }

        /// <summary>
        /// Detaches from the sending provider so the handler runs once per import, then adds all
        /// imported items to the grid in one call.
        /// </summary>
        private void Import_OnAllItemImported(object sender, OzEventArgs<List<T>> e)
        {
            ((OzExportImport<T> )sender).OnAllItemImported -= Import_OnAllItemImported;
            _grid.ItemManager.Add(e.Item);
        }

        /// <summary>
        /// Enables each button only when the chosen format is in that button's list. For importable
        /// formats it also updates the upload extension so the file picker matches the new format.
        /// </summary>
        private void _combo_OnInputValueChanged(object                                     sender,
                                                OzAjaxUpdateArgs_WithItemT<OzExportImportTypes> e)
        {
            if (_imports != null && _imports.Exists(x => x == e.Item))
            {
                if (_importFileManager != null)
                {
                    _importFileManager.SetExtension(SetExtension(), e.Response);
                    ButtonEnabled(_importFileManager.UploadButton, true);
                }
            }
            else
            {
                if (_importFileManager != null)
                {
                    ButtonEnabled(_importFileManager.UploadButton, false);
                }
            }
            if (_exports != null && _exports.Exists(x => x == e.Item))
            {
                ButtonEnabled(_exportBtn, true);
            }
            else
            {
                ButtonEnabled(_exportBtn, false);
            }
        }

        /// <summary>
        /// Skips the refresh when the button does not exist or is already in the wanted state.
        /// </summary>
        private void ButtonEnabled(OzGPC_Button btn, bool enabled)
        {
            if (btn == null || btn.Enabled == enabled)
            {
                return;
            }
            btn.Enabled = enabled;
            btn.Refresh();
        }

        protected virtual OzExportImport<T> GetImportProvider(OzExportImportTypes value)
        {
            return new OzItemManager_ExportImprt<T>().Import(value);
        }

        /// <summary>
        /// Only the final call, at 100 or more, restores the UI: it detaches, hides the progress
        /// bar and, when the path is set and the file exists, shows the download link. A null path,
        /// as sent for an empty list or a failed export, leaves the link hidden but still restores
        /// the combo and the button.
        /// </summary>
        private void Export_OnExportProgress(object sender, OzExportImportArgs e)
        {
            _progress.SetValue(e.Progress);
            if (e.Progress >= 100)
            {
                ((OzExportImport<T> )sender).OnExportProgress -= Export_OnExportProgress;
                _progress.CSS.Box.Display = BoxDisplay.None;
                _progress.Refresh();
                string path = e.Path;
                if (string.IsNullOrEmpty(path) == false)
                {
                    if (File.Exists(path))
                    {
                        if (_link.Href != path)
                        {
                            // The href is the file path relative to DataDir, e.g. DataDir
                            // /srv/data and file /srv/data/Exports/a.csv give /Exports/a.csv. It
                            // is registered as static content owned by this control, and Dispose
                            // unregisters it.
                            Uri o = new Uri(path);
                            Uri d = new Uri(ZenbeNex.DataDir + System.IO.Path.DirectorySeparatorChar);
                            _link.Href = "/" + d.MakeRelativeUri(o).ToString();
                            OzHttpRequestFilterStaticContent.RegisterContent(_link.Href, path, this);
                        }
                        _link.CSS.Box.RemoveCSS(BoxPropertiesEnum.Display);
                        _link.Refresh();
                    }
                }

                //combo
                _combo.CSS.Box.RemoveCSS(BoxPropertiesEnum.Display);
                _combo.Refresh();
                //button
                _exportBtn.Enabled = true;
                _exportBtn.Refresh();
            }
        }

        private void ExportDispose()
        {
            if (_export == null)
            {
                return;
            }
            _export.Dispose();
            _export = null;
        }

        private void ImportDispose()
        {
            if (_import == null)
            {
                return;
            }
            _import.Dispose();
            _import = null;
        }
        
        /// <summary>
        /// IsDisposed is checked both before and after taking the lock, so concurrent calls dispose
        /// only once. Providers are released first, then the static content this control
        /// registered, then the child controls, and finally the base list.
        /// </summary>
        public override void Dispose()
        {
            if (this.IsDisposed)
            {
                return;
            }
            lock (this.SYNC)
            {
                if (this.IsDisposed)
                {
                    return;
                }

                ExportDispose();
                ImportDispose();
                OzHttpRequestFilterStaticContent.UnregisterAllContent(this);
                if (_combo != null)
                {
                    _combo.Dispose();
                    _combo = null;
                }

                if (_progress != null)
                {
                    _progress.Dispose();
                    _progress = null;
                }

                if (_link != null)
                {
                    _link.Dispose();
                    _link = null;
                }

                if (_exportBtn != null)
                {
                    if (_exportBtn.JS != null)
                    {
                        _exportBtn.JS.OnClick -= Export_OnClick;
                    }
                    _exportBtn.Dispose();
                    _exportBtn = null;
                }

                if (_importFileManager != null)
                {
                    _importFileManager.Dispose();
                    _importFileManager = null;

                }
                base.Dispose();
            }
        }

        /// <summary>
        /// The format is read before the old provider is disposed. A new timestamped file name is
        /// made on every click, and the progress handler is attached before Export starts so the
        /// final call is received.
        /// </summary>
        private void Export_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            var type = _combo.Value;
            ExportDispose();
            _export = GetExportProvider(type);
            if (_export == null)
            {
                return;
            }
            updateAppearance();
            setFileNameInHref(false);
            _export.OnExportProgress += Export_OnExportProgress;
            string path = Path.Combine(Folder, _path);
            System.Collections.Generic.IEnumerable<T>
                itemList = loadItemsToExport();
            _export.Export(itemList, path);
            return;
        }

        protected virtual OzExportImport<T> GetExportProvider(OzExportImportTypes value)
        {
            return new OzItemManager_ExportImprt<T>().Export(value);
        }

        /// <summary>
        /// Locks the UI while an export runs: disables the button, hides the combo, resets and
        /// shows the progress bar, and hides any earlier download link.
        /// </summary>
        private void updateAppearance()
        {
            _exportBtn.Enabled = false;
            _exportBtn.Refresh();
            _combo.CSS.Box.Display = BoxDisplay.None;
            _combo.RefreshStyle();
            _progress.SetValue(0);
            _progress.CSS.Box.RemoveCSS(BoxPropertiesEnum.Display);
            _progress.RefreshStyle();
            if (_link.CSS.Box.Display != BoxDisplay.None)
            {
                _link.CSS.Box.Display = BoxDisplay.None;
                _link.RefreshStyle();
            }
        }

        /// <summary>
        /// The name is prefix_yyyyMMddHHmmss.ext, built in invariant culture with the extension
        /// lower-cased and without its dot. The prefix is the type's plural display name, or its
        /// name plus s, converted for file names. If that lookup throws, the item manager's name is
        /// used instead.
        /// </summary>
        private void setFileNameInHref(bool refresh)
        {
            string extension = _ext;
            if (string.IsNullOrEmpty(extension))
            {
                extension = OzGPC_CreateNames.A_FileExtensionForExportFormat(_combo.Value);
            }
            if (extension.StartsWith("."))
            {
                extension = extension.Substring(1);
            }

            string date = OzDateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            string prefix = string.Empty;
            try
            {
                if (_type == null)
                {
                    _type = _grid.ItemManager.ItemType;
                }
                var attribute = OzA_NiceTypeName.Get(_type);
                prefix = attribute.Plural;
                if (String.IsNullOrEmpty(prefix))
                {
                    prefix = attribute.Name + "s";
                }
                prefix = prefix.ToFileName();
            }
            catch
            {
                prefix = _grid.ItemManager.Name;
            }
            _path = prefix + "_" + date + "." + extension.ToLower();
            // Provisional href; after an export the progress handler replaces it with the path
            // relative to DataDir when the two differ.
            _link.Href = "/Exports/" + _path;
            if (refresh)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Selected rows win: when any are selected only they are exported. Otherwise every item of
        /// the manager is exported, filtered to _type when it is set.
        /// </summary>
        private System.Collections.Generic.IEnumerable<T> loadItemsToExport()
        {
            System.Collections.Generic.IEnumerable<T> rItems = null;
            List<T> selectedItems = _grid.SelectedRows;
            if (selectedItems.Count > 0)
            {
                rItems = new OzMemoryQuery<T>(selectedItems).Select().EnumerableQuery();
            }
            else
            {
                if (_type == null)
                {
                    rItems = _grid.ItemManager.Select().EnumerableQuery();
                }
                else
                {
                    rItems = _grid.ItemManager.Select().Where(x=> _type.IsAssignableFrom(x.GetType())).EnumerableQuery();
                }
            }
            return rItems;
        }
    }
}
