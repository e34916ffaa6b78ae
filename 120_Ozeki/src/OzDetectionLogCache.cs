/*
 * Keeps a detection log for one connection, capped at ten entries, and defines the serializable
 * log entry it stores. MasterAdd first drops the oldest entries by Timestamp so the new item fits.
 * It then hands the item to the base manager, and both steps run under one lock.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Ozeki
{
    public class OzDetectionLogCache : OzItemManager<OzDetectionLog>
    {
        private const int MaxCacheSize = 10;
        /// <summary>
        /// Static, so one lock is shared by every cache instance and keeps each count check
        /// together with its insert.
        /// </summary>
        private static readonly object _sync = new object();

        public OzDetectionLogCache(OzC connection)
        {
            // The connection's ID is one of the persistence arguments, so each cache is bound to
            // one connection.
            MakePersistent("Communication", "ConnectionDetails", "DetectionLog", connection.ID, "detectionLog_");
        }

        public override bool MasterAdd(OzDetectionLog item, OzUpdateEventType eventMode, out string errorMessage)
        {
            lock (_sync)
            {
                deleteOldItems(1);
                return base.MasterAdd(item, eventMode, out errorMessage);
            }
        }

        private void deleteOldItems(int itemCount)
        {
            int currentCount = Select().Query().Count;
 
            if( currentCount + itemCount <= MaxCacheSize)
            {
                return;
            }

            // Example: with 10 entries stored and 1 coming in, 11 - 10 = 1 oldest entry is removed
            // before the add.
            int deleteCount = (currentCount + itemCount) - MaxCacheSize;

            foreach(var log in Select().OrderBy(x => x.Timestamp).Limit(deleteCount).Query())
            {
                Remove(log);
            }
        }
    }

    /// <summary>
    /// A single detection log entry.
    /// </summary>
    [OzA_NiceTypeName("Detection log")]
    [DataContract(Name = "OzDetectionLog", Namespace = "Ozeki")]
    public class OzDetectionLog : OzManagedItem
    {
        [DataMember]
        public virtual string DetectionString { get; set; }

        [DataMember]
        public virtual DateTime Timestamp { get; set; }

        /// <summary>
        /// Every new entry is stamped with the current time, and the string constructor runs this
        /// one first.
        /// </summary>
        public OzDetectionLog() : base()
        {
            Timestamp = OzDateTime.Now;
        }

        public OzDetectionLog(string detectionString) : this()
        {
            DetectionString = detectionString;
        }
    }
}
