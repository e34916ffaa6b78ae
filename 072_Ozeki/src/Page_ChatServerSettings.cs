/*
 * Shows an editable form for the P2P transport chat configuration and saves each change through
 * the configuration manager. The form is built once in the constructor from
 * OzFeatureP2PTransport.Config. When that config is null, a warning is logged and the page stays
 * empty; DisposeForm handles the missing form.
 */
using System.Linq.Expressions;
using System.Collections.Generic;
using System.IO;

namespace Ozeki
{
    public class Page_ChatServerSettings : OzGPC_List
    {
        private OzGPC_GForm _form;

        #region Constructor

        public Page_ChatServerSettings() : base()
        {
            this.Orientation = OzListItemType.Vertical;
            this.IsResponsive = true;

            this.CSS.Box.Width = "100%";
            this.CSS.Box.Padding = "10px";
            this.CSSUpdate();

            CreateConfigForm();
        }
        #endregion


        #region Create Form
        private void CreateConfigForm()
        {
            var formFactory = new OzFormFactory_DropMsgBox("Configuration", "Configuration completed");
            OzConf_Chat fooBar = OzFeatureP2PTransport.Config;

            if (fooBar == null)
            {
                OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Warning, "Could not load configuration");
                return;
            }
            _form = formFactory.Create(fooBar);

            _form.CSS.Box.Flex = "0";
            _form.CSSUpdate();

            _form.OnModify += Form_OnModify;
            Add<OzGPC_GForm>(_form);
        }


        /// <summary>
        /// Passes the current OzFeatureP2PTransport.Config object, not anything taken from the
        /// event, to OzConfigManager.
        /// </summary>
        private void Form_OnModify(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            OzConfigManager.Instance.UpdateItem(OzFeatureP2PTransport.Config);
        }

        /// <summary>
        /// IsDisposed is checked again inside the lock so two threads cannot both dispose the page.
        /// The modify handler is removed before the form itself is disposed.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;
                DisposeForm();
                base.Dispose();
            }
        }

        private void DisposeForm()
        {
            if (_form == null)
                return;

            _form.OnModify -= Form_OnModify;
            _form.Dispose();
            _form = null;
        }
        #endregion
    }
}
