/*
 * A combo box that remembers chosen items on disk. Each item parsed by TryParse is serialized to a
 * file named by its ID under a folder of ZenbeNex.DataDir. FillOptions reloads that folder on
 * every call and merges the stored items with the manager's query result. On a shared ID, the
 * query result's entry wins. The options are then rebuilt sorted by label, and the earlier
 * selection is restored by ID. Forget deletes a stored file and rebuilds the options.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;

#endregion

namespace Ozeki
{
    public class OzGPC_ComboBox4ItemWithMemory<T> : OzGPC_ComboBox4GlobalItemManager_Null<T>
        where T : OzManagedItemWithName, new()
    {
        /// <summary>
        /// Rebuilt from the folder on each LoadStorage call and keyed by item ID; Forget looks
        /// items up here.
        /// </summary>
        private ConcurrentDictionary<string, T> _storage;
        private string _storageDir;

        public OzGPC_ComboBox4ItemWithMemory(string name, string dir) : base(name, "--Please select--")
        {
            // Set before Init because Init reaches LoadStorage, which reads this path.
            _storageDir = Path.Combine(ZenbeNex.DataDir, dir);
            Init();
        }

        public OzGPC_ComboBox4ItemWithMemory(string name, string nullOptionName,
            string dir) : base(name, nullOptionName)
        {
            _storageDir = Path.Combine(ZenbeNex.DataDir, dir);
            Init();
        }

        /// <summary>
        /// Only writes the file; the new item appears in the options on the next FillOptions.
        /// </summary>
        public void Learn(T item)
        {
            ZenbeNex.CreateDirIfNe(_storageDir);
            OzSerialize.Save(item, Path.Combine(_storageDir, item.ID));
        }

        public void Init()
        {
            FillOptions();
        }

        /// <summary>
        /// Returns false when the key was not in the storage as last loaded, or when the file
        /// deletion reports failure. Options are rebuilt only after a successful delete.
        /// </summary>
        public bool Forget(string key)
        {
            T item;
            if (!_storage.TryGetValue(key, out item))
            {
                return false;
            }

            var ip = ZenbeNex.DeleteFile(Path.Combine(_storageDir, item.ID));
            if (ip)
            {
                FillOptions();
            }

            return ip;
        }

        /// <summary>
        /// LoadStorage leaves an empty storage when no folder is set. Otherwise it creates the
        /// folder if needed and loads every file in it. If two files give the same ID, TryAdd keeps
        /// the first one loaded.
        /// </summary>
        private void LoadStorage()
        {
            _storage = new ConcurrentDictionary<string, T>();
            if (string.IsNullOrEmpty(_storageDir))
            {
                return;
            }

            ZenbeNex.CreateDirIfNe(_storageDir);

            // 1. load items from repository
            foreach (string pFile in ZenbeNex.ListFiles(_storageDir))
            {
                T complexItem =
                    OzSerialize.Load(Path.Combine(_storageDir, pFile)) as T;
                _storage.TryAdd(complexItem.ID, complexItem);
            }
        }

        protected override void FillOptions(Expression<Func<T, bool>> filter = null)
        {
            LoadStorage();
            // The storage is reloaded even on this early return, but the options stay untouched
            // when no property is marked for combo labels.
            if (_propsWithComboOption == null || _propsWithComboOption.Count <= 0)
            {
                return;
            }

            // The selected ID is captured before the options are disposed and cleared, so the
            // selection can survive the rebuild.
            OzGPC_Option selectedOption =
                Options.Find(delegate(OzGPC_Option item) { return item.IsSelected; });
            string selectedID = string.Empty;
            if (selectedOption != null)
            {
                selectedID = selectedOption.Value;
            }

            foreach (OzGPC_Option option in Options)
            {
                option.Dispose();
            }

            Options.Clear();

            if (NullOptionName != null)
            {
                // The empty option is added before the sorted item options, so it stays first.
                AddOption(new OzGPC_Option(NullOptionName, "nulloption"));
            }

            // 2. load items from database
            var items =
                (filter == null
                    ? Manager.Select().OrderBy(x => x.Name)
                    : Manager.Select().Where(filter).OrderBy(x => x.Name)).Query();

            // 3. fill up with items from repository
            foreach (var storageItem in _storage)
            {
                // A stored item is added unless the query holds an entry with the same ID.
                if (items.FirstOrDefault(x =>
                        x.ID == storageItem.Key) ==
                    null)
                {
                    // A stored item is added only when the query has nothing with its ID, so the
                    // same item never shows twice.
                    items.Add(storageItem.Value);
                }
            }

            // 4. create options
            List<OzGPC_Option> allOptions = new List<OzGPC_Option>();
            foreach (T item in items)
            {
                // Example: if "abc" was selected, the item with ID "abc" is created selected. If
                // the empty option was selected, its value "nulloption" matches no item and none
                // is marked.
                var isSelected = !string.IsNullOrEmpty(selectedID) && item.ID == selectedID ? true : false;
                var option = new OzGPC_Option(getComboLabel(this._propsWithComboOption, item),
                    item.ID, item, isSelected);
                allOptions.Add(option);
            }

            //5. add options from stored and database results
            foreach (OzGPC_Option option in allOptions.OrderBy(x => x.Label))
            {
                AddOption(option);
            }
        }

        public override bool TryParse(OzHttpRequestParams request, object sender, string from,
            out object to)
        {
            // Only a successful parse with a non-null result is remembered through Learn.
            var ready = base.TryParse(request, sender, from, out to);
            if (ready && to != null)
            {
                Learn(to as T);
            }

            return ready;
        }
    }
}
