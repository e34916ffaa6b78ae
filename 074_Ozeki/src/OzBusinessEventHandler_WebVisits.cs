using Ozeki.Core;
using Ozeki.Token;

namespace Ozeki
{
    /// <summary>
    /// A singleton handler that is not a managed item, so the handler manager never starts it.
    /// </summary>
    public class OzBusinessEventHandler_WebVisits: IOzBusinessEventHandler
    {
        static readonly object _sync = new object();
        static OzBusinessEventHandler_WebVisits _instance;

        /// <summary>
        /// Does nothing, so starting this handler has no effect.
        /// </summary>
        public void Start()
        {
        }

        /// <summary>
        /// Returns the current instance of the web visits event handler. Creates the object if not created yet.
        /// </summary>
        public static OzBusinessEventHandler_WebVisits Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzBusinessEventHandler_WebVisits();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzBusinessEventHandler_WebVisits()
        {
        }
    }
}
