/*
 * Test panel for an e-mail client, built on a form over a blank OzEmailMessageWithTo. When the
 * form is submitted, the To field is split into single addresses and the message is sent to each
 * one through the client. Every attempt is logged and its outcome is shown in a reusable result
 * dialog. Cancelling the form, or any message event from the dialog, empties the message and
 * replaces the form with a new one. Dispose releases the controls under a lock.
 */
using System;

namespace Ozeki
{
    internal class OzGPC_Email_Test : OzGPC_TestDevice
    {
        private readonly OzC_EmailClient _client;
        private OzEmailMessageWithTo _testData;
        private OzGPC_GForm _form;
        private OzGPC_List _resultList;
        private OzGPC_List _inputGroup;
        private OzGPC_Label _resultText;
        private OzGPC_Image _resultImage;
        private OzGPC_MessageBox _resultDialog;
        private OzGPC_Container _formContainer;
        /// <summary>
        /// The result dialog and its image and label are built once; each result only changes their
        /// text, color and image.
        /// </summary>
        public OzGPC_Email_Test(OzC_EmailClient client) : base(client)
        {
            _client = client;
            _resultImage = new OzGPC_Image()
            {
                CSS = { Box = { Width = "32px", Height = "32px" } },
            };
            _resultImage.CSSUpdate();
            _resultText = new OzGPC_Label()
            {
                CSS = { Text = { FontWeight = OzFontWeight.Bold } },
                FontSize = 20
            };
            _resultList = new OzGPC_List() { Orientation = OzListItemType.Horizontal };
            _resultList.Add(_resultImage);
            _resultList.Add(_resultText);
            _resultList.CSS.Box.AlignItems = BoxAlignItems.Center;
            _resultList.CSS.Box.JustifyContent = BoxJustifyContent.Center;
            _resultList.CSSUpdate();
            _resultDialog = new OzGPC_MessageBox(_resultList, "Test");
            _resultDialog.OnMessageArrived += OnMessageArrived;
            Add(_resultDialog);
        }
        protected override OzGPC CreateTestInputBox()
        {
            // The test message must exist before FormCreate, because the form is created over it.
            _testData = new OzEmailMessageWithTo();
            FormCreate();
            _inputGroup = new OzGPC_List { Orientation = OzListItemType.Vertical, ItemDistance = "0" };
            _formContainer = new OzGPC_Container(_form);
            _inputGroup.Add(_formContainer);
            _inputGroup.AddClass("InputList");
            return _inputGroup;
        }
        private void FormCreate()
        {
            var factory = new OzFormFactory();
            var style = new OzGForm_Style();
            style.RequiredProperties = new() { "To", "Subject", "Body", "Attachments" };
            _form = factory.Create(_testData, style);
            _form.OnModify += Form_OnModify;
            _form.OnCancel += Form_OnCancel;
            // The OK button is relabelled Send; the handlers attached here are detached again in
            // FormDispose.
            _form.Ok.Value = "Send";
            _form.CSS.Box.AlignItems = BoxAlignItems.Flex_Start;
            _form.CSSUpdate();
        }
        private void Form_OnCancel(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            EmailClear();
        }
        private void Form_OnModify(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            // Addresses are split on both commas and semicolons with empty parts dropped, then
            // trimmed, e.g. "a@x, b@y;;" gives "a@x" and "b@y". Each is passed to Send on its own,
            // and since the dialog is updated per address, it ends up showing the last result.
            foreach (var item in _testData.To.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var value = item.Trim();
                if (!string.IsNullOrEmpty(value))
                {
                    _client.M.LogSource.Log(LogLevel.Info, "Send started... sending e-mail to:" + value + ", subject:" + CyneTraStrings.Substring(_testData.Subject, 160));
                    if (_client.Send(_testData, value, out string errorMessage))
                    {
                        _client.M.LogSource.Log(LogLevel.Info, "Send result: success." + value);
                        ShowSuccess();
                        ShowSuccessDialog();
                    }
                    else
                    {
                        _client.M.LogSource.Log(LogLevel.Error, "Send result: fail.\n " + errorMessage);
                        ShowError(errorMessage);
                        ShowErrorDialog();
                    }
                }
            }
        }
        private void ShowSuccessDialog()
        {
            _resultText.Text = "Success!";
            _resultText.ColorStr = "#00bf14";
            _resultText.CSSUpdate();
            _resultImage.Src = "green_connected.svg";
            _resultDialog.ShowAndRefresh(this);
        }
        private void OnMessageArrived(object sender, OzMessageBoxArgs e)
        {
            EmailClear();
        }
        private void ShowErrorDialog()
        {
            _resultText.Text = "Failed!";
            _resultText.ColorStr = "#d42b00";
            _resultText.CSSUpdate();
            _resultImage.Src = "red_disconnected.svg";
            _resultDialog.Text = _resultList.GetHTML();
            _resultDialog.ShowAndRefresh(this);
        }
        private void EmailClear()
        {
            // Fields are reset on the existing message, then the form is rebuilt over it and put
            // into the container, whose refresh shows the new form in the page.
            _testData.Attachments.Clear();
            _testData.To = string.Empty;
            _testData.Subject = string.Empty;
            _testData.MessageText = string.Empty;
            FormDispose();
            FormCreate();
            _formContainer.Content = _form;
            _formContainer.Refresh();
        }
        private void FormDispose()
        {
            // Returns early when no form exists, so it can be called more than once; handlers are
            // removed before disposal so the old form holds no link back to this panel.
            if (_form == null) { return; }
            _form.OnModify -= Form_OnModify;
            _form.OnCancel -= Form_OnCancel;
            _form.Dispose();
            _form = null;
        }
        public override void Dispose()
        {
            // IsDisposed is checked before and again inside the lock, so when two calls race only
            // one runs the teardown; the dialog's handler is detached before the dialog is
            // disposed.
            if (IsDisposed) { return; }
            lock (SYNC)
            {
                if (IsDisposed) { return; }
                _inputGroup?.Dispose(); _inputGroup = null;
                FormDispose();
                _testData?.Dispose(); _testData = null;
                _resultText?.Dispose(); _resultText = null;
                if (_resultDialog != null)
                {
                    _resultDialog.OnMessageArrived -= OnMessageArrived;
                    _resultDialog.Dispose();
                    _resultDialog = null;
                }
                _resultImage?.Dispose(); _resultImage = null;
                _resultList?.Dispose(); _resultList = null;
                base.Dispose();
            }
        }
    }
}
