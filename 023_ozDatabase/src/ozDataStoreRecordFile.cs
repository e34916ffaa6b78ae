/*
 * Keeps each record as its own .rec file under one directory, with the file name without extension
 * as the record id. connect creates the directory if needed and loads every .rec file in it and
 * its subdirectories into an in-memory list. Reads are served from that list, while insert, update
 * and delete also write or remove the matching file. A single cursor over the list drives
 * moveToFirst and getNext, and failures during connect are both reported through ozError and
 * raised as onConnectionError.
 */
using System;
using System.IO;
using System.Collections.Generic;
using CyneTra;

namespace ozDatabase
{
    public class ozDataStoreRecordFile : ozDataStore
    {
        private class recordFile
        {
            /// <summary>
            /// Full path the record was loaded from or saved to; update and delete use it.
            /// </summary>
            public string fileName;
            public string id;
            public ozHashtable data;
        }

        private string fDirectoryName;
        private List<recordFile> records = new List<recordFile>();
        /// <summary>
        /// Index of the last row returned by getNext; moveToFirst sets it to -1.
        /// </summary>
        private int cursor;

        public ozDataStoreRecordFile(string directory, OzLogger defaultLogger)
        {
            // Must come before connect, which reports through the error object that the logger
            // setter creates.
            logger = defaultLogger;
            connect(directory);
        }

        public override ConnectionState connect(string connectionString)
        {
            string errorMessage;
            fDirectoryName = connectionString;
            if (!CyneTraWindows.OzCreateDirIfNe(connectionString, out errorMessage))
            {
                error.Report(ozError.ERROR_CONNECTION_ERROR, "MSG", errorMessage, "CONNSTRING", connectionString); 
                doConnectionError(ozError.ERROR_CONNECTION_ERROR, errorMessage);
                return ConnectionState.NOT_CONNECTED;
            }
                
            // The directory exists at this point, so a failure here comes from reading or parsing
            // a file.
            if (!loadRecords(out errorMessage))
            {
                error.Report(ozError.ERROR_CONNECTION_ERROR, "MSG", errorMessage, "CONNSTRING", connectionString);
                doConnectionError(ozError.ERROR_CONNECTION_ERROR, errorMessage);
                return ConnectionState.NOT_CONNECTED;
            }

            return ConnectionState.CONNECTED;
        }

        private bool loadRecords(out string errorMessage)
        {
            errorMessage = "";
            try
            {
                string[]  fileNames = new string[0];
                if (Directory.Exists(fDirectoryName))
                    fileNames = Directory.GetFiles(fDirectoryName, "*.rec", SearchOption.AllDirectories);
                for (int i = 0; i < fileNames.Length; i++)
                {
                    string id = Path.GetFileNameWithoutExtension(fileNames[i]);
                    string fileName = fileNames[i];
                    recordFile R = new recordFile();
                    R.data = new ozHashtable();
                    R.id = id;
                    R.fileName = fileName;
                    // The first file that fails to load stops the scan and returns false, and the
                    // records added before it stay in the list. Records are appended without
                    // clearing the list.
                    if (!R.data.Load(fileName, ref errorMessage))
                        return false;
                    this.records.Add(R);
                }
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                return false;
            }
            errorMessage = "";
            return true;
        }

        public override int recordCount()
        {
            return records.Count;
        }

        public override bool insert(ozRecord record, out string id, out string errorMessage)
        {
            recordFile R = new recordFile();
            R.data = record.toHashtable();
            // The id is a random string; no check against existing ids is made here.
            R.id = CyneTraStrings.RandomString();
            id = R.id;
            // The path is plain concatenation: directory "data\" and id "k3f" give "data\k3f.rec".
            R.fileName = fDirectoryName + R.id + ".rec";
            // On a failed save the record is not added to the list, so memory and disk stay in
            // step.
            if (!R.data.Save(R.fileName, out errorMessage))
                return false;
            this.records.Add(R);
            return true;
        }

        public override bool moveToFirst(out string errorMessage)
        {
            cursor = -1;
            errorMessage = "";
            return true;
        }

        public override bool getNext(out ozRecord rec, out string id, out string errorMessage)
        {
            errorMessage = "";
            this.cursor++;
            // Example: with 2 records, the calls after moveToFirst return indexes 0 and 1, then
            // the third call sees cursor 2 and returns false.
            if (this.cursor >= records.Count)
            {
                rec = null;
                id = "";
                return false;
            }
            rec = new ozRecord();
            rec.fromHashtable(records[cursor].data);
            id = records[cursor].id;
            return true;
        }

        private recordFile findRecord(string id)
        {
            int i = 0;
            // i is advanced before the body, so records[i - 1] covers indexes 0 to Count-1; the
            // first match wins.
            while (i++ < records.Count)
                if (records[i - 1].id == id)
                    return records[i - 1];
            return null;
        }

        public override bool getRecord(out ozRecord rec, string id, out string errorMessage)
        {
            errorMessage = "";
            recordFile R = findRecord(id);
            if (R != null)
            {
                rec = new ozRecord();
                rec.fromHashtable(R.data);
                return true;
            }
            else
            {
                rec = null;
                return false;
            }
        }

        public override bool update(ozRecord rec, string id, out string errorMessage)
        {
            recordFile r = findRecord(id);
            if (r != null)
            {
                // The in-memory data is replaced before saving, so a failed save leaves the list
                // holding the new values while the file keeps the old ones.
                r.data = rec.toHashtable();
                return r.data.Save(r.fileName, out errorMessage);
            } 
            else
            {
                errorMessage = "Cannot file record file";
                return false;
            }
        }

        public override bool delete(string id, out string errorMessage)
        {
            errorMessage = "";
            recordFile r = findRecord(id);
            if (r != null)
            {
                try
                {
                    // The entry leaves the list before the file is removed. If File.Delete throws,
                    // the record is gone from memory, but its file remains and would load again on
                    // the next connect.
                    records.Remove(r);
                    File.Delete(r.fileName);
                    return true;
                }
                catch (Exception e)
                {
                    errorMessage = e.Message;
                    return false;
                }
            }
            else
            {
                errorMessage = "Cannot file record file";
                return false;
            }
        }
    }
}
