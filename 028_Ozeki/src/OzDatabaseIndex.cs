/*
 * Keeps the in-memory side of the index together with its file of fixed 21-byte entries. A B-tree
 * maps each ID hash to the list of index records sharing it. A linked list, kept sorted by
 * ascending capacity, holds deleted slots for reuse. Open queues a background load that fills both
 * structures from the file and sets _loaded when done, and GetPossibleRecords blocks on that
 * signal until then. Save writes single entries in place or appends them, while SaveToDisk
 * replaces the whole file; file access, the tree and the free list each have their own lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CSharpTest.Net.Collections;

namespace Ozeki
{
    public class OzDatabaseIndex
    {
        /// <summary>
        /// Guards every read and write of IndexFile, including the background load.
        /// </summary>
        private object
            _fileLock;

        public string FullPath;

        private FileStream IndexFile;

        /// <summary>
        /// Maps an ID hash to all live entries with that hash; entries whose hashes collide share
        /// one list.
        /// </summary>
        private BTreeDictionary<int, List<OzIndexRecord>> BT;

        /// <summary>
        /// Deleted slots in ascending CapacityInBytes order, so the first node that fits is the
        /// smallest that fits.
        /// </summary>
        private LinkedList<OzIndexRecord> Free;

        private bool _opened;

        /// <summary>
        /// Unset until the initial load finishes or fails, or set at once when Open is called
        /// without loading.
        /// </summary>
        public ManualResetEvent
            _loaded;

        /// <summary>
        /// Empties only the in-memory structures; the index file is unchanged.
        /// </summary>
        public void Clear()
        {
            BT.Clear();
            Free.Clear();
        }

        /// <summary>
        /// Runs SaveToDisk as a background disk job named after the file; its error message is
        /// discarded.
        /// </summary>
        public void SaveToDiskInBackground(OzIndexRecord[] indexRecords)
        {
            OzFeatureBackground
                .Instance
                .BackgroundThreadDisk
                .RunJobAsync(
                    "OzDatabaseIndex/SaveToDisk/" + FullPath,
                    () =>
                    {
                        string _;
                        SaveToDisk(indexRecords, out _);
                    }
                );
        }

        /// <summary>
        /// Writes the given entries as a fresh file in array order and sets each entry's
        /// IndexPositionInFile to its new offset. For example, the third entry gets 2 × 21 = 42.
        /// </summary>
        public bool SaveToDisk(OzIndexRecord[] indexRecords, out string errorMessage)
        {
            try
            {
                int sizeInBytes = 0;

                // OzIndexRecord.SizeInBytes is the length of each ToBytes result.
                byte[] bytes = new byte[indexRecords.Length * OzIndexRecord.SizeInBytes];
                foreach (var indexRecord in indexRecords)
                {
                    indexRecord.IndexPositionInFile = sizeInBytes;
                    var b = indexRecord.ToBytes();
                    Buffer.BlockCopy(b, 0, bytes, sizeInBytes, b.Length);
                    sizeInBytes += b.Length;
                }

                lock (_fileLock)
                {
                    // A non-empty file is deleted and reopened, so no stale entries remain past
                    // the new data.
                    if (IndexFile.Length > 0)
                    {
                        IndexFile.Close();
                        File.Delete(FullPath);
                        IndexFile = new FileStream(FullPath, FileMode.OpenOrCreate);
                    }
                    IndexFile.Write(bytes, 0, bytes.Length);
                    IndexFile.Flush();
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
        /// Removes the entry from the tree, which also sets IsDeleted, then queues it for reuse.
        /// Finally it persists the deleted flag at the entry's existing file position.
        /// </summary>
        public bool DeleteRecord(OzIndexRecord indexRecord, out string errorMessage)
        {
            if (!deleteFromBT(indexRecord, out errorMessage))
            {
                return false;
            }
            AddToFree(indexRecord);
            return Save(indexRecord, out errorMessage);
        }

        private void initFree()
        {
            Free = new LinkedList<OzIndexRecord>();
        }

        /// <summary>
        /// Inserts before the first node whose capacity is at least as large, keeping ascending
        /// order. With free capacities 50, 120 and 300, a new 120 slot goes before the existing
        /// 120.
        /// </summary>
        public void AddToFree(OzIndexRecord rec)
        {
            lock (Free)
            {
                if (Free.Count == 0)
                {
                    Free.AddLast(rec);
                    return;
                }

                LinkedListNode<OzIndexRecord> freeNode = Free.First;
                while (freeNode != null && freeNode.Value.CapacityInBytes < rec.CapacityInBytes)
                {
                    freeNode = freeNode.Next;
                }

                if (freeNode == null)
                {
                    Free.AddLast(rec);
                    return;
                }

                Free.AddBefore(freeNode, rec);
            }
        }

        /// <summary>
        /// Returns the smallest free slot with enough capacity and removes it from the list; if
        /// none fits, returns a new unplaced entry (positions -1) of exactly the requested size.
        /// Example: with free slots of 50, 120 and 300, a request for 100 returns the 120 slot,
        /// which keeps its capacity of 120.
        /// </summary>
        public OzIndexRecord GetNextFree(int capacityInBytes)
        {
            lock (Free)
            {
                if (Free.Count == 0)
                {
                    return new OzIndexRecord() { CapacityInBytes = capacityInBytes };
                }

                LinkedListNode<OzIndexRecord> freeNode = Free.First;
                while (freeNode != null && freeNode.Value.CapacityInBytes < capacityInBytes)
                {
                    freeNode = freeNode.Next;
                }

                if (freeNode != null)
                {
                    freeNode.Value.IsDeleted = false;
                    Free.Remove(freeNode);
                    return freeNode.Value;
                }

                return new OzIndexRecord() { CapacityInBytes = capacityInBytes, IsDeleted = false };
            }
        }

        /// <summary>
        /// _opened is cleared first, so a later GetPossibleRecords falls back to waiting on
        /// _loaded.
        /// </summary>
        public bool Close(out string errorMessage)
        {
            _opened = false;
            try
            {
                if (IndexFile == null)
                {
                    errorMessage = "Index already closed.";
                    return false;
                }

                lock (_fileLock)
                {
                    IndexFile.Close();
                    IndexFile = null;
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
        /// Creates the file if it is missing. The load job is queued while _fileLock is held, and
        /// LoadIndex takes the same lock before reading.
        /// </summary>
        public bool Open(out string errorMessage, bool load = true)
        {
            try
            {
                lock (_fileLock)
                {
                    IndexFile = new FileStream(FullPath, FileMode.OpenOrCreate);
                    if (load)
                    {
                        LoadIndexInBackground();
                    }
                    else
                    {
                        _opened = true;
                        _loaded.Set();
                    }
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
        /// An entry with IndexPositionInFile -1 is appended and remembers its new offset. Otherwise
        /// its 21 bytes overwrite the old entry.
        /// </summary>
        public bool Save(OzIndexRecord record, out string errorMessage)
        {
            try
            {
                lock (_fileLock)
                {
                    if (record.IndexPositionInFile > -1)
                    {
                        IndexFile.Seek(record.IndexPositionInFile, SeekOrigin.Begin);
                    }
                    else
                    {
                        IndexFile.Seek(0, SeekOrigin.End);
                        record.IndexPositionInFile = IndexFile.Position;
                    }

                    var b = record.ToBytes();

                    IndexFile.Write(b, 0, b.Length);
                    IndexFile.Flush();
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

        private void initBT()
        {
            BT = new BTreeDictionary<int, List<OzIndexRecord>>();
        }

        public int GetCount()
        {
            return BT.Count;
        }

        /// <summary>
        /// Appends the entry to its hash's list, creating the list on the first entry for that
        /// hash.
        /// </summary>
        public void AddToBT(OzIndexRecord rec)
        {
            lock (BT)
            {
                List<OzIndexRecord> l;
                if (!BT.ContainsKey(rec.IDHash))
                {
                    l = new List<OzIndexRecord>();
                    BT.Add(rec.IDHash, l);
                }
                else
                {
                    l = BT[rec.IDHash];
                }

                l.Add(rec);
            }
        }

        /// <summary>
        /// Returns a copy of the candidate list, so callers can iterate while the tree changes, or
        /// null when no entry has the hash. Until loading completes, the call blocks on _loaded.
        /// </summary>
        public List<OzIndexRecord> GetPossibleRecords(string id)
        {
            if (!_opened)
            {
                _loaded.WaitOne();
            }

            lock (BT)
            {
                int idHash = OzIndexRecord.HashOfID(id);
                if (!BT.ContainsKey(idHash))
                {
                    return null;
                }

                return BT[idHash].ToList();
            }
        }

        /// <summary>
        /// Lists hold records by reference, and OzIndexRecord does not override Equals, so only the
        /// exact object from the tree is removed. A list left empty is dropped from the tree.
        /// </summary>
        private bool deleteFromBT(OzIndexRecord indexRecord, out string errorMessage)
        {
            lock (BT)
            {
                List<OzIndexRecord> l;
                BT.TryGetValue(indexRecord.IDHash, out l);

                if (l == null)
                {
                    errorMessage = "Cannot delete record. It was not found in the BT.";
                    return false;
                }

                if (!l.Contains(indexRecord))
                {
                    errorMessage = "Cannot delete record. It was not found in the BT list.";
                    return false;
                }

                l.Remove(indexRecord);
                if (l.Count == 0)
                {
                    BT.Remove(indexRecord.IDHash);
                }
            }

            indexRecord.IsDeleted = true;
            errorMessage = null;
            return true;
        }

        private void initLoader()
        {
            _loaded = new ManualResetEvent(false);
        }

        private void LoadIndexInBackground()
        {
            OzFeatureBackground
                .Instance
                .BackgroundThreadDisk
                .RunJobAsync("OzDatabaseIndex/LoadIndexInBackground/" + FullPath, LoadIndex);
        }

        /// <summary>
        /// Reads entries from offset 0 in 21-byte steps: deleted ones go to the free list and live
        /// ones to the tree. On an exception the error is logged and _loaded is still set so
        /// waiters are released, but _opened stays false and the structures keep whatever was read.
        /// </summary>
        private void LoadIndex()
        {
            try
            {
                int exactPosition = 0;
                lock (_fileLock)
                {
                    OzIndexRecord rec;
                    while (readNextRecord(ref exactPosition, out rec))
                    {
                        if (rec.IsDeleted)
                        {
                            AddToFree(rec);
                        }
                        else
                        {
                            AddToBT(rec);
                        }
                    }
                }

                _opened = true;
                _loaded.Set();
            }
            catch (Exception ex)
            {
                OzLogger
                    .Log(
                        OzFeatureDatabaseOzeki
                            .Instance
                            .LogSource,
                        LogLevel.Error,
                        $"Could not read index {FullPath}. {ex.Message}"
                    );
                _loaded.Set();
            }
        }


        /// <summary>
        /// Stops at end of file, or at a trailing entry shorter than 21 bytes. FromBytes does not
        /// restore ID, so loaded entries carry only the hash.
        /// </summary>
        private bool readNextRecord(ref int offset, out OzIndexRecord rec)
        {
            if (IndexFile.Length <= offset)
            {
                rec = null;
                return false;
            }

            byte[] recLine = new byte[OzIndexRecord.SizeInBytes];
            IndexFile.Seek(offset, SeekOrigin.Begin);
            if (IndexFile.Read(recLine, 0, OzIndexRecord.SizeInBytes) < OzIndexRecord.SizeInBytes)
            {
                rec = null;
                return false;
            }

            rec = OzIndexRecord.FromBytes(recLine);
            rec.IndexPositionInFile = offset;
            offset += OzIndexRecord.SizeInBytes;
            return true;
        }

        /// <summary>
        /// Creates empty structures; the file is opened only by Open.
        /// </summary>
        public OzDatabaseIndex(string fullPath)
        {
            _opened = false;
            _fileLock = new object();
            FullPath = fullPath;
            initBT();
            initFree();
            initLoader();
        }
    }
}
