/*
 * Wraps an item's admin configuration form in a list component, showing the exception message as a
 * label when the form cannot be built. The form is kept in the public Form field so that disposal
 * can release it. Building a new form first disposes any previous one, so at most one form is held
 * at a time.
 */
using System;

namespace Ozeki
{
    public class OzGPC_ConfigForm : OzGPC_List
    {
        public OzGPC_GForm Form;

        public OzGPC_ConfigForm(OzManagedItemWithName item) : base()
        {
            OzGPC gpc;
            try
            {
                gpc = GetConfigGPC(item);
            }
            catch (Exception ex)
            {
                gpc = new OzGPC_Label(ex.Message);
            }

            Add(gpc);
        }

        private OzGPC GetConfigGPC(OzManagedItemWithName Item,
            String popupMessageOnOK = "Configuration successfully updated!",
            String jumpToUrlOnOK = "",
            String jumpToUrlOnCancel = "")
        {
            FormDispose();

            Form = OzGFormAdmin.Admin(Item, popupMessageOnOK, jumpToUrlOnOK, jumpToUrlOnCancel);

            return Form;
        }

        /// <summary>
        /// The IsDisposed check is repeated inside the lock so that two concurrent callers cannot
        /// both reach FormDispose.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                FormDispose();
            }
        }

        /// <summary>
        /// Clearing Form after disposing it makes repeated calls harmless, because a second call
        /// returns early on null.
        /// </summary>
        private void FormDispose()
        {
            if (Form == null)
                return;

            Form.Dispose();
            Form = null;
        }
    }
}
