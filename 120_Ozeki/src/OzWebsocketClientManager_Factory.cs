namespace Ozeki
{
    /*
     * This class is a manager factory class and implementation of the factory pattern for websocket client classs. The CreateManagerProcedure variable is used when there is and extended library which overrides library implementation. In those cases procedural delegate is overrided with extended library code to be called. If no such thing is happening default procedure is called.
     * 
     * */
    public class OzWebsocketClientDetNet_ManagerFactory
    {
        // delegate definition

        public delegate IOzWebsocketClient_Manager CreateManagerType();
        /// <summary>
        /// Null means the built-in do-nothing manager is used; a library can assign its own creator
        /// before managers are requested.
        /// </summary>
        public static CreateManagerType CreateManagerProcedure = null;

        /// <summary>
        /// Each call returns a new manager instance from whichever source is active at that moment.
        /// </summary>
        public static IOzWebsocketClient_Manager CreateWebsocketClientManager()
        {
            if (CreateManagerProcedure == null)
            {
                return new OzWebsocketClientManager_Mini();
            }
            else
            {
                return CreateManagerProcedure();
            }
        }
    }

    /// <summary>
    /// Placeholder manager: Add stores nothing, and ContainsKey and Remove always return false.
    /// </summary>
    public class OzWebsocketClientManager_Mini : IOzWebsocketClient_Manager
    {
        public void Add(OzP_WebsocketClientDotNet item)
        {

        }

        public bool ContainsKey(string ID)
        {
            return false;

        }


        public bool Remove(OzP_WebsocketClientDotNet item, bool DisposeAfterRemove = true)
        {
            return false;
        }

    }
}
