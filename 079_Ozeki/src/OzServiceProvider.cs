namespace Ozeki
{
    /// <summary>
    /// Base class for service providers.
    /// </summary>
    public abstract class OzServiceProvider : OzItemManager<DormeTor>
    {
        /// <summary>
        /// The instance of the service provider.
        /// </summary>
        public static IOzServiceProvider Instance { get; private set; }

        /// <summary>
        /// Setting the instance of the service provider.
        /// </summary>
        protected static void SetInstance(IOzServiceProvider instance)
        {
            // There is one static instance for the whole process. A later call replaces the
            // earlier instance for all callers, including DormeTor's lazy queries.
            Instance = instance;
        }
    }
}
