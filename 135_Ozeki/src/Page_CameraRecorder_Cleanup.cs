/*
 * Cleanup page showing a form built from the recorder's default configuration. When the form is
 * modified, the changed item is stored through the app's config manager, cleanup is reconfigured
 * from it and every browser gets an alert. Dispose unhooks the form event and disposes the form.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("Cleanup")]
    [OzA_Icon("Cleanup_TypeIcon.svg")]
    [OzA_Description("Configure your cleanup settings")]
    public class Page_CameraRecorder_Cleanup : OzGPC_Container
    {
        // Main Form instance.
        //
        private OzGPC_GForm _configForm;

        // Constructor, creates basic elements.
        //
        public Page_CameraRecorder_Cleanup()
        {
            Content = CreateConfigForm();
        }

        // Creates default configuration form.
        //
        private OzGPC CreateConfigForm()
        {
            // The container CSS is set before the null check, so it applies even when no form is
            // built.
            CSS.Box.Width = "100%";
            CSS.Box.Display = BoxDisplay.Flex;
            CSSUpdate();
            //-------------------------------
            OzConf_CameraRecorder config = OzAppCameraRecorder.Instance.GetDefaultConfig();
            if (config == null)
            {
                // With no default configuration, Content becomes null and _configForm stays null,
                // which Dispose allows for.
                return null;
            }
            var ff = new OzFormFactory("");
            var style = new OzGForm_Style();
            style.ButtonType = OzButtonSet.OkCancel;
            _configForm = ff.Create(config, style);
            _configForm.OnModify += _configForm_OnModify;
            return _configForm;
        }

        // Main Form OnModify event method.
        //
        private void _configForm_OnModify(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            // Items that are not OzConf_CameraRecorder are ignored.
            var instance = e.Item as OzConf_CameraRecorder;
            if (instance == null)
            {
                return;
            }
            var cm = OzAppCameraRecorder.Instance.GetConfigManager();
            // The item is stored first, and only then is cleanup reconfigured from it.
            cm.UpdateItem(instance);
            //
            OzAppCameraRecorder.Instance.ConfigureCleanup(instance);
            //
            AlertAllBrowsers("Configuration updated!");
        }

        // GPC destructor method.
        //
        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            lock (SYNC)
            {
                // The second check under the lock keeps concurrent Dispose calls from unhooking
                // and disposing the form twice.
                if (IsDisposed)
                {
                    return;
                }
                //
                if (_configForm != null)
                {
                    _configForm.OnModify -= _configForm_OnModify;
                    _configForm.Dispose();
                    _configForm = null;
                }
                base.Dispose();
            }
        }
    }
}
