/*
 * Provides one process-wide item manager for business procedure execution controllers, created
 * lazily the first time Instance is read.
 */
namespace Ozeki
{
    public class OzBusinessProcedureExecutionControllerManager : OzItemManager<OzBusinessProcedureExecutionController>
    {
        #region singleton
        private static readonly object _sync = new object();
        private static OzBusinessProcedureExecutionControllerManager _instance;
        static public OzBusinessProcedureExecutionControllerManager Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists.
                // The inner test, under _sync, stops two threads that both saw null from each
                // creating one.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzBusinessProcedureExecutionControllerManager();
                        }
                    }
                }
                return _instance;
            }
        }
        /// <summary>
        /// Private, so Instance is the only way to get a manager.
        /// </summary>
        private OzBusinessProcedureExecutionControllerManager()
        {
        }
        #endregion
    }
}
