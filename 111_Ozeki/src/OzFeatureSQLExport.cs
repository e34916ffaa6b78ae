/*
 * Provides one shared feature object that, when initialized, registers the generic SQL export type
 * with the export/import provider factory under the "SQL" format name. The instance is created
 * lazily on first access.
 */
namespace Ozeki
{
    /// <summary>
    /// Represents a feature that exports data to SQL.
    /// </summary>
    [OzA_NiceTypeName("SQL Export")]
    public class OzFeatureSQLExport : OzFeature
    {
        /// <summary>
        /// Do the initialization.
        /// </summary>
        protected override void DoInitialize()
        {
            // The open generic type is registered, so no item type is fixed here.
            OzExportImportProviderFactory.Instance.RegisterFormatProvider("SQL", typeof(OzSQLExport<>));
        }

        #region Singleton

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static OzFeatureSQLExport Instance
        {
            get
            {
                if(_instance == null)
                {
                    lock(_sync)
                    {
                        // Checked again under the lock so two threads that both passed the outer
                        // check create only one instance.
                        if(_instance == null)
                        {
                            _instance = new OzFeatureSQLExport();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Protected, so only this class and subclasses can construct it.
        /// </summary>
        protected OzFeatureSQLExport()
        {
        }

        #endregion
        
        private static OzFeatureSQLExport _instance;
        private static readonly object _sync = new object();
    }
}
