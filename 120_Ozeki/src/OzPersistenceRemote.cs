/*
 * Adds a file-backed store whose Select first queues a startSync job on the background CPU queue
 * and then returns the ordinary snapshot query.
 */
using System.Linq;

namespace Ozeki
{
    public class OzPersistenceRemoteConfig : OzPersistenceFileConfig
    {
        /// <summary>
        /// Only forwards directory and prefix to the file config.
        /// </summary>
        public OzPersistenceRemoteConfig(string dir, string prefix) : base (dir, prefix)
        {
        }
    }

    public class OzPersistenceRemote<T> : OzPersistenceFile<T> where T : OzManagedItem, new()
    {
        public override OzQuery<T> Select()
        {
            // startSync has no body, so the queued job does nothing and the result equals the file
            // store's Select.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobSync("OzPersistenceRemote/Select", startSync);
            return base.Select();
        }

        private void startSync()
        {
            // Empty
        }

        #region Creator

        public OzPersistenceRemote(OzItemManager<T> manager) : base(manager)
        {
        }

        #endregion
    }
}
