/*
 * Shows this computer's cluster role and IP address under a "This computer" title and keeps both
 * values current. It subscribes to four events: computers added or updated, cluster state changes
 * and cluster IP updates. Each calls RefreshGui, which reads MyComputer afresh and passes the
 * texts to RefreshRoles, and RefreshRoles refreshes only a label whose text actually changed.
 * Dispose removes all four subscriptions.
 */
using Ozeki.Admin.GUI.Extensions;
using Ozeki.Admin.GUIComponents;
using Ozeki.Admin.GUIContainers;
using Ozeki.Admin.GUIContainers.admin_gui_containers.decoration;
using Ozeki.Admin.ManagerAPI;

namespace Ozeki
{
    public class OzGPC_CurrentNode : OzGPC_List
    {
        private OzGPC_Label _roleValueLab;
        private OzGPC_Label _ipValue;

        public OzGPC_CurrentNode()
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = "0";
            OzGPC_SectionTitle title = new OzGPC_SectionTitle("This computer");
            Add(title, "100%", "auto");
            // MyComputer can be null here; both labels then show explanatory text rather than a
            // role or address.
            OzClusterComputer me = OzClusterComputerManager.Instance.MyComputer;

            OzGPC_List roleLayout = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "5px",
            };
            var roleLabelText = new OzGPC_Label("Current role: ");
            roleLabelText.CSS.Text.FontSize = "18px";
            roleLabelText.CSSUpdate();
            roleLayout.Add(roleLabelText);
            _roleValueLab = new OzGPC_Label();
            // The initial texts differ from RefreshGui's: a null computer shows a sentence here
            // but "-" after any later refresh.
            string value = me is not null ? OzA_NiceTypeName.Get(me.CurrentRole) : "Cluster is not started";
            _roleValueLab.Text = value;
            _roleValueLab.CSS.Text.FontSize = "18px";
            _roleValueLab.CSSUpdate();
            roleLayout.Add(_roleValueLab);
            OzGPC_Container roleContainer = new OzGPC_Container(roleLayout);
            roleContainer.CSS.Box.PaddingLeft = "5px";
            roleContainer.CSSUpdate();
            Add(roleContainer);

            OzGPC_List ipLayout = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "5px",
            };
            var ipLabelText = new OzGPC_Label("Computer IP: ");
            ipLabelText.CSS.Text.FontSize = "18px";
            ipLabelText.CSSUpdate();
            ipLayout.Add(ipLabelText);
            _ipValue = new OzGPC_Label(me is not null ? me.IPAddress : "Cluster is not configured");
            _ipValue.CSS.Text.FontSize = "18px";
            _ipValue.CSSUpdate();
            ipLayout.Add(_ipValue);

            OzGPC_Container ipContainer = new OzGPC_Container(ipLayout);
            ipContainer.CSS.Box.PaddingLeft = "5px";
            ipContainer.CSSUpdate();
            Add(ipContainer);

            OzClusterComputerManager.Instance.OnItemAdded += Instance_OnItemAdded;
            // Added and updated events share one handler, since both only need the labels read
            // again.
            OzClusterComputerManager.Instance.OnItemUpdated += Instance_OnItemAdded;
            OzClusterManager.Instance.OnStateChanged += Cluster_OnStateChanged;
            OzClusterIPManager.Instance.OnItemUpdated += ClusterIP_OnItemUpdated;
        }

        private void ClusterIP_OnItemUpdated(object sender, OzEventArgs<OzClusterIP> e)
        {
            RefreshGui();
        }

        private void Cluster_OnStateChanged(object sender, EventArgs e)
        {
            RefreshGui();
        }

        private void Instance_OnItemAdded(object sender, OzEventArgs<OzClusterComputer> e)
        {
            RefreshGui();
        }

        /// <summary>
        /// Compares each label with the new text and calls Refresh only on that label, so an event
        /// that changes nothing sends no update. Example: role unchanged, IP going from "-" to an
        /// address refreshes only _ipValue.
        /// </summary>
        public void RefreshRoles(
            string current,string ip)
        {


            if (_roleValueLab.Text != current)
            {
                _roleValueLab.Text = current;
                _roleValueLab.Refresh();
            }
            if(_ipValue.Text != ip)
            {
                _ipValue.Text = ip;
                _ipValue.Refresh();
            }
        }

        public void RefreshGui()
        {
            // Both values are read from MyComputer each time; if it is null, both labels become
            // "-".
            var current = OzClusterComputerManager.Instance.MyComputer is not null ? OzA_NiceTypeName.Get(OzClusterComputerManager.Instance.MyComputer.CurrentRole) : "-";
            var ip = OzClusterComputerManager.Instance.MyComputer is not null ? OzClusterComputerManager.Instance.MyComputer.IPAddress : "-";

            RefreshRoles(current, ip);
        }


        public override void Dispose()
        {

            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;


                // Both subscriptions of Instance_OnItemAdded are removed, matching the two in the
                // constructor; leaving one would keep this component attached to the singleton
                // manager.
                OzClusterComputerManager.Instance.OnItemAdded -= Instance_OnItemAdded;
                OzClusterComputerManager.Instance.OnItemUpdated -= Instance_OnItemAdded;
                OzClusterManager.Instance.OnStateChanged -= Cluster_OnStateChanged;
                OzClusterIPManager.Instance.OnItemUpdated -= ClusterIP_OnItemUpdated;
                base.Dispose();
            }
        }
    }
}
