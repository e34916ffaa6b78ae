/*
 * Voice quick-send page that first shows an audio file type selector in a container. Once a type
 * is picked, the selector is replaced by a form for a new OzVoIPQuickStart that holds a fresh
 * instance of that audio type. The form's back button brings the selector back and refreshes the
 * page. Each swap disposes whatever the container held, so only the selector or the form is
 * present at a time. InitForm is overridden to do nothing; the form is built only after a type is
 * chosen.
 */
using System;
using Ozeki;
using Ozeki.Core.General;
using Ozeki.Libs.HTML;
using Ozeki.Web;
using Ozeki.Web.BuildInPages;

namespace Ozeki
{
    public class Page_QuickSend_VoIP : Page_QuickSend_Content<OzVoIPQuickStart, OzAudioFile>
    {
        /// <summary>
        /// The live selector; it is null while the form is shown.
        /// </summary>
        private OzGPC_EntityTypeSelector_AudioFile typeSelector = null;
        private OzGPC_Container container = null;

        public Page_QuickSend_VoIP()
        {
            RequiredProperties.Add("AudioFile");

            container = new OzGPC_Container();
            this.Add(container);

            // false skips Refresh, since the page is still being constructed.
            InitTypeSelector(false);
        }

        private void InitTypeSelector(bool isRefresh)
        {
            // Clears the old selector and its handler, and disposes any form in the container,
            // before a new selector is made.
            EntityTypeSelectorDispose();
            ContainerContentDispose();

            typeSelector = new OzGPC_EntityTypeSelector_AudioFile();
            typeSelector.OnTypeSelected += new EventHandler<OzTypeArgs>(TypeSelector_OnTypeSelected);
            container.Content = typeSelector;

            if (isRefresh)
                Refresh();
        }

        protected override void InitForm()
        {
        }

        private void TypeSelector_OnTypeSelected(object sender, OzTypeArgs e)
        {
            // The selector is unhooked and disposed first so it cannot fire again.
            EntityTypeSelectorDispose();

            Type type = e.T;
            this.Content = new OzVoIPQuickStart();
            // Activator needs a public parameterless constructor on the chosen type and throws if
            // there is none.
            this.Content.Content = (OzAudioFile)Activator.CreateInstance(type);

            this.Content.Content.M.SetItemManager(OzContentManager.Instance);

            OzFormFactory fact = new OzFormFactory("");
            OzGForm_Style formStyle = new OzGForm_Style();
            formStyle.ButtonType = OzButtonSet.None;
            formStyle.IsDescriptionEnabled = false;
            formStyle.IsTabcontrolEnabled = false;
            // The form shares this page's list, including the "AudioFile" entry added in the
            // constructor.
            formStyle.RequiredProperties = RequiredProperties;

            Form = fact.Create(Content, formStyle, null);
            Form.OnModify += FormOnModify;
            Form.CreateBackButton(typeof(OzAudioFile));
            Form.Back.JS.OnClick += Back_OnClick;

            ContainerContentDispose();
            container.Content = Form;
            // Only the container is redrawn, not the whole page.
            container.Refresh();
        }

        private void Back_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // true triggers a page refresh so the new selector is displayed.
            InitTypeSelector(true);
        }

        private void EntityTypeSelectorDispose()
        {
            if (this.typeSelector == null)
                return;
            typeSelector.OnTypeSelected -= TypeSelector_OnTypeSelected;
            typeSelector.Dispose();
            typeSelector = null;
        }

        private void ContainerContentDispose()
        {
            if (this.container.Content == null)
                return;

            this.container.Content.Dispose();
            this.container.Content = null;
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                // The back handler is removed and the form disposed only when a form with a back
                // button exists, that is, after a type was chosen.
                if (Form != null && Form.Back != null)
                {
                    Form.Back.JS.OnClick -= Back_OnClick;
                    Form.Dispose();
                }

                EntityTypeSelectorDispose();
                ContainerContentDispose();

                base.Dispose();
            }
        }
    }
}
