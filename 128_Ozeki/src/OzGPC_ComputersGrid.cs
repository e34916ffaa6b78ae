/*
 * Grid of cluster computers that redraws itself whenever the keep-alive manager reports a computer
 * coming online; the attribute keeps the empty row visible.
 */
using Ozeki.Admin.Components;
using Ozeki.Admin.GUIComponents;
using Ozeki.Admin.ManagerAPI;
namespace Ozeki
{
    [OzA_ListHeader("ComputerGrid",
        EmptyRowVisible = OzVisibility.Visible)]
    public class OzGPC_ComputersGrid
        : OzGPC_Grid<OzClusterComputer>
    {
        public OzGPC_ComputersGrid(OzItemManager<OzClusterComputer> dataProvider)
            : base(dataProvider, OzEntityDescription.Create(typeof(OzClusterComputer)))
        {
            // Subscribes to a singleton, so Dispose must unsubscribe or this grid stays referenced
            // and keeps receiving events.
            OzClusterKeepAliveManager.Instance.OnComputerBecameOnline += KeepAliveManager_OnComputerBecameOnline;
        }

        private void KeepAliveManager_OnComputerBecameOnline(
             object sender,
             OzEventArgs<OzClusterComputer> e)
        {
            // Checking IsDisposed under the same lock that Dispose takes stops an online event
            // arriving during disposal from regenerating a disposed table.
            lock (SYNC)
            {
                if (IsDisposed) return;
                GenerateTable(false);
            }
        }

        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;
                OzClusterKeepAliveManager.Instance.OnComputerBecameOnline -= KeepAliveManager_OnComputerBecameOnline;
                base.Dispose();
            }
        }
    }
}
