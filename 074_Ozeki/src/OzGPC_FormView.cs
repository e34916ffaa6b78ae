/*
 * Shows a live rendering of a user-defined form. On construction, and whenever the form or one of
 * its items is updated or added, it disposes the previous generated content and asks the form to
 * build its runtime type. It then creates an instance, copies the stored values into it and places
 * the generated insert form inside an inner container. If the type cannot be built, a label
 * carrying the error message is shown instead. Dispose unsubscribes from the form's events before
 * releasing the container.
 */
using System;

namespace Ozeki
{
    public class OzGPC_FormView : OzGPC_List
    {
        private OzGPC_Button _buttonRefresh;
        private OzGPC_Container _container;
        private OzUserForm _form;

        /// <summary>
        /// The form's events are subscribed before the first build, so any later edit to the form
        /// or its item list triggers buildForm again.
        /// </summary>
        public OzGPC_FormView(OzUserForm form)
        {
            _form = form;

            _form.OnUpdated += _form_OnUpdated;
            _form.FormItems.OnItemUpdated += FormItems_OnItemUpdated;
            _form.FormItems.OnItemAdded += FormItems_OnItemAdded;

            CSS.Box.Width = "100%";
            CSS.Box.Height = "100%";
            CSSUpdate();

            Orientation = OzListItemType.Undefined;
            // createContainer must run before buildForm, because buildForm reads and replaces
            // _container.Content.
            createContainer();
            buildForm();
        }

        private void _form_OnUpdated(object sender, OzArgsItemUpdate e)
        {
            buildForm();
        }

        private void FormItems_OnItemAdded(object sender, OzEventArgs<OzUserFormItem> e)
        {
            buildForm();
        }

        private void FormItems_OnItemUpdated(object sender, OzEventArgs<OzUserFormItem> e)
        {
            buildForm();
        }

        private void createButtonRefresh()
        {
            _buttonRefresh = new OzGPC_Button("Refresh");
            _buttonRefresh.JS.OnClick += buttonRefresh_OnClick;

            Add(_buttonRefresh);
        }

        private void buttonRefresh_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            buildForm();
        }

        private void disposeButton()
        {
            if(_buttonRefresh == null)
            {
                return;
            }

            _buttonRefresh.JS.OnClick += buttonRefresh_OnClick;
            _buttonRefresh.Dispose();
            _buttonRefresh = null;
            Add(_buttonRefresh);
        }

        private void createContainer()
        {
            _container = new OzGPC_Container();
            Add(_container);
        }

        /// <summary>
        /// Releases only the generated form inside the container and keeps the container itself, so
        /// buildForm can reuse it for the next rendering.
        /// </summary>
        private void disposeContent()
        {
            if(_container.Content == null)
            {
                return;
            }

            _container.Content.Dispose();
            _container.Content = null;
        }

        private void disposeContainer()
        {
            disposeContent();
            _container.Dispose();
            _container = null;
        }

        /// <summary>
        /// Handlers are removed first, so form events arriving later do not call buildForm after
        /// disposeContainer has set _container to null.
        /// </summary>
        public override void Dispose()
        {
            _form.OnUpdated -= _form_OnUpdated;
            _form.FormItems.OnItemUpdated -= FormItems_OnItemUpdated;
            _form.FormItems.OnItemAdded -= FormItems_OnItemAdded;
            disposeButton();
            disposeContainer();
            base.Dispose();
        }
        /// <summary>
        /// The old content is disposed before the new one is created. Refresh is called after the
        /// content is replaced so the container shows the rebuilt form.
        /// </summary>
        private void buildForm()
        {
            disposeContent();
            OzGPC gpc = createFormGpc();
            _container.Content = gpc;
            _container.Refresh();
        }

        /// <summary>
        /// If BuildType fails, the label shows the exception message from the type build. Otherwise
        /// the built type gets its default constructor called and SetValues fills in each item's
        /// stored value.
        /// </summary>
        private OzGPC createFormGpc()
        {
            Type t;
            string errorMessage;

            if(!_form.BuildType(out t, out errorMessage))
            {
                return new OzGPC_Label(errorMessage);
            }

            object obj = Activator.CreateInstance(t);
            _form.SetValues(obj);
            return createForm(t, obj);
        }

        /// <summary>
        /// Any exception from the form provider is caught and null is returned, which leaves the
        /// container with no content.
        /// </summary>
        private OzGPC createForm(Type t, object obj)
        {
            try
            {
                OzGFormProviderNonGeneric formProvider = new OzGWF_FormProvider4GeneratedFormMultiType(t);
                return formProvider.GetFormForInsertWithObject(obj);
            }
            catch
            {
                return null;
            }
        }
    }
}
