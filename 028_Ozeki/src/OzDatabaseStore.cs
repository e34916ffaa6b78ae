/*
 * Reads and writes serialized records in the data file. Each slot there is a 9-byte header
 * (deleted flag, capacity, data size) followed by room for capacity bytes of data. Index records
 * supply each slot's position and sizes: Add writes a slot, GetRecord reads one through a cache
 * keyed by the index record object, and DeleteRecord flips the flag byte. LoadAll and Rebuild scan
 * the whole file slot by slot with getNextRecord, and Rebuild also regenerates the index. All file
 * access happens under _fileLock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

namespace Ozeki
{
    /// <summary>
    /// A cached record paired with the time it was stored or last read.
    /// </summary>
    public class OzDatabaseStoreCacheRecord
    {
        public DateTime CachedDate;
        public IOzID Data;

        public OzDatabaseStoreCacheRecord(IOzID data)
        {
            CachedDate = OzDateTime.Now;
            Data = data;
        }
    }

    public class OzDatabaseStore
    {
        /// <summary>
        /// Keyed by the OzIndexRecord object itself. Because that class does not override Equals, a
        /// lookup needs the same instance the index holds.
        /// </summary>
        private ConcurrentDictionary<OzIndexRecord, OzDatabaseStoreCacheRecord> Cache;
        /// <summary>
        /// Counts cache misses between sweeps.
        /// </summary>
        private int cacheAccessCounter;
        private object
            _fileLock;

        private string FullPath;

        private FileStream DataFile;

        private Func<object, byte[]> _serialize;
        private Func<byte[], object> _deserialize;

        /// <summary>
        /// Returns false with a message when the store is already closed.
        /// </summary>
        public bool Close(out string errorMessage)
        {
            try
            {
                if (DataFile == null)
                {
                    errorMessage = "Store already closed.";
                    return false;
                }

                lock (_fileLock)
                {
                    DataFile.Close();
                    DataFile = null;
                }

                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Sets byte 0 of the slot to 1. The capacity, size and data bytes stay as they were, so a
        /// later Add can reuse the slot. The cached copy is dropped both before and after the
        /// write.
        /// </summary>
        public bool DeleteRecord(OzIndexRecord indexRecord, out string errorMessage)
        {
            OzDatabaseStoreCacheRecord _;
            Cache.TryRemove(indexRecord, out _);
            try
            {
                if (indexRecord.DataPositionInFile < 0)
                {
                    errorMessage = "Cannot delete record. Invalid data position in index.";
                    return false;
                }

                byte[] begin = new byte[1];
                begin[0] = 1;
                lock (_fileLock)
                {
                    DataFile.Seek(indexRecord.DataPositionInFile, SeekOrigin.Begin);
                    DataFile.Write(begin, 0, 1);
                    DataFile.Flush();
                }

                // just to make sure
                Cache.TryRemove(indexRecord, out _);
                
                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = "Could not delete record. " + ex.Message;
                return false;
            }
        }

        private void initCache()
        {
            Cache = new ConcurrentDictionary<OzIndexRecord, OzDatabaseStoreCacheRecord>();
        }

        /// <summary>
        /// A cache hit returns the same object and refreshes its timestamp without touching the
        /// file. On a miss, the slot's data bytes are read starting at DataPositionInFile + 9 and
        /// deserialized.
        /// </summary>
        public bool GetRecord(OzIndexRecord indexRecord, out IOzID record, out string errorMessage)
        {
            if (Cache.TryGetValue(indexRecord, out var cachedRecord))
            {
                record = cachedRecord.Data;
                cachedRecord.CachedDate = OzDateTime.Now;
                errorMessage = null;
                return true;
            }

            clearCache();

            try
            {
                if (indexRecord.DataPositionInFile < 0)
                {
                    record = null;
                    errorMessage = "Cannot get record. Invalid data position in index.";
                    return false;
                }

                byte[] recBytes = new byte[indexRecord.DataSizeInBytes];

                lock (_fileLock)
                {
                    // 1 for delete marker, 4 for cap, 4 for size
                    DataFile.Seek(indexRecord.DataPositionInFile + 9, SeekOrigin.Begin);
                    // Reads exactly DataSizeInBytes, not the capacity, so bytes left in the slot
                    // by a longer earlier record are ignored.
                    DataFile.Read(recBytes, 0, indexRecord.DataSizeInBytes);

                    var obj = _deserialize(recBytes);

                    record = (IOzID)obj;
                    errorMessage = null;
                    // TryAdd keeps an entry that another thread added first. It stays under the
                    // file lock, so an Add that overwrites the slot clears it only afterwards.
                    Cache.TryAdd(indexRecord, new OzDatabaseStoreCacheRecord(record));
                }
                return true;
            }
            catch (Exception ex)
            {
                record = null;
                errorMessage = "Could not get record. " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Counts misses and runs a sweep once the counter reaches 10000, resetting it to 0. The
        /// check is repeated inside the lock so that only one thread sweeps.
        /// </summary>
        private void clearCache()
        {
            if (cacheAccessCounter++ < 10000)
            {
                return;
            }

            lock (Cache)
            {
                if (cacheAccessCounter < 10000)
                {
                    return;
                }

                cacheAccessCounter = 0;
                clearCacheNow();
            }
        }

        private void clearCacheNow()
        {
            DateTime overdued = OzDateTime.Now.AddMinutes(15);

            foreach (OzIndexRecord key in Cache.Keys)
            {
                if (Cache.TryGetValue(key, out var cachedRecord) && cachedRecord.CachedDate < overdued)
                {
                    Cache.TryRemove(key, out _);
                }
            }
        }

        /// <summary>
        /// Rebuilds the index purely from the data file. The file is read whole under the lock, the
        /// in-memory index is cleared and refilled, and the index file is rewritten with one entry
        /// per slot in file order. Deleted slots are returned only as index records, not as data.
        /// </summary>
        public bool Rebuild(
            OzDatabaseIndex index,
            out IOzID[] data,
            out OzIndexRecord[] indexRecords,
            out string errorMessage
        )
        {
            try
            {
                lock (_fileLock)
                {
                    DataFile.Seek(0, SeekOrigin.Begin);
                    var bytes = new byte[DataFile.Length];
                    DataFile.Read(bytes, 0, (int)DataFile.Length);
                    getDataAndIndexRecordsFromBytes(index, bytes, out data, out indexRecords);
                }

                return index.SaveToDisk(indexRecords, out errorMessage);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                data = new IOzID[0];
                indexRecords = new OzIndexRecord[0];
                return false;
            }
        }

        private void getDataAndIndexRecordsFromBytes(
            OzDatabaseIndex index,
            byte[] inputBuffer,
            out IOzID[] data,
            out OzIndexRecord[] indexRecords
        )
        {
            // An empty data file yields empty arrays and leaves the index as it was.
            if (inputBuffer.Length == 0)
            {
                data = new IOzID[0];
                indexRecords = new OzIndexRecord[0];
                return;
            }

            // exactPosition trails srcpos by one slot, giving the start offset of the slot just
            // parsed.
            int srcpos = 0;
            int exactPosition = srcpos;
            Queue<IOzID> dataQueue = new Queue<IOzID>(index.GetCount());
            Queue<OzIndexRecord> indexQueue = new Queue<OzIndexRecord>(index.GetCount());
            index.Clear();
            while (getNextRecord(inputBuffer, ref srcpos, out int dataSize, out int capacity, out IOzID rec))
            {
                OzIndexRecord indexRecord = new OzIndexRecord();
                indexRecord.CapacityInBytes = capacity;
                indexRecord.DataSizeInBytes = dataSize;
                indexRecord.DataPositionInFile = exactPosition;
                // A null record means a deleted slot, one whose flag byte is not 0. It becomes a
                // free entry with no ID.
                if (rec == null)
                {
                    indexRecord.IsDeleted = true;
                    index.AddToFree(indexRecord);
                    indexQueue.Enqueue(indexRecord);
                }
                else
                {
                    indexRecord.IsDeleted = false;
                    indexRecord.ID = rec.ID;
                    indexRecord.IDHash = OzIndexRecord.HashOfID(indexRecord.ID);
                    index.AddToBT(indexRecord);
                    indexQueue.Enqueue(indexRecord);
                    dataQueue.Enqueue(rec);
                }

                exactPosition = srcpos;
            }

            data = dataQueue.ToArray();
            indexRecords = indexQueue.ToArray();
        }

        public bool LoadAll(OzDatabaseIndex index, out IOzID[] data, out string errorMessage)
        {
            try
            {
                lock (_fileLock)
                {
                    DataFile.Seek(0, SeekOrigin.Begin);
                    var bytes = new byte[DataFile.Length];
                    DataFile.Read(bytes, 0, (int)DataFile.Length);
                    getRecordsFromBytes(index, bytes, out data);
                }

                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                data = new IOzID[0];
                return false;
            }
        }

        /// <summary>
        /// Returns live records in file order, skipping deleted slots; the index is used only for
        /// the initial queue capacity.
        /// </summary>
        private void getRecordsFromBytes(OzDatabaseIndex index, byte[] inputBuffer, out IOzID[] data)
        {
            if (inputBuffer.Length == 0)
            {
                data = new IOzID[0];
                return;
            }

            int srcpos = 0;

            Queue<IOzID> queue = new Queue<IOzID>(index.GetCount());
            while (getNextRecord(inputBuffer, ref srcpos, out int dataSize, out int capacity, out IOzID rec))
            {
                if (rec != null)
                {
                    queue.Enqueue(rec);
                }
            }

            data = queue.ToArray();
        }

        /// <summary>
        /// Parses the slot at srcpos and advances srcpos past the slot's full capacity. Example: at
        /// offset 0 with capacity 100 and data size 60, the data is bytes 9–68 and the next slot
        /// starts at 109. Returns false at the end of the buffer, or when the declared data would
        /// run past it.
        /// </summary>
        private bool getNextRecord(byte[] src, ref int srcpos, out int dataSize, out int capacity, out IOzID rec)
        {
            if (srcpos >= src.Length)
            {
                rec = null;
                capacity = 0;
                dataSize = 0;
                return false;
            }

            byte[] tmpCap = new byte[4];
            Buffer.BlockCopy(src, srcpos + 1, tmpCap, 0, 4);
            capacity = CyneTraStrings.BytesToInt(tmpCap);

            byte[] tmpDataSize = new byte[4];
            Buffer.BlockCopy(src, srcpos + 5, tmpDataSize, 0, 4);
            dataSize = CyneTraStrings.BytesToInt(tmpDataSize);

            if (srcpos + dataSize + 9 > src.Length)
            {
                rec = null;
                return false;
            }

            // Only flag value 0 is a live record; any other value is treated as deleted and is not
            // deserialized.
            if (src[srcpos] == 0)
            {
                byte[] recBytes = new byte[dataSize];
                Buffer.BlockCopy(src, srcpos + 9, recBytes, 0, dataSize);
                rec = (IOzID)_deserialize(recBytes);
            }
            else
            {
                rec = null;
            }

            srcpos += capacity + 8 + 1;
            return true;
        }

        /// <summary>
        /// Writes the header and data into the slot. A placed slot (position &gt; -1) is
        /// overwritten and its cached copy dropped; an unplaced one is appended and takes the
        /// end-of-file offset. Only 9 + data length bytes are written, so when capacity exceeds the
        /// data, the rest of the slot keeps its old bytes.
        /// </summary>
        public bool Add(OzIndexRecord indexRecord, byte[] data, out string errorMessage)
        {
            try
            {
                lock (_fileLock)
                {
                    if (indexRecord.DataPositionInFile > -1)
                    {
                        Cache.TryRemove(indexRecord, out _);
                        DataFile.Seek(indexRecord.DataPositionInFile, SeekOrigin.Begin);
                    }
                    else
                    {
                        DataFile.Seek(0, SeekOrigin.End);
                        indexRecord.DataPositionInFile = DataFile.Position;
                    }

                    var dataSize = data.Length;
                    // The size is recorded on the index record so the caller can persist it; the
                    // capacity is written unchanged.
                    indexRecord.DataSizeInBytes = dataSize;

                    var dataLength = CyneTraStrings.IntToBytes(dataSize);
                    var capacityLength = CyneTraStrings.IntToBytes(indexRecord.CapacityInBytes);

                    var dataBytes = new byte[9 + dataSize];

                    dataBytes[0] = 0; // not deleted
                    // 1, 2, 3, 4 for cap len

                    Buffer.BlockCopy(capacityLength, 0, dataBytes, 1, 4);

                    // 5, 6, 7, 8 for data size

                    Buffer.BlockCopy(dataLength, 0, dataBytes, 5, 4);

                    // data...

                    Buffer.BlockCopy(data, 0, dataBytes, 9, data.Length);

                    DataFile.Write(dataBytes, 0, dataBytes.Length);
                    DataFile.Flush();
                }

                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Creates the file if it does not exist; existing contents are kept.
        /// </summary>
        public bool Open(out string errorMessage)
        {
            try
            {
                lock (_fileLock)
                {
                    DataFile = new FileStream(FullPath, FileMode.OpenOrCreate);
                }

                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Only stores settings; the file opens in Open.
        /// </summary>
        public OzDatabaseStore(string fullPath, Func<object, byte[]> serialize, Func<byte[], object> deserialize)
        {
            FullPath = fullPath;
            _fileLock = new object();
            _serialize = serialize;
            _deserialize = deserialize;
            initCache();
        }
    }
}
