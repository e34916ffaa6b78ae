/*
 * Builds a horizontal settings panel: on the left a title above a form generated for a managed
 * item, on the right an illustration image. Pressing the form's Ok raises OnModify, which leads to
 * updateConfiguration. That method refuses the change while the cluster is started and otherwise
 * saves the cluster IP object through its manager and logs success. The form reference is kept so
 * Dispose can detach the handler and dispose it.
 */
using Ozeki.Admin.GUIComponents;
using Ozeki.Admin.GUIContainers.admin_gui_containers.decoration;
using Ozeki.Admin.GUIContainers.admin_gui_containers;
using Ozeki.Admin.ManagerAPI;

namespace Ozeki
{
    public class OzGPC_ClusterConfigBase : OzGPC_List
    {
        /// <summary>
        /// Kept only so Dispose can unsubscribe from OnModify and dispose the form; null after
        /// disposal.
        /// </summary>
        private OzGPC_GForm _configForm;

        public OzGPC_ClusterConfigBase(string title, string imagePath, OzManagedItem item)
        {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "5px";
            setStyle();
            this.Add(createLeftPanel(title, item));
            this.Add(createIllustration(imagePath));
        }

        private void setStyle()
        {
            CSS.Box.Padding = "10px";
            CSSUpdate();
            IsResponsive = true;
        }

        private OzGPC createLeftPanel(string title, OzManagedItem item)
        {
            OzGPC_List e = new OzGPC_List()
            {
                ItemDistance = "20px"
            };

            e.Add_Title(title);
            e.Add(createConfigForm(item));
            return e;
        }

        private OzGPC createConfigForm(OzManagedItem item)
        {
            OzGForm_Style e = new OzGForm_Style();
            e.DisplayStyle = OzFormStyle.FullForm;
            // The form's Ok raises OnModify, which saves the changes.
            e.ButtonType = OzButtonSet.Ok;
            OzFormFactory i = new OzFormFactory("");
            // The form is built for whichever item the caller passed, so this class serves both
            // the cluster IP page and the boot delay page.
            _configForm = i.Create(item, e);
            _configForm.OnModify += _formBootup_OnModify;
            _configForm.CSS.Box.FlexGrow = "0"; //form can't grow splitter will grow
            _configForm.CSSUpdate();
            return _configForm;
        }

        private OzGPC createIllustration(string imagePath)
        {
            OzGPC_Image image = new OzGPC_Image(imagePath,"illustration");
            image.CSS.Box.Width = "100%";
            image.CSS.Box.MaxWidth = "540px";
            image.CSSUpdate();
            return new OzGPC_Container(image);
        }

        private void _formBootup_OnModify(
            object sender,
            OzAjaxUpdateArgs_WithItem e)
        {
            updateConfiguration(e);
        }

        private void updateConfiguration(OzAjaxUpdateArgs_WithItem e)
        {
            // Changes are rejected while the cluster is started; the user only gets a warning in
            // the cluster log.
            if (OzClusterManager.Instance.IsStarted)
            {
                OzLogger.Log(
                    OzAppCluster.Instance.LogSource,
                    LogLevel.Warning,
                    "You have to stop the cluster to modify the cluster configuration!");
                return;
            }

            // The saved object is always the manager's ClusterIP, not the event's item; the boot
            // delay page edits ClusterIP.BootDelay, so saving its owner covers both pages.
            OzClusterIP clusterIp = OzClusterManager.Instance.ClusterIP;
            OzClusterIPManager.Instance.UpdateItem(clusterIp);
            OzLogger.Log(
                OzAppCluster.Instance.LogSource,
                LogLevel.Success,
                "Cluster configuration updated successfully!");
        }

        public override void Dispose()
        {
            // Checked before and again inside the lock, so concurrent or repeated Dispose calls
            // run the cleanup once.
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;
                if (_configForm is not null)
                {
                    _configForm.OnModify -= _formBootup_OnModify;
                    _configForm.Dispose();
                    _configForm = null;
                }
                base.Dispose();
            }
        }
    }
}
