// Stand-in for the collections of the CSharpTest.Net.BPlusTree library (Apache-2.0), which no
// package registry here serves: a sorted in-memory dictionary, and a "B+tree" kept in memory and
// written whole to its file after each change. Only what the program's persistence uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using CSharpTest.Net.Serialization;
using CSharpTest.Net.Synchronization;

namespace CSharpTest.Net.Collections
{
    public enum CachePolicy
    {
        None,
        Recent,
        All
    }

    public enum CreatePolicy
    {
        Never,
        IfNeeded,
        Always
    }

    /// <summary>
    /// A dictionary kept sorted by key.
    /// </summary>
    public class BTreeDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        protected readonly SortedDictionary<TKey, TValue> Items;

        public BTreeDictionary()
        {
            Items = new SortedDictionary<TKey, TValue>();
        }

        public BTreeDictionary(int order, IComparer<TKey> comparer)
        {
            Items = comparer == null ? new SortedDictionary<TKey, TValue>() : new SortedDictionary<TKey, TValue>(comparer);
        }

        public int Count => Items.Count;

        public bool ContainsKey(TKey key) => Items.ContainsKey(key);

        public bool TryGetValue(TKey key, out TValue value) => Items.TryGetValue(key, out value);

        public void Add(TKey key, TValue value)
        {
            Items.Add(key, value);
            Changed();
        }

        public bool TryAdd(TKey key, TValue value)
        {
            if (!Items.TryAdd(key, value)) return false;
            Changed();
            return true;
        }

        /// <summary>
        /// Replaces the value of a key that is present; false when it is not.
        /// </summary>
        public bool TryUpdate(TKey key, TValue value)
        {
            if (!Items.ContainsKey(key)) return false;
            Items[key] = value;
            Changed();
            return true;
        }

        public bool Remove(TKey key)
        {
            if (!Items.Remove(key)) return false;
            Changed();
            return true;
        }

        public bool TryRemove(TKey key, out TValue value)
        {
            if (!Items.Remove(key, out value)) return false;
            Changed();
            return true;
        }

        public TValue this[TKey key]
        {
            get => Items[key];
            set
            {
                Items[key] = value;
                Changed();
            }
        }

        public void Clear()
        {
            Items.Clear();
            Changed();
        }

        protected virtual void Changed()
        {
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// The tree of a file: its entries are read when it is opened and the file is written anew
    /// (key and value by the given serializers) after each change.
    /// </summary>
    public class BPlusTree<TKey, TValue> : BTreeDictionary<TKey, TValue>, IDisposable
    {
        public class Options
        {
            public Options(ISerializer<TKey> keySerializer, ISerializer<TValue> valueSerializer)
            {
                KeySerializer = keySerializer;
                ValueSerializer = valueSerializer;
            }

            public ISerializer<TKey> KeySerializer { get; }
            public ISerializer<TValue> ValueSerializer { get; }
            public IComparer<TKey> KeyComparer { get; set; }
            public int BTreeOrder { get; set; }
            public ILockFactory LockingFactory { get; set; }
            public CachePolicy CachePolicy { get; set; }
            public CreatePolicy CreateFile { get; set; }
            public string FileName { get; set; }
            public int FileBlockSize { get; set; }
            public int FileGrowthRate { get; set; }
            public int ConcurrentWriters { get; set; }
            public FileOptions FileOpenOptions { get; set; }
        }

        private readonly Options _options;
        private readonly object _sync = new object();

        public BPlusTree(Options options)
            : base(options.BTreeOrder, options.KeyComparer)
        {
            _options = options;
            if (options.CreateFile == CreatePolicy.Always || !File.Exists(options.FileName))
            {
                if (options.CreateFile == CreatePolicy.Never)
                    throw new FileNotFoundException("The tree file does not exist.", options.FileName);
                write();
                return;
            }
            read();
        }

        private void read()
        {
            using (var stream = new FileStream(_options.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                while (stream.Position < stream.Length)
                {
                    TKey key = _options.KeySerializer.ReadFrom(stream);
                    TValue value = _options.ValueSerializer.ReadFrom(stream);
                    Items[key] = value;
                }
            }
        }

        /// <summary>
        /// Writes a temporary file and moves it over the old one, so a crash leaves one whole file.
        /// </summary>
        private void write()
        {
            lock (_sync)
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(_options.FileName));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                string temp = _options.FileName + ".tmp";
                using (var stream = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    foreach (var pair in Items)
                    {
                        _options.KeySerializer.WriteTo(pair.Key, stream);
                        _options.ValueSerializer.WriteTo(pair.Value, stream);
                    }
                }
                File.Move(temp, _options.FileName, true);
            }
        }

        protected override void Changed()
        {
            write();
        }

        public void Dispose()
        {
        }
    }
}
