/*
 * Coordinates a two-file record database: an index file (.ozi) that maps ID hashes to slots, and a
 * data file (.ozd) that holds serialized records in fixed-capacity slots. Open creates the
 * OzDatabaseIndex and the OzDatabaseStore. After that, each lookup asks the index for candidate
 * entries by hash, then reads the store to confirm the exact ID. Writes go to the store first and
 * update the index only afterwards, so a failed store write leaves the index entry unchanged. The
 * _open flag is checked by Add, GetRecord, UpdateRecord and Delete; LoadAll and Rebuild do not
 * check it.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzDatabaseEngine
    {
        /// <summary>
        /// Base path without an extension. openIndex appends ".ozi" and openStore appends ".ozd",
        /// so both files share one name.
        /// </summary>
        private string FullPathWithoutExt;
        /// <summary>
        /// Turns records into bytes before they are written. The same serializer and deserializer
        /// pair is handed to the store, which uses it to read records back.
        /// </summary>
        private Func<object, byte[]> _serialize;
        private Func<byte[], object> _deserialize;
        private OzDatabaseIndex Index;
        private OzDatabaseStore Store;

        /// <summary>
        /// True only between a successful Open and the next Close.
        /// </summary>
        private bool _open;

        public bool Close(out string errorMessage)
        {
            // Cleared before anything is closed, so the engine refuses record calls even if one of
            // the closes below fails. If the index close fails, the store is left open.
            _open = false;
            try
            {
                if (!Index.Close(out errorMessage))
                {
                    return false;
                }

                if (!Store.Close(out errorMessage))
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        public bool LoadAll(out IOzID[] data, out string errorMessage)
        {
            return Store.LoadAll(Index, out data, out errorMessage);
        }

        /// <summary>
        /// Rescans the data file to refill the in-memory index and rewrite the index file. The
        /// index records produced by the store are not used here.
        /// </summary>
        public bool Rebuild(out IOzID[] data, out string errorMessage)
        {
            OzIndexRecord[] indexRecords;
            if (!Store.Rebuild(Index, out data, out indexRecords, out errorMessage))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces the stored record whose ID equals rec.ID. If the new bytes fit the slot's
        /// capacity, the slot is overwritten in place; for example, capacity 120 and a 90-byte
        /// record rewrites the same slot. Otherwise the record goes into a new or reused free slot,
        /// and the old slot is marked deleted.
        /// </summary>
        public bool UpdateRecord(IOzID rec, out string errorMessage)
        {
            if (!_open)
            {
                errorMessage = "The database is not open.";
                return false;
            }

            OzIndexRecord indexRecord;
            IOzID storeRecord;
            if (!getIndexAndDataRecord(rec.ID, out indexRecord, out storeRecord, out errorMessage))
            {
                return false;
            }

            var recBytes = _serialize(rec);

            if (indexRecord.CapacityInBytes >= recBytes.Length)
            {
                // The index entry is saved too, as it holds the record's new data size.
                return Store.Add(indexRecord, recBytes, out errorMessage) && Index.Save(indexRecord, out errorMessage);
            }

            // The new slot is written and indexed before the old one is removed. If a later step
            // fails, both entries remain in the index.
            if (!add(recBytes, rec.ID, out errorMessage))
            {
                return false;
            }

            // Marks the old slot deleted in the data file. Index.DeleteRecord then drops it from
            // the hash lookup and queues it for reuse.
            if (!Store.DeleteRecord(indexRecord, out errorMessage))
            {
                return false;
            }

            return Index.DeleteRecord(indexRecord, out errorMessage);
        }

        public bool GetRecord(string id, out IOzID rec, out string errorMessage)
        {
            if (!_open)
            {
                errorMessage = "The database is not open.";
                rec = null;
                return false;
            }

            OzIndexRecord indexRecord;
            return getIndexAndDataRecord(id, out indexRecord, out rec, out errorMessage);
        }

        /// <summary>
        /// Several IDs can share one hash, so the index only narrows the search to candidates.
        /// getMatchingRecord confirms the exact ID by reading each candidate from the store.
        /// </summary>
        private bool getIndexAndDataRecord(
            string id,
            out OzIndexRecord indexRecord,
            out IOzID dataRecord,
            out string errorMessage)
        {
            List<OzIndexRecord> possibleIndexRecords = Index.GetPossibleRecords(id);
            if (possibleIndexRecords == null || possibleIndexRecords.Count == 0)
            {
                errorMessage = "Cannot get record. Not found.";
                dataRecord = null;
                indexRecord = null;
                return false;
            }

            if (!getMatchingRecord(id, possibleIndexRecords, out indexRecord, out dataRecord, out errorMessage))
            {
                return false;
            }

            return true;
        }

        private bool getMatchingRecord(
            string id,
            List<OzIndexRecord> possibleIndexRecords,
            out OzIndexRecord indexRecord,
            out IOzID dataRecord,
            out string errorMessage
        )
        {
            // Each candidate is loaded from the store's cache or the data file and compared by
            // full ID. The first match wins, and a read error on any candidate stops the search.
            foreach (var possibleIndexRecord in possibleIndexRecords)
            {
                IOzID storeRecord;
                if (!Store.GetRecord(possibleIndexRecord, out storeRecord, out errorMessage))
                {
                    indexRecord = null;
                    dataRecord = null;
                    return false;
                }

                if (storeRecord.ID == id)
                {
                    dataRecord = storeRecord;
                    indexRecord = possibleIndexRecord;
                    errorMessage = null;
                    return true;
                }
            }

            indexRecord = null;
            dataRecord = null;
            errorMessage = "Data record not found";
            return false;
        }


        public bool Delete(IOzID rec, out string errorMessage)
        {
            return Delete(rec.ID, out errorMessage);
        }

        public bool Delete(string id, out string errorMessage)
        {
            if (!_open)
            {
                errorMessage = "The database is not open.";
                return false;
            }

            List<OzIndexRecord> possibleIndexRecords = Index.GetPossibleRecords(id);
            if (possibleIndexRecords == null || possibleIndexRecords.Count == 0)
            {
                errorMessage = "Cannot delete record. Not found.";
                return false;
            }

            OzIndexRecord delIndexRecord;
            if (!getMatchingRecordForDelete(id, possibleIndexRecords, out delIndexRecord, out errorMessage))
            {
                return false;
            }

            if (!Store.DeleteRecord(delIndexRecord, out errorMessage))
            {
                return false;
            }

            if (!Index.DeleteRecord(delIndexRecord, out errorMessage))
            {
                return false;
            }

            return true;
        }

        private bool getMatchingRecordForDelete(
            string id,
            List<OzIndexRecord> possibleIndexRecords,
            out OzIndexRecord indexRecord,
            out string errorMessage
        )
        {
            foreach (var possibleIndexRecord in possibleIndexRecords)
            {
                // ID is set only on entries created by add or Rebuild in this process. Entries
                // read from the index file have a null ID, because FromBytes does not restore it,
                // so they fall through to the store read below.
                if (possibleIndexRecord.ID == id)
                {
                    indexRecord = possibleIndexRecord;
                    errorMessage = null;
                    return true;
                }

                IOzID storeRecord;
                if (!Store.GetRecord(possibleIndexRecord, out storeRecord, out errorMessage))
                {
                    indexRecord = null;
                    return false;
                }

                if (storeRecord.ID == id)
                {
                    indexRecord = possibleIndexRecord;
                    errorMessage = null;
                    return true;
                }
            }

            indexRecord = null;
            errorMessage = "Data record not found";
            return false;
        }

        public bool Add(IOzID rec, out string errorMessage)
        {
            if (!_open)
            {
                errorMessage = "The database is not open.";
                return false;
            }

            var recBytes = _serialize(rec);
            return add(recBytes, rec.ID, out errorMessage);
        }

        /// <summary>
        /// Takes the smallest free slot whose capacity fits, or a new slot sized to the data when
        /// none fits. A reused slot keeps its data and index file positions, so Store.Add and
        /// Index.Save overwrite it in place. A new slot has -1 positions and is appended to both
        /// files.
        /// </summary>
        private bool add(byte[] bytes, string id, out string errorMessage)
        {
            OzIndexRecord indexRecord = Index.GetNextFree(bytes.Length);

            indexRecord.IDHash = OzIndexRecord.HashOfID(id);
            indexRecord.ID = id;

            if (!Store.Add(indexRecord, bytes, out errorMessage))
            {
                // On a failed write the slot goes back to the free list for reuse; it has not yet
                // been added to the hash tree.
                indexRecord.IsDeleted = true;
                Index.AddToFree(indexRecord);
                return false;
            }

            // The in-memory lookup is updated before the index entry is persisted.
            Index.AddToBT(indexRecord);
            return Index.Save(indexRecord, out errorMessage);
        }

        /// <summary>
        /// The index opens before the store, and if the store fails the index stays open. With
        /// loadIndex false, the index file is opened but not read, so the in-memory lookup starts
        /// empty.
        /// </summary>
        public bool Open(out string errorMessage, bool loadIndex = true)
        {
            try
            {
                if (!openIndex(out errorMessage, loadIndex))
                {
                    return false;
                }

                if (!openStore(out errorMessage))
                {
                    return false;
                }

                _open = true;

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        private bool openIndex(out string errorMessage, bool loadIndex)
        {
            Index = new OzDatabaseIndex(FullPathWithoutExt + ".ozi");
            return Index.Open(out errorMessage, loadIndex);
        }

        private bool openStore(out string errorMessage)
        {
            Store = new OzDatabaseStore(FullPathWithoutExt + ".ozd", _serialize, _deserialize);
            return Store.Open(out errorMessage);
        }

        /// <summary>
        /// Only stores settings; no file is touched until Open.
        /// </summary>
        public OzDatabaseEngine(string fullPathWithoutExt, Func<object, byte[]> serialize, Func<byte[], object> deserialize)
        {
            this.FullPathWithoutExt = fullPathWithoutExt;
            _serialize = serialize;
            _deserialize = deserialize;
        }
    }
}
