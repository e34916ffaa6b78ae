/*
 * Singleton item manager for the SMS wall's black words, created on first Instance access under a
 * lock. Construction enforces unique names, persists the list through the SMS wall app, registers
 * the manager as default for OzBlackWord and takes the app's log source.
 */
namespace Ozeki
{
    /// <summary>
    /// SMS forbidden words manager - singleton
    /// </summary>
    public class OzForbiddenWordsManager : OzItemManager<Ozeki.OzBlackWord>
    {
        #region Constructor of the singleton
        static OzForbiddenWordsManager _instance;
        public static OzForbiddenWordsManager Instance
        {
            get
            {
                if (_instance == null)//double chech locking pattern
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzForbiddenWordsManager();
                        }
                    }
                }
                return _instance;
            }
        }
        /// <summary>
        /// Public, so instances can also be built without going through Instance; each one runs the
        /// same registration.
        /// </summary>
        public OzForbiddenWordsManager()
        {
            AddConstraint_UniqueName();
            MakePersistent(OzAppSMSWall.Instance);//<<--Call MakePersistent for all the OzItemManagers
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzBlackWord), this);
            LogSource = OzAppSMSWall.Instance.LogSource;
        }

        #endregion Constructor of the singleton

        #region Abstraction of OzManagedObject_NameWithID

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            // The log source is set again on each load or create, before base initialization.
            LogSource = OzAppSMSWall.Instance.LogSource;
            base.InitLoadedOrCreated(createAction);
        }
        #endregion Abstraction of OzManagedObject_NameWithID

       
        private static readonly object _sync = new object();//used for multi threading
    }
}
