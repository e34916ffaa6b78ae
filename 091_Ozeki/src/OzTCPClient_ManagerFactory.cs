namespace Ozeki
{
    /*** 
     * This class creates instances of a connection manager that manages active OzP_TCPClient object
     */
    public class OzTCPClient_ManagerFactory
    {
        public delegate IOzTCPClient_Manager CreateManagerType();

        /*** 
         * Assign your own implementation formanager here if you want target a different framework
         */
        public static CreateManagerType CreateManagerProcedure = null;

        /*** 
         * Creates an instance of a connection manager. 
         * Use this wizard, to forget about the exact class that is used.
         */
        public static IOzTCPClient_Manager CreateTCPClientManager()
        {
            // With no procedure assigned, the no-op manager is used, so tracking of clients is
            // skipped and a non-null manager is always returned.
            if (CreateManagerProcedure == null) return new OzTCPClientManager_Mini();
            return CreateManagerProcedure();
        }
    }
}
