/*
 * Defines the base data-store contract: connect, count, insert, update, delete, cursor reading and
 * a schema update. Each is virtual, and its default reports failure or does nothing until a
 * subclass overrides it. The overloads without out parameters forward to the virtual ones and drop
 * the id and message. Reading follows a fixed order: moveToFirst positions the cursor, then
 * getNext is called until it returns false; getFirst combines the two. Setting logger also creates
 * the shared ozError that subclasses report through, and onConnectionError passes connection
 * failures on to subscribers.
 */
using System;
using System.Collections.Generic;
using CyneTra;


namespace ozDatabase
{
    /// <summary>
    /// Carries the numeric code and text of a connection failure to onConnectionError handlers.
    /// </summary>
    public class ConnectionErrorEventArgs : EventArgs
    {
        public int ErrorCode;
        public string ErrorMessage;

        public ConnectionErrorEventArgs() { }
    }

    public class ozDataStore
    {
        public enum ConnectionState
        {
            NOT_CONNECTED,
            CONNECTED
        }

        private OzLogger fLogger;
        public OzLogger logger
        {
            set
            {
                // error is rebuilt on every assignment, so it always reports through the latest
                // logger; until the first assignment it is null, so subclasses must set logger
                // before anything reports.
                error = new ozError(value);
                fLogger = value;
            }
            get
            {
                return fLogger;
            }
        }
        protected ozError error;

        public virtual ConnectionState connect(string connectionString)
        {
            return ConnectionState.NOT_CONNECTED;
        }

        public virtual void disconnect()
        {
        }

        public event ContectionErrorEventHandler onConnectionError;
        protected void doConnectionError(int errorCode, string errorMessage)
        {
            // With no subscribers the event is null and nothing is raised.
            if (onConnectionError != null) 
            {
                ConnectionErrorEventArgs args = new ConnectionErrorEventArgs();
                args.ErrorCode = errorCode;
                args.ErrorMessage = errorMessage;
                onConnectionError(this, args);
            }
        }

        public virtual int recordCount()
        {
            return 0;
        }       

        /// <summary>
        /// Discards the new id and the message; only success or failure is returned.
        /// </summary>
        public bool insert(ozRecord rec)
        {
            string id, errorMessage;
            return insert(rec, out id, out errorMessage);
        }

        /// <returns>true at success</returns>
        public virtual bool insert(ozRecord rec, out string id, out string errorMessage)
        {
            id = "";
            errorMessage = "Not implemented";
            return false;
        }

        public bool update(ozRecord rec, string id)
        {
            string errorMessage;
            return update(rec,id,out errorMessage);
        }

        public virtual bool update(ozRecord rec, string id, out string errorMessage)
        {
            errorMessage = "Not implemented";
            return false;
        }

        public bool delete(string id)
        {
            string errorMessage;
            return delete(id, out errorMessage);
        }

        public virtual bool delete(string id, out string errorMessage)
        {
            errorMessage = "Not implemented";
            return false;
        }

        
        /// <summary>
        /// Move cursor to fist row
        /// </summary>
        public virtual bool moveToFirst(out string errorMessage)
        {
            errorMessage = "";
            return false;
        }

        /// <summary>
        /// Move cursor to first row and get record and id
        /// </summary>
        public virtual bool getFirst(out ozRecord rec, out string id, out string errorMessage)
        {
            // On success the first getNext reads row one, since moveToFirst places the cursor just
            // before it.
            if (moveToFirst(out errorMessage)) {
                return getNext(out rec, out id, out errorMessage);
            }
            else {
                // The base moveToFirst always returns false, so a store that does not override it
                // lands here with an empty record and id "-1".
                rec = new ozRecord();
                id = "-1";
                return false;
            }
        }

        /// <summary>
        /// Get next record
        /// </summary>
        /// <param name="rec">Returned record</param>
        /// <param name="id">Record id</param>
        /// <returns>true if read OK, false if error or end of data</returns>
        public virtual bool getNext(out ozRecord rec, out string id, out string errorMessage)
        {
            rec = null;
            id = "";
            errorMessage = "";
            return false;
        }
        
        /// <summary>
        /// Gets record by key id
        /// </summary>
        /// <param name="rec">Returned record</param>
        /// <param name="id">Record Key</param>
        /// <returns>true if OK, false if error</returns>
        public virtual bool getRecord(out ozRecord rec, string id, out string errormessage)
        {
            errormessage = "";
            rec = null;
            return false;
        }



        // Data Base Definition functions

        /// <summary>
        /// Update database structure to implement columns in ColumnDefinitions
        /// </summary>
        /// <returns>true at success</returns>
        public virtual bool updateDBD(Dictionary<string, string> columnDefinitions, out string errorMessage)
        {
            // The default reports success without changing anything, so stores without a schema
            // need no override.
            errorMessage = "";
            return true;
        }
    }
}
