using System.Net.Sockets;
using Ozeki.Common;
using Ozeki.VoIP;

namespace Ozeki.PBX
{
    /// <summary>
    /// Handles extension creation and management.
    /// </summary>
    class OzPbxExtensionFactory : ExtensionManager
    {

        /// <summary>
        /// Gets the instance of OzPbxExtensionFactory.
        /// It can be null in case it is not initialized by RegisterConstructorInDependencyGraph.
        /// </summary>
        public static OzPbxExtensionFactory Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Assigns constructor to DependencyGraph.ExtensionFactoryConstructor
        /// </summary>
        public static void RegisterConstructorInDependencyGraph()
        {
            // Only sets the constructor delegate; the instance exists after the graph first calls
            // CreateInstance.
            PBXDependencyGraph.ExtensionFactoryConstructor = CreateInstance;
        }

        private OzPbxExtensionFactory(DependencyContainer container)
            : base(container)
        {

        }
        private static readonly object _sync = new object();
        private static OzPbxExtensionFactory _instance;

        /// <summary>
        /// Thread-safe lazy creation; later calls return the first instance and ignore their
        /// container argument.
        /// </summary>
        public static OzPbxExtensionFactory CreateInstance(DependencyContainer container)
        {
            lock (_sync)
            {
                if (_instance != null)
                {
                    return _instance;
                }
                _instance = new OzPbxExtensionFactory(container);
                // Init runs once, inside the lock, before the instance is returned.
                _instance.Init();
                return _instance;
            }
        }

        public void Init()
        {
        }
    }
}
