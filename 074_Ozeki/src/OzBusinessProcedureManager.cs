/*
 * Lazily created singleton item manager for business procedures, using the same double-checked
 * locking on _sync as the controller manager.
 */
namespace Ozeki
{
    public class OzBusinessProcedureManager : OzItemManager<OzBusinessProcedure>
    {
        #region singleton
        private static readonly object _sync = new object();
        private static OzBusinessProcedureManager _instance;
        static public OzBusinessProcedureManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzBusinessProcedureManager();
                        }
                    }
                }
                return _instance;
            }
        }
        private OzBusinessProcedureManager()
        {
            // Stores procedures under AppData, CRM, BusinessProcedure with the BusinessProcedure_
            // prefix. This runs only once, inside the lock, when Instance first creates the
            // manager.
            MakePersistent("AppData", "CRM", "BusinessProcedure", "BusinessProcedure_");
        }
        #endregion
    }
}
