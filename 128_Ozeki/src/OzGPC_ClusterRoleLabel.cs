/*
 * A section title whose text and background colour show this computer's cluster role. The label is
 * recomputed when the cluster state changes, when this computer's entry is updated, or when the
 * cluster IP is updated. The role is mapped to a private state, and the label is rewritten only
 * when that state changes. The first call, made from the constructor, only applies styles, while
 * later event-driven calls also refresh the client. Dispose removes the three event subscriptions.
 */
namespace Ozeki
{
    /// <summary> This GPC displays the details. </summary>
    public class OzGPC_ClusterRoleLabel : OzGPC_SectionTitle
    {
        /// <summary> Constructor. </summary>
        public OzGPC_ClusterRoleLabel():base("")
        {
            Title.CSS.Box.Width = "100%";
            Title.CSS.Box.Padding = "3px 5px 0 5px";
            Title.CSSUpdate();
            // Unset is never produced by UpdateStateLabel, so starting from it guarantees the
            // first call sees a change and writes the initial text.
            _currentState = OzClusterState.Unset;
            UpdateStateLabel();

            OzClusterManager.Instance.OnStateChanged += Cluster_OnStateChanged;
            OzClusterComputerManager.Instance.OnItemUpdated += Computers_OnItemUpdated;
            OzClusterIPManager.Instance.OnItemUpdated += ClusterIP_OnItemUpdated;
     
        }
        /// <summary>
        /// Unset exists only as the initial value; the other three are the display states.
        /// </summary>
        private enum OzClusterState : byte
        {
            Unset,
            Unconfigured,
            Master,
            Slave
        }
        private OzClusterState _currentState;

        private void ClusterIP_OnItemUpdated(object sender, OzEventArgs<OzClusterIP> e)
        {
            UpdateStateLabel(true);
        }

        private void Computers_OnItemUpdated(object sender, OzEventArgs<OzClusterComputer> e)
        {
            // Updates for other computers are ignored; only this machine's own entry affects the
            // label.
            if (e.Item == OzClusterComputerManager.Instance.MyComputer)
            {
                UpdateStateLabel(true);
            }
        }

        private void Cluster_OnStateChanged(object sender, System.EventArgs e)
        {
            UpdateStateLabel(true);
        }

        private void UpdateStateLabel(bool isRefresh = false)
        {
            bool isConfigured = OzClusterManager.Instance.IsConfigured;
            // Unconfigured is the fallback whenever the cluster is not configured or this computer
            // is unknown.
            OzClusterState newState = OzClusterState.Unconfigured;

            OzClusterComputer myComputer = OzClusterComputerManager.Instance.MyComputer;
            string roleName = string.Empty;

            if (isConfigured && myComputer != null)
            {
                roleName = OzA_NiceTypeName.Get(myComputer.CurrentRole);

                // Master maps to Master, Undefined to Unconfigured, and any other role value is
                // shown as Slave.
                switch (myComputer.CurrentRole)
                {
                    case OzClusterNodeRole.Master:
                        newState = OzClusterState.Master;
                        break;

                    case OzClusterNodeRole.Undefined:
                        newState = OzClusterState.Unconfigured;
                        break;
                    default:
                        newState = OzClusterState.Slave;
                        break;
                }

            }

            // Because of this early return, a role name change that keeps the same state does not
            // rewrite the label.
            if (_currentState == newState) return;
            _currentState = newState;

            switch (_currentState)
            {
                case OzClusterState.Unconfigured:
                    SetTextAndColor("Cluster", string.Empty, isRefresh);
                    break;
                case OzClusterState.Master:
                    // Master gets a light green background and Slave a light blue one, while
                    // Unconfigured shows plain "Cluster" with an empty background.
                    SetTextAndColor("Cluster "+ roleName, "#c1efb9", isRefresh);
                    break;
                case OzClusterState.Slave:
                    SetTextAndColor("Cluster " + roleName, "#c6cdf5", isRefresh);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Does nothing if Title is not a label. During construction only CSSUpdate is applied;
        /// later calls use RefreshStyle and Refresh to push the change to an already rendered page.
        /// </summary>
        private void SetTextAndColor(string text, string colorString, bool isRefresh)
        {
            OzGPC_Label label = Title as OzGPC_Label;
            if (label == null) return;

            label.Text = text;
            label.CSS.Background.Background = colorString;

            if (isRefresh)
            {
                label.RefreshStyle();
                label.Refresh();
            }
            else
            {
                label.CSSUpdate();
            }
        }
      
        /// <summary>
        /// IsDisposed is checked twice around SYNC so the three singleton subscriptions are removed
        /// exactly once before base cleanup.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

                OzClusterManager.Instance.OnStateChanged -= Cluster_OnStateChanged;
                OzClusterComputerManager.Instance.OnItemUpdated -= Computers_OnItemUpdated;
                OzClusterIPManager.Instance.OnItemUpdated -= ClusterIP_OnItemUpdated;

                base.Dispose();
            }
        }
    }

}
