/*
 * Holds a replaceable singleton for checking administrator execution; the default
 * IsExecutedAsAdmin only echoes its intended argument, and a subclass can install a different
 * instance through SetInstance.
 */
using System.Security.Principal;

namespace Ozeki
{
    public class OzExecutionLevel
    {
        private static OzExecutionLevel _instance = null;
        private static readonly object _sync = new object();

        public virtual bool IsExecutedAsAdmin(bool intended = false, bool showWarning = true)
        {
            return intended;
        }

        public static OzExecutionLevel Instance
        {
            get
            {
                // Double-checked locking creates the default object at most once, and only if
                // SetInstance has not already set one.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzExecutionLevel();
                        }
                    }
                }

                return _instance;
            }
        }

        protected static void SetInstance(OzExecutionLevel instance)
        {
            _instance = instance;
        }

        protected OzExecutionLevel()
        {
        }
    }
}
