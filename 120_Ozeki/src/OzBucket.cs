/*
 * Keeps one bucket of items in a concurrent dictionary keyed by item ID, and saves it once changes
 * settle. For serialization, the Bucket property turns the items into a list of envelopes, and on
 * load its setter rebuilds the dictionary through LoadElements. Each change calls InitTimer, which
 * starts a one-second timer, or sets flag if a timer is already running. A tick that finds flag
 * clear disposes the timer and has Manager save the bucket in a background job. The timer fields
 * are shared with the timer thread under a lock on _items, and Manager must be assigned before the
 * first tick.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Timers;

namespace Ozeki
{
    [Serializable]
    [DataContract]
    public class OzBucket<T> : OzItem where T : OzManagedItem, new()
    {
        public string Key;
        public string FilePath;
        public OzBucketManager<T> Manager;
        /// <summary>
        /// Set to null by Dispose. The lookup and change methods check for that and then do nothing
        /// or return false.
        /// </summary>
        private ConcurrentDictionary<string, T> _items;

        private System.Timers.Timer _timer;
        /// <summary>
        /// Marks a change that arrived while the timer was running, so the next tick postpones the
        /// save instead of writing.
        /// </summary>
        private bool flag = false;
        /// <summary>
        /// Counts ticks. When it was above 60 before a tick, it is reset and flag is cleared, so
        /// that tick saves even if changes keep arriving.
        /// </summary>
        private int maxSkips = 0;

        [DataMember]
        public List<OzObjEnvelope> Bucket
        {
            get
            {
                if (_items == null)
                    return null;

                var objEnvelopes = new List<OzObjEnvelope>();
                foreach (var item in _items.Values.ToList())
                {
                    OzObjEnvelope ozObjEnvelope = OzObjEnvelope.Create(item);
                    objEnvelopes.Add(ozObjEnvelope);
                }
                return objEnvelopes;
            }
            set
            {
                LoadElements(value);
            }
        }
        public IEnumerable<T> Items => _items.Values;
        public ConcurrentDictionary<string, T> Dictionary => _items;
        public bool ContainsKey(string key)
        {
            if (_items == null)
                return false;

            return _items.ContainsKey(key);
        }
        public bool TryAdd(string id, T item)
        {
            if (_items == null)
            {
                item = null;
                return false;
            }

            // The timer is armed before the add, so a duplicate ID that TryAdd rejects still
            // schedules a save.
            InitTimer();
            return _items.TryAdd(id, item);
        }
        public bool TryGetValue(string key, out T item)
        {
            if (_items == null)
            {
                item = null;
                return false;
            }

            return _items.TryGetValue(key, out item);
        }
        public void TryUpdate(string key, T item)
        {
            if (_items == null)
                return;

            InitTimer();
            // The indexer adds or replaces, so a key missing from the bucket is inserted here.
            _items[key] = item;
        }
        public void TryRemove(string key)
        {
            if (_items == null)
                return;

            InitTimer();
            _items.TryRemove(key, out _);
        }
        public void Clear()
        {
            if (_items == null)
                return;

            InitTimer();
            _items.Clear();
        }



        public static OzBucket<T> Load(string path, bool zip, IOzSymmetricEncryptor encryptor)
        {
            return OzSerialize.Load(path, zip, encryptor) as OzBucket<T>;
        }
        protected virtual void LoadElements(List<OzObjEnvelope> bucket)
        {
            Init();

            foreach (var item in bucket)
            {
                T v = item.GetObject(out string key) as T;
                // Items are keyed by their own ID. The key returned by the envelope is not used,
                // and for a repeated ID the first item is kept.
                _items.TryAdd(v.ID, v);
            }
        }






        public OzBucket()
        {
            Init();
        }

        public OzBucket(string key) : this()
        {
            this.Key = key;
        }

        protected override void OnDeserialized()
        {
            base.OnDeserialized();
            Init();
        }

        private void Init()
        {

            // An empty dictionary is replaced too, but a filled one is kept, so a later Init, as
            // in OnDeserialized, keeps the items already loaded.
            if (_items == null || _items.Count == 0)
                _items = new ConcurrentDictionary<string, T>();
        }

        public override void Dispose()
        {
            // The timer is stopped first so that no save is queued while the dictionary is being
            // emptied.
            DisposeTimer();

            if (_items != null)
            {
                _items.Clear();
                _items = null;
            }

            base.Dispose();
        }

        public void Save()
        {
            // Save only arms or extends the one-second timer; the write happens later, on a tick.
            InitTimer();
        }

        private void InitTimer()
        {

            lock (_items)
            {
                if (_timer != null)
                {
                    flag = true;
                    return;
                }

                // Example: a change at 0 s starts the timer, a change at 0.5 s sets flag, the tick
                // at 1 s clears flag, and the tick at 2 s finds it clear and saves.
                _timer = new System.Timers.Timer(1000);
                _timer.Elapsed += _timer_Elapsed;
                _timer.Start();
            }
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {

            if (maxSkips++ > 60)
            {
                maxSkips = 0;
                flag = false;
            }

            lock (_items)
            {
                if (!flag)
                {
                    DisposeTimer();
                    // The timer is disposed before the job is queued, so the next change starts a
                    // fresh timer. The job name includes Key, which gives each bucket its own
                    // name.
                    OzFeatureBackground.Instance.BackgroundThreadDisk.RunJobSyncSingleTon("OzBucket/SaveBucket/" + Key, () =>
                    {
                        Manager.Save(this);
                    });
                }
                flag = false;
            }
        }

        private void DisposeTimer()
        {
            if (_timer == null)
                return;

            _timer.Elapsed -= _timer_Elapsed;
            _timer.Stop();
            _timer.Dispose();
            _timer = null;
        }

    }

}
