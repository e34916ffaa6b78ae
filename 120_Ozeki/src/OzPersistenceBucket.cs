/*
 * Persists items through an OzBucketManager, writing one file per bucket. Each file sits in the
 * configured directory and is named Prefix plus the bucket key encoded by
 * CyneTraStrings.EncodeToBase64String. The config sets how many leading ID characters form a
 * bucket key, and DoMakePersistent applies that depth before the base step. LoadFiles loads every
 * file in parallel on a background job, registers each bucket, binds its items to the item manager
 * and reports them, then signals load completion. Item operations pass through to the bucket
 * manager, and buckets save themselves through SaveBucket.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Linq;

namespace Ozeki
{
    public class OzPersistenceBucketMemoryConfig : OzPersistenceFileConfig
    {
        /// <summary>
        /// Values under 2 are raised to 2 in DoMakePersistent.
        /// </summary>
        public int Depth = 2;
        public OzPersistenceBucketMemoryConfig(Type type) : base(type)
        {
        }
        public OzPersistenceBucketMemoryConfig(string dir, string prefix) : base(dir, prefix)
        { }
        public override Type PersistenceType<T>()
        {
            return typeof(OzPersistenceBucket<T>);
        }
    }

    public class OzPersistenceBucket<T> : OzPersistenceFile<T> where T : OzManagedItem, new()
    {
        /// <summary>
        /// Dispose sets this to true, and the background load stops picking up files once it is
        /// true.
        /// </summary>
        private bool? IsDisposed = null;
        private readonly object _sync = new object();
        [DataMember]
        public OzBucketManager<T> BucketManager { get; set; }

        public override int Length => BucketManager.Count;



        public override OzQuery<T> Select()
        {
            return new OzMemoryQuery<T>(BucketManager.Items()).Select();
        }
        public override bool TryGetValue(string key, out T item)
        {
            // Null or empty keys skip the bucket manager, because its GetBucketByID would throw on
            // a key shorter than Depth.
            if (!string.IsNullOrEmpty(key))
                return BucketManager.TryGetValue(key, out item);
            else
                return base.TryGetValue(key, out item);
        }
        public override bool ContainsKey(string id)
        {
            if (id == null)
                return false;

            return BucketManager.ContainsKey(id);

        }
        /// <summary>
        /// The id argument is ignored; the bucket is chosen from item.ID.
        /// </summary>
        public override bool TryAdd(string id, T item, out string errorMessage)
        {
            return BucketManager.TryAdd(item, out errorMessage);
        }
        public override void TryRemove(T item)
        {
            BucketManager.TryRemove(item.ID);

        }

        /// <summary>
        /// Null when Config is of another type, so DoMakePersistent needs a bucket config.
        /// </summary>
        public OzPersistenceBucketMemoryConfig ConfigOfBucket => Config as OzPersistenceBucketMemoryConfig;

        protected override void DoMakePersistent()
        {
            var depth = ConfigOfBucket.Depth;
            // Example: a depth of 1 gives 2, and a depth of 3 stays 3.
            if (depth < 2)
            {
                BucketManager.Depth = 2;
            }
            else
                BucketManager.Depth = depth;

            // Depth is set before the base call because LoadItem and GetBucketByID both read it.
            base.DoMakePersistent();

        }
        protected override bool LoadFiles(List<FileInfo> files)
        {
            // Returns true at once while the files load in the background. Load completion is
            // signaled only after every file has been tried, including those that failed.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzPersistenceBucket/LoadFiles", () =>
            {
                var size = files.Count;

                Parallel.For(0, size, i =>
                {
                    if (this.IsDisposed == true)
                        return;

                    try
                    {
                        LoadBucket(files[i].FullName);
                    }
                    catch (Exception e)
                    {
                        // A failing file is logged and the other files go on loading.
                        OzLogger.Log(Manager.LogSource, LogLevel.FAIL, "Cannot load item. " + e.Message);
                    }

                });

                this.CallOnLoadCompleted();
            });

            return true;
        }

        void LoadBucket(string param1)
        {
            OzBucket<T> bucket = LoadItem(param1);

            if (bucket == null)
                return;

            foreach (var item in bucket.Items)
            {
                // Items get the item manager before they are announced through CallOnItemsLoaded.
                item.M.SetItemManager(Manager);
            }

            Manager.CallOnItemsLoaded(bucket.Items);
        }

        private OzBucket<T> LoadItem(string path)
        {
            try
            {
                if (BucketManager == null)
                    return null;

                OzBucket<T> bucket = OzBucket<T>.Load(path, Config.Zip, Config.Encryptor);

                if (bucket == null)
                    return null;

                var fileName = Path.GetFileName(path);

                // The file name is the prefix followed by the encoded key, so the prefix is cut
                // off, the rest is decoded, and the first Depth characters become the key. With
                // prefix "p_" and depth 2, the part after "p_" is decoded and two characters are
                // kept.
                if (Config.Prefix != null)
                    fileName = fileName.Substring(Config.Prefix.Length);

                fileName = CyneTraStrings.DecodeFromBase64String(fileName);

                var key = fileName.Substring(0, BucketManager.Depth);

                bucket.FilePath = path;
                bucket.Key = key;
                bucket.Manager = BucketManager;

                // AddBucket throws if a bucket with this key is already registered. The catch
                // below logs that, and the file's items are not loaded.
                BucketManager.AddBucket(key, bucket);

                return bucket;
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(Manager.LogSource, ex, "An error occured ");
                return null;
            }
        }

        public void SaveBucket(OzBucket<T> bucket)
        {
            if (Config == null)
                return;

            // Builds the name the same way LoadItem takes it apart; without a Config, nothing is
            // written.
            var encodedKey = Config.Prefix + CyneTraStrings.EncodeToBase64String(bucket.Key);
            var file = Path.Combine(Config.DirectoryName, encodedKey);

            // Writes the whole bucket each time, not only the changed items.
            OzSerialize.Save(bucket, file, Config.Zip, Config.Encryptor);

        }

        public override bool TryUpdate(string key, T item, out string errorMessage)
        {
            // Checked first because the bucket's TryUpdate would add a missing key.
            if (!ContainsKey(key))
            {
                errorMessage = "Cannot update item, becuase it's key is not in the list.";
                return false;
            }

            var bucket = BucketManager.GetBucketByID(key);

            lock (bucket)
                bucket.TryUpdate(key, item);

            errorMessage = "";
            return true;
        }

        public override bool UpdateID(string oldKey, string newKey, out string errorMessage)
        {

            if (oldKey == newKey)
            {
                errorMessage = "The key update was not neccessary, because the old and the new keys are the same '" + oldKey + "'";
                return false;
            }

            if (!BucketManager.ContainsKey(oldKey))
            {
                errorMessage = "The key update failed, because the old key is not in the list '" + oldKey + "'";
                return false;
            }

            // Both keys are checked before anything changes.
            if (BucketManager.ContainsKey(newKey))
            {
                errorMessage = "The key update failed, because the new key is already in the list '" + newKey + "'";
                return false;
            }

            T item = null;
            BucketManager.TryGetValue(oldKey, out item);
            if (item == null)
            {
                errorMessage = "Could not change ID from '" + oldKey + "' to '" + newKey + "'. The item was not found.";
                OzLogger.Log(Manager.LogSource, LogLevel.FAIL, errorMessage);
                return false;
            }

            // set new key to item
            if (item.ID != newKey)
                item.ID = newKey;

            // The add goes by the new ID, which may land in another bucket. With depth 2, renaming
            // "ab1" to "cd1" adds the item to bucket "cd" before the old entry is removed from
            // "ab".
            if (!TryAdd(item.ID, item, out errorMessage))
            {
                return false;
            }

            TryRemoveByID(oldKey);

            return true;
        }





        public OzPersistenceBucket(OzItemManager<T> manager) : base(manager)
        {
            Init();
        }
        protected override void Init()
        {
            if (BucketManager == null)
                BucketManager = new OzBucketManager<T>(this);
        }


        public override void Dispose()
        {
            // Set before taking the lock so the background load sees it without waiting.
            IsDisposed = true;

            lock (_sync)
            {
                base.Dispose();

                if (BucketManager != null)
                {
                    BucketManager.Dispose();
                    BucketManager = null;

                }
            }
        }
    }
}
