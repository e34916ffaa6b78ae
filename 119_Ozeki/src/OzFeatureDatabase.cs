/*
 * Provides a base feature that points an item manager's storage at either a local file or an SQL
 * table, depending on whether DB is set. It also defines a lazily created singleton feature whose
 * only job is to declare the database, database authentication and database messaging features as
 * its dependencies.
 */
namespace Ozeki
{
    public class OzFeatureDB : OzFeature
    {
        public OzC_Database DB;
        /// <summary>
        /// When DB is null, the manager always gets a new file persistence. Otherwise it gets an
        /// SQL persistence on DB, unless it already has one. After a switch, subscribers receive a
        /// PersistentStorageReloaded update.
        /// </summary>
        protected void ChangePersistence<T>(OzItemManager<T> manager, string tableName = null) where T : OzManagedItem, new()
        {
            OzPersistence<T> _new;
            OzPersistenceFile<T> persistenceFile = new OzPersistenceFile<T>(manager);
            if (DB == null)
            {
                _new = persistenceFile;
            }
            else
            {
                // The check uses the runtime type, so subclasses of OzPersistenceSQL<T> also
                // count. In that case the method returns early and no reload event is raised.
                if (typeof(OzPersistenceSQL<T>).IsAssignableFrom(manager.PersistentStorage.GetType())) // no changes needed
                    return;
                _new = new OzPersistenceSQL<T>(manager, DB, tableName);
                // The SQL storage is made persistent before it is installed on the manager.
                _new.MakePersistent();
            }
            manager.SetPersistance(_new);
            manager.CallOnUpdated(OzUpdateEventType.PersistentStorageReloaded);
        }
    }
     
    [OzA_NiceTypeName("Database common")]
    public class OzFeature_All_Database:OzFeature
    {
        private static OzFeature_All_Database _instance = null;
        private static readonly object _sync = new object();
        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] { OzFeatureDatabase.Instance , OzFeatureDatabaseAuthenticationProvider.Instance, OzFeatureDatabaseMessaging.Instance };
        }

        public static OzFeature_All_Database Instance
        {
            get
            {
                // Double-checked creation. The second check inside the lock stops two threads that
                // both passed the first check from each creating an instance.
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;

                    _instance = new OzFeature_All_Database();
                    return _instance;
                }
            }
        }

        protected OzFeature_All_Database()
        {

        }
    }
}
