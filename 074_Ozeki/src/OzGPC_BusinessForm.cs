using System;

namespace Ozeki
{
    public class OzGPC_BusinessForm : OzGPC_List
    {
        private OzManagedItem _businessEntity;
        public OzMessage Message;

        private OzGPC_GForm _form;

        public OzGPC_BusinessForm(OzManagedItem businessEntity)
        {
            _businessEntity = businessEntity;
            createForm();
        }

        private void createForm()
        {
            OzGForm_Style gFormStyle = new OzGForm_Style();
            gFormStyle.GroupBoxWidth = "100%";
            gFormStyle.ButtonType = OzButtonSet.None;
            gFormStyle.DisplayStyle = OzFormStyle.FullForm;
            // Builds a full-width full form with no buttons, so edits reach listeners only through
            // the OnModify event.
            OzFormFactory formFactory = new OzFormFactory("");
            _form = formFactory.Create(_businessEntity, gFormStyle);
            _form.OnModify += form_OnModify;
            Add(_form);
        }

        private void form_OnModify(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            CallOnDataAvailable(e);
        }

        public event EventHandler<OzAjaxUpdateArgs_WithItem> OnDataAvailable;

        public void CallOnDataAvailable(OzAjaxUpdateArgs_WithItem e)
        {
            OnDataAvailable.Raise(this, e);
        }
    }
}
