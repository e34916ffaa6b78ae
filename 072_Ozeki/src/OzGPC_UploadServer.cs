/*
 * Configuration tab that shows the file exchange server's config as a form. It saves the config
 * through the config manager whenever the form reports a change. If the config is missing, a
 * warning is logged and nothing is added, which leaves _form null. DisposeForm returns early in
 * that case.
 */
namespace Ozeki
{
    public class OzGPC_UploadServer : OzGPC_List
    {
        private OzGPC_GForm _form;

        public override void Dispose()
        {
            if (IsDisposed) { return; }
            lock (SYNC)
            {
                if (IsDisposed) { return; }
                DisposeForm();
                base.Dispose();
            }
        }

        private void DisposeForm()
        {
            if (_form == null)
            {
                return;
            }

            // The modify handler is detached before the form is disposed.
            _form.OnModify -= Form_OnModify;
            _form.Dispose();
            _form = null;
        }

        public OzGPC_UploadServer()
        {
            Orientation = OzListItemType.Horizontal;
            IsResponsive = true;
            CSS.Box.Width = "100%";
            CSSUpdate();

            CreateServerTab();
        }

        private void CreateServerTab()
        {
            OzFormFactory_DropMsgBox factory_cde = new OzFormFactory_DropMsgBox("Configuration", "Configuration completed");
            OzConf fileExchangeConfig = OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig;
            if (fileExchangeConfig == null)
            {
                OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Warning, "Could not load file exchange config");
                return;
            }
            
            _form = factory_cde.Create(fileExchangeConfig);

            // Flex 0 keeps the form at its own size inside the horizontal list.
            _form.CSS.Box.Flex = "0";
            _form.CSSUpdate();

            _form.OnModify += Form_OnModify;
            Add(_form);
        }

        private void Form_OnModify(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            // Saves the config read again from the feature instance. The form was created from the
            // object that this same property returned.
            OzConfigManager.Instance.UpdateItem(OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig);
        }
    }
}
