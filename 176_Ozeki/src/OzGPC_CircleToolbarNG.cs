/*
 * Builds a vertical toolbar of three circle counters and keeps the services counter in step with
 * the connection manager. The constructor subscribes to the OnItemCountChanged event of the
 * OzConnectionManager singleton. Dispose removes that handler under the SYNC lock before it
 * disposes the counters, so the singleton stops calling into a disposed toolbar. Only the services
 * text is ever updated; the users and routes counters keep the labels given at construction.
 */
using System;
using Ozeki.Common;
using Ozeki.Libs;

namespace Ozeki
{
    /// <summary>
    ///  Toolbar showing the service, user and route counters
    /// </summary>
    public class OzGPC_CircleToolbarNG : OzGPC_List
    {
        OzGPC_CircleCounter circleServices;
        OzGPC_CircleCounter circleUsers;
        OzGPC_CircleCounter circleRoutes;

        public OzGPC_CircleToolbarNG()
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = "10px";

            // All three counters are given the same link target.
            circleServices = new OzGPC_CircleCounter("PowerCord_top_menu.svg", "/?a=Service+providers", "Services");
            circleUsers = new OzGPC_CircleCounter("users_icon_82x48.png", "/?a=Service+providers", "Users");
            circleRoutes = new OzGPC_CircleCounter("RouteLeftToRight_top_menu.svg", "/?a=Service+providers", "Routes");

            Add(circleServices);
            Add(circleUsers);
            Add(circleRoutes);

            // The singleton keeps this toolbar reachable through this handler until Dispose
            // removes it.
            OzConnectionManager.Instance.OnItemCountChanged += Connections_OnItemCountChanged;
        }

        private void Connections_OnItemCountChanged(object sender, EventArgs e)
        {
            int count = OzConnectionManager.Instance.Count;
            string counterText = count.ToString() + " Services";
            // Refresh is skipped when the text would not change: a count of 3 gives "3 Services",
            // so a second event while the count is still 3 returns here.
            if (circleServices.Link.Text == counterText)
                return;

            circleServices.Link.Text = counterText;
            circleServices.Refresh();
        }

        public override void Dispose()
        {
            // The first check skips the lock on repeated calls. The second check, inside the lock,
            // stops a thread that passed the first check at the same time as another from
            // disposing twice.
            if (IsDisposed)
                return;
            lock (SYNC)
            {
                if (IsDisposed)
                    return;
                OzConnectionManager.Instance.OnItemCountChanged -= Connections_OnItemCountChanged;

                // Each counter is nulled after disposal so that no later code reaches a disposed
                // object through the field.
                if (circleServices != null)
                {
                    circleServices.Dispose();
                    circleServices = null;
                }
                if (circleUsers != null)
                {
                    circleUsers.Dispose();
                    circleUsers = null;
                }
                if (circleRoutes != null)
                {
                    circleRoutes.Dispose();
                    circleRoutes = null;
                }
                base.Dispose();
            }
        }

    }
}
