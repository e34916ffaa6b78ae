/*
 * Grid of synchronized-folder entries, taking its rows from the given item manager.
 */
namespace Ozeki
{
    public class OzGPC_SynchronizedFoldersGrid : OzGPC_Grid<OzSynchronizedFolder>
    {
        public OzGPC_SynchronizedFoldersGrid(OzItemManager<OzSynchronizedFolder> provider)
            : base(provider, null)
        {
        }
    }
}
