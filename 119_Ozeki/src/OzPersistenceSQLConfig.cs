/*
 * Holds SQL persistence settings. The selected connection is stored by ID, and the connection
 * object is looked up again on each read through OzConnectionManager. PersistenceType makes
 * OzPersistenceSQL<T> the persistence class for these settings. DatabaseConnection is a separate
 * field, filled by the constructor and independent of Connection.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    public class OzPersistenceSQLConfig : OzPersistenceConfig
    {

        [DataMember]
        public string ConnectionID { get; set; }

        [OzA_Form("Connection", Type = typeof(OzGPC_ComboBox4GlobalItemManager<OzC_Database>), Label = "SQL connection")]
        public OzC_Database Connection
        {
            get
            {
                // Resolved on every read, so a connection removed from the manager reads as null.
                // A non-database connection also reads as null.
                return OzConnectionManager.Instance[this.ConnectionID] as OzC_Database;
            }
            set
            {
                // Assigning null is ignored and keeps the previous ConnectionID.
                if (value == null) return;
                this.ConnectionID = value.ID;
            }
        }


        public override Type PersistenceType<T>()
        {
            return typeof(OzPersistenceSQL<T>);
        }

        /// <summary>
        /// Not a data member, and not linked to ConnectionID or Connection.
        /// </summary>
        public OzC_Database DatabaseConnection;

        public OzPersistenceSQLConfig(string dir, string prefix, OzC_Database database)
            : base(dir, prefix)
        {
            DatabaseConnection = database;
        }

        

    }
}
