namespace Ozeki
{
    /// <summary>
    /// FileSystemWatcher factory class
    /// Override: get instance, createFileWatcher methods
    /// </summary>
    public class OzFileWatcherFactory
    {
        private static readonly object _sync = new object();
        private static OzFileWatcherFactory _instance;

        /// <summary>
        /// Set new instance
        /// </summary>
        /// <param name="instance">New factory instance</param>
        protected static void SetInstance(OzFileWatcherFactory instance)
        {
            // Subclasses replace the shared factory through this. Watchers already created by the
            // previous factory are not affected.
            _instance = instance;
        }

        /// <summary>
        /// Get factory instance
        /// </summary>
        public static OzFileWatcherFactory Instance
        {
            get
            {
                // The outer check skips the lock once an instance exists. The inner check stops
                // two threads that both saw null from each storing a new default factory.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzFileWatcherFactory();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Create new FileWatcher instance
        /// </summary>
        /// <param name="filePath">The path of the directory to watch.</param>
        /// <param name="filter">The type of files to watch.</param>
        /// <returns>New instance</returns>
        public virtual IOzFileWatcher CreateFileWatcher(string filePath, string filter = "*.*")
        {
            // The default filter "*.*" watches every file in the directory.
            return new OzFileWatcher(filePath, filter);
        }
    }
}
