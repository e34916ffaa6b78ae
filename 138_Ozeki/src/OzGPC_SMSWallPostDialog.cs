/*
 * Wraps the message-posting form in an OK message box and adds that box to this list, so the form
 * shows as a dialog. Clicking the form's Send or Cancel button also closes the box, in addition to
 * the form's own handlers. On disposal, the dialog detaches its close handler from both buttons.
 * It then disposes the buttons and the form before disposing the base list.
 */
namespace Ozeki
{
    public class OzGPC_SMSWallPostDialog : OzGPC_List
    {
        public OzGPC_MessageBox AlertDialog { get; private set; }
        /// <summary>
        /// The form shown inside the message box; PostDispose nulls it once it has been disposed.
        /// </summary>
        private OzGPC_SendWallMessage _post;

        public OzGPC_SMSWallPostDialog()
        {
            CreatePostMessageToWallDialog();
        }

        private void CreatePostMessageToWallDialog()
        {
            _post = new OzGPC_SendWallMessage();
            _post.Message.AutoFocus = true;
            AlertDialog = new OzGPC_MessageBox(_post, "", OzMessageBoxType.Ok);
            // Close is hooked on both buttons, so the box also closes when a send is skipped for
            // empty text.
            _post.SendButton.JS.OnClick += MessageBox_Close;
            _post.CancelButton.JS.OnClick += MessageBox_Close;
            base.Add(AlertDialog);
        }

        private void MessageBox_Close(object sender, OzAjaxUpdateArgs e)
        {
            // Only AlertDialogDispose nulls AlertDialog; after that, a click does nothing here.
            if (AlertDialog == null)
            {
                return;
            }

            AlertDialog.Close();
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            // IsDisposed is checked again inside the lock, so two concurrent callers cannot both
            // run PostDispose.
            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                PostDispose();
                base.Dispose();
            }
        }

        private void PostDispose()
        {
            if (_post == null)
            {
                return;
            }

            // The buttons are disposed and nulled here, so the form's own Dispose later finds them
            // null and skips its button block.
            if (_post.SendButton != null)
            {
                if (_post.SendButton.JS != null)
                {
                    _post.SendButton.JS.OnClick -= MessageBox_Close;
                }
                _post.SendButton.Dispose();
                _post.SendButton = null;
            }

            if (_post.CancelButton != null)
            {
                if (_post.CancelButton.JS != null)
                {
                    _post.CancelButton.JS.OnClick -= MessageBox_Close;
                }
                _post.CancelButton.Dispose();
                _post.CancelButton = null;
            }

            _post.Dispose();
            _post = null;
        }

        private void AlertDialogDispose()
        {
            if (AlertDialog == null)
            {
                return;
            }

            AlertDialog.Dispose();
            AlertDialog = null;
        }
    }
}
