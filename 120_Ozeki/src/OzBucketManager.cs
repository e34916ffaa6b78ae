/*
 * Spreads items over buckets keyed by the first Depth characters of each item's ID, creating a
 * bucket the first time its prefix is asked for. Single-item calls find the bucket through
 * GetBucketByID and lock that bucket object. Whole-set calls lock _buckets and then each bucket in
 * turn. Buckets call back into Save, which hands them to the persistence object given to the
 * constructor.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [Serializable]
    [DataContract]
    public class OzBucketManager<T> : OzItem
        where T : OzManagedItem, new()
    {
        [DataMember]
        private Dictionary<string, OzBucket<T>> _buckets;

        private OzPersistenceBucket<T> _persistence;
        /// <summary>
        /// Prefix length for bucket keys: with 2, the ID "ab123" goes to bucket "ab". Changing it
        /// after buckets exist sends later lookups to different keys.
        /// </summary>
        public int Depth;
        public OzBucketManager(OzPersistenceBucket<T> persistence)
        {
            _persistence = persistence;
            _buckets = new Dictionary<string, OzBucket<T>>();
            Depth = 2;
        }
        public void AddBucket(string index, OzBucket<T> bucket)
        {
            // Dictionary.Add throws when the key is already present, so two buckets with the same
            // key cannot both be registered.
            lock (_buckets)
                _buckets.Add(index, bucket);
        }
        public List<T> Items()
        {
            List<T> list = new List<T>();

            lock (_buckets)
            {
                foreach (var bucket in _buckets.Values)
                {
                    if (bucket == null)
                        continue;

                    list.AddRange(bucket.Items);
                }
            }

            return list;
        }


        /// <summary>
        /// Returns the buckets' live dictionaries, not copies, so callers see later changes and
        /// their own changes reach the buckets.
        /// </summary>
        public List<ConcurrentDictionary<string, T>> Dictionaries()
        {
            var list = new List<ConcurrentDictionary<string, T>>();

            lock (_buckets)
            {
                foreach (var bucket in _buckets.Values)
                {
                    lock (bucket)
                        list.Add(bucket.Dictionary);
                }
            }

            return list;

        }

        public int Count
        {
            get
            {
                lock (_buckets)
                {
                    int sum = 0;

                    foreach (var item in _buckets.Values)
                    {
                        if (item == null)
                            continue;

                        sum += item.Items.Count();
                    }

                    return sum;
                }
            }
        }

        public virtual OzBucket<T> GetBucketByID(string id)
        {
            // Substring throws for a null ID or an ID shorter than Depth. TryAdd turns that into
            // an error message; the other single-item methods let it propagate.
            string key = id.Substring(0, Depth);

            OzBucket<T> bucket = null;
            lock (_buckets)
            {
                if (_buckets.TryGetValue(key, out bucket))
                    return bucket;

                // Lookups create buckets too, so ContainsKey or TryGetValue on an unseen prefix
                // leaves an empty bucket registered.
                bucket = new OzBucket<T>(key);
                // Manager must be set here so that the bucket's timer can call Save.
                bucket.Manager = this;
                _buckets.Add(key, bucket);
                return bucket;
            }

        }
        public bool TryAdd(T item, out string errorMessage)
        {
            try
            {
                string id = item.ID;
                var bucket = GetBucketByID(id);

                // Save takes this same bucket lock, so a write to disk never overlaps a change
                // made through this manager.
                lock (bucket)
                {
                    errorMessage = "";
                    return bucket.TryAdd(id, item);
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }
        public bool ContainsKey(string id)
        {
            var bucket = GetBucketByID(id);

            lock (bucket)
                return bucket.ContainsKey(id);
        }
        public bool TryGetValue(string key, out T item)
        {
            var bucket = GetBucketByID(key);

            lock (bucket)
                return bucket.TryGetValue(key, out item);
        }

        public void TryRemove(string key)
        {
            var bucket = GetBucketByID(key);

            lock (bucket)
                bucket.TryRemove(key);
        }


        public void Clear()
        {
            if (_buckets == null)
                return;

            lock (_buckets)
            {
                foreach (var bucket in _buckets.Values)
                {
                    lock (bucket)
                    {
                        // Clear arms the bucket's timer and Dispose stops it at once, so clearing
                        // does not write the emptied bucket.
                        bucket.Clear();
                        bucket.Dispose();
                    }
                }

                _buckets.Clear();
            }
        }
        public void Save(OzBucket<T> bucket)
        {
            lock (bucket)
                _persistence.SaveBucket(bucket);
        }

        public override void Dispose()
        {
            Clear();
            // After this, Clear returns early because _buckets is null.
            _buckets = null;

            base.Dispose();
        }
    }

}
