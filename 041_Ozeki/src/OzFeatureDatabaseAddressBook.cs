/*
 * Provides the single shared feature that makes the SQL address book available. It registers
 * OzAddressBook_SQL as an address book type and declares dependencies on the address book and
 * database features.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("Database addressbook")]
    public class OzFeatureDatabaseAddressBook : OzFeature
    {
        /// <summary>
        /// Lock object that serializes creation of the single instance.
        /// </summary>
        static private readonly object _sync = new object();

        #region --Singleton--

        static private OzFeatureDatabaseAddressBook _instance;
        /// <summary>
        /// Singleton pattern
        /// </summary>
        static public OzFeatureDatabaseAddressBook Instance
        {
            get
            {
                // This check skips locking once the instance exists; the second check inside the
                // lock stops two racing callers from each creating an instance.
                if (null != _instance) return _instance;
                lock (_sync)
                {
                    if (null != _instance) return _instance;
                    _instance = new OzFeatureDatabaseAddressBook();
                    return _instance;
                }
            }
        }
        #endregion --Singleton--

        #region Constructors

        /// <summary>
        /// This class is a singleton that's why this consturctor is protected
        /// </summary>
        protected OzFeatureDatabaseAddressBook(): base()
        {
        }
        #endregion Constructors

        protected override void DoRegisterTypes()
        {
            // Registers OzAddressBook_SQL with the OzAddressBook type selector.
            OzTypeSelector_Reg<OzAddressBook>.RegisterType(typeof(OzAddressBook_SQL));
        }

        /// <summary>
        /// Both listed features are returned as this feature's dependencies on every call.
        /// </summary>
        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] {
                OzFeatureAddressBook.Instance,
                OzFeatureDatabase.Instance
            };
        }
    }
}
