/*
 * Grid-with-form editor for cluster computers that allows insert, update and delete only when the
 * cluster is stopped or this computer is the master; otherwise it shows a message box and logs an
 * error. After an allowed change AutoSave logs success and, if the cluster is running, serializes
 * the full computer list once and posts it to every other online computer. Inserts and deletes
 * save synchronously; updates run AutoSave as a background job.
 */
using Ozeki.Admin.GUIComponents;
using Ozeki.Admin.GUIContainers.admin_gui_containers.decoration;
using Ozeki.Admin.ManagerAPI;
using Ozeki.Common;

namespace Ozeki
{
    public class OzGPC_ComputersGridWithForm
        : OzGPC_GWF<OzClusterComputer>
    {
        public OzGPC_ComputersGridWithForm(
            OzGPC_Grid<OzClusterComputer> grid)
            : base(grid, OzEntityDescription.Create(typeof(OzClusterComputer)), false)
        {
        }

        protected override void DeleteButton_OnClick(
            object sender,
            OzAjaxUpdateArgs e)
        {
            // Equivalent to: cluster not started, or this computer's role is Master. Example:
            // cluster running and this node not Master gives denied; cluster stopped gives allowed
            // whatever the role.
            if (
                !OzClusterManager.Instance.IsStarted
                ||
                (OzClusterManager.Instance.IsStarted
                 &&
                 OzClusterComputerManager.Instance.MyComputer.CurrentRole == OzClusterNodeRole.Master))
            {
                base.DeleteButton_OnClick(sender, e);
                AutoSave();
            }
            else
            {
                OnDenied();
            }
        }

        private void OnDenied()
        {
            string message = "You have to be a Master to modify the Computers!";
            OzGPC_ListDialog.ShowMessage(this, new OzGPC_MessageBox(message, "", OzMessageBoxType.Ok));
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, message);
        }

        protected override void Form_OnDataForInsertAvailable(
            object sender,
            OzAjaxUpdateArgs_WithItem e)
        {
            if (
                !OzClusterManager.Instance.IsStarted
                ||
                (OzClusterManager.Instance.IsStarted
                 &&
                 OzClusterComputerManager.Instance.MyComputer.CurrentRole == OzClusterNodeRole.Master))
            {
                base.Form_OnDataForInsertAvailable(sender, e);
                AutoSave();
            }
            else
            {
                OnDenied();
            }
        }

        protected override void Form_OnUpdatedDataAvailable(
            object sender,
            OzAjaxUpdateArgs_WithItem e)
        {
            if (
                !OzClusterManager.Instance.IsStarted
                ||
                (OzClusterManager.Instance.IsStarted
                 &&
                 OzClusterComputerManager.Instance.MyComputer.CurrentRole == OzClusterNodeRole.Master))
            {
                base.Form_OnUpdatedDataAvailable(sender, e);
                // The update path hands AutoSave to a Net_Async background job, so the handler
                // returns before the HTTP posts finish; the job name is this class name twice,
                // joined by a slash.
                OzFeatureBackground.Instance.Run(
                    nameof(OzGPC_ComputersGridWithForm) + "/" + nameof(OzGPC_ComputersGridWithForm),
                    OzJobClass.Net_Async,
                    AutoSave);
            }
            else
            {
                OnDenied();
            }
        }

        public void AutoSave()
        {
            OzLogger.Log(
                OzAppCluster.Instance.LogSource,
                LogLevel.Success,
                "Computers list updated successfully!");
            // With the cluster stopped nothing is sent; only the success line above is logged.
            if (!OzClusterManager.Instance.IsStarted)
            {
                return;
            }
            try
            {
                // Serialized once and reused for every computer, since the message is the same for
                // all.
                string serializedConfig = getSerializedData();

                // Any exception thrown here, including one from a send, ends the loop and skips
                // the remaining computers; the catch only logs it.
                foreach (OzClusterComputer computer in OzClusterComputerManager.Instance.Select().Query())
                {
                    sendConfigToComputer(computer, serializedConfig);
                }
            }
            catch (Exception err)
            {
                OzLogger.Log(
                    OzAppCluster.Instance.LogSource,
                    LogLevel.Success,
                    "Could not read config to send to slavs. Reason: " + err.Message);
            }
        }

        private string getSerializedData()
        {
            // Wraps the manager's already serialized items in an OzClusterMessage and turns that
            // into a JSON string.
            List<byte[]> items = OzClusterComputerManager.Instance.SerializedItemList;
            return OzSerialize.SerializeJsonEnvToString(new OzClusterMessage
            {
                Computers = items
            });
        }

        private void sendConfigToComputer(OzClusterComputer computer, string serializedConfig)
        {
            // Skips this computer itself and any computer not currently Online; a failed post is
            // logged for that computer and does not stop the loop.
            if (OzClusterComputerManager.Instance.MyComputer == computer)
                return;

            if (computer.State != OzComputerState.Online)
                return;
            
            OzPostData post = new OzPostData(computer.IPAddress, computer.Port);
            post.Message = serializedConfig;
            string details;
            if (OzClusterHttpClient.Post(computer, post, out details))
            {
                OzLogger.Log(
                    OzAppCluster.Instance.LogSource,
                    LogLevel.Success,
                    "New config sent to: " + computer.IPAddress);
            }
            else
            {
                OzLogger.Log(
                    OzAppCluster.Instance.LogSource,
                    LogLevel.Success,
                    "Could not send new config to: " + computer.IPAddress + ". " + details);
            }
        }

        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;
                base.Dispose();
            }
        }
    }
}
