/*
 * Provides the shared form for SMS send tests. CreateTestInputBox builds a form bound to a new
 * OzSMSMessageWithTo, with a result area below it. On submit, the To field is split into
 * recipients and each one is passed to the overridable sendMessageToRecipient; afterwards the
 * recipient and text inputs are cleared. Rebuilding or disposing the form detaches its handlers
 * first.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public abstract class OzGPC_SMS_TestBase : OzGPC_TestDevice
    {
        /// <summary>
        /// Model bound to the form. It is replaced on every CreateTestInputBox call, and the submit
        /// handler reads it.
        /// </summary>
        protected OzSMSMessageWithTo TestData;

        OzGPC_GForm _form;
        OzGPC_Image _greenImg;
        OzGPC_Image _redImg;

        public OzGPC_SMS_TestBase(OzC client)
            : base(client)
        {
        }

        #region OzGPC_TestDevice implementation

        /// <summary>
        /// Each call starts from a new message with the default text. Any earlier form is disposed
        /// first so its submit and cancel handlers do not keep firing. The form and the result
        /// container are stacked vertically at full width.
        /// </summary>
        protected override OzGPC CreateTestInputBox()
        {
            TestData = new OzSMSMessageWithTo();
            TestData.MessageText = "Hello, This is a test message from Ozeki SMS Gateway. Please visit www.smsgateway.example for more information.";

            OzFormFactory factory = new OzFormFactory("");

            OzGForm_Style style = new OzGForm_Style();
            style.RequiredProperties = new List<string>() { "MessageText", "IncludeNewLineChars", "To", "From" };

            if (_form != null)
            {
                disposeForm();
            }
            _form = factory.Create(TestData, style);

            this.ResultContainer = new OzGPC_Container();
            this.ResultContainer.CSS.Box.MarginBottom = "18px";
            ResultContainer.CSSUpdate();

            _form.OnSubmit += Form_OnSubmit;
            _form.OnCancel += Form_OnCancel;
            _form.Ok.Value = "Send";

            CreateResultContainer();

            OzGPC_List list = new OzGPC_List();
            list.Orientation = OzListItemType.Vertical;
            list.AddItems(_form, this.ResultContainer);
            list.CSS.Box.Width = "100%";
            list.CSSUpdate();

            return list;
        }

        /// <summary>
        /// An empty To or an empty message text ends the submit silently. Recipients are split on
        /// commas and semicolons with empty entries dropped; for example, "+361,;+362" gives "+361"
        /// and "+362", which are sent one by one.
        /// </summary>
        void Form_OnSubmit(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            this.ClearResult();
            if (string.IsNullOrEmpty(TestData.To))
            {
                return;
            }

            if (string.IsNullOrEmpty(TestData.MessageText))
            {
                return;
            }

            string[] toString = TestData.To.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var to in toString)
            {
                sendMessageToRecipient(to, e);
            }

            ClearContent();
        }

        /// <summary>
        /// Does nothing in the base class; subclasses override it to send to a single recipient.
        /// </summary>
        protected virtual void sendMessageToRecipient(string to, OzAjaxUpdateArgs_WithItem e)
        {
        }

        void Form_OnCancel(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            this.ClearResult();
            ClearContent();
        }

        /// <summary>
        /// Expects the "To" input to be an OzGPC_PhoneNumberEditor and "MessageText" to be an
        /// OzGPC_SMSE_MessageText. Any other control type makes the "as" cast return null, and the
        /// next access throws. The phone box and flag image are reset and redrawn.
        /// </summary>
        void ClearContent()
        {
            OzGPC_PhoneNumberEditor to_control = (_form.InputLines["To"].Input) as OzGPC_PhoneNumberEditor;
            to_control.Model.PhoneBox.Value = string.Empty;
            to_control.Model.PhoneImage.Src = "Flags/phone.png";
            to_control.Refresh();

            OzGPC_SMSE_MessageText messageTextInput = (_form.InputLines["MessageText"].Input) as OzGPC_SMSE_MessageText;
            messageTextInput.MessageBox.Value = string.Empty;
            messageTextInput.MessageBox.Refresh();
        }

        void disposeForm()
        {
            if (_form != null)
            {
                _form.OnSubmit -= Form_OnSubmit;
                _form.OnCancel -= Form_OnCancel;
                _form.Dispose();
                _form = null;
            }
        }

        /// <summary>
        /// The double check under SYNC makes a repeated Dispose do nothing. The form and both
        /// images are released before base disposal.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }
                disposeForm();

                if (_greenImg != null)
                {
                    _greenImg.Dispose();
                    _greenImg = null;
                }

                if (_redImg != null)
                {
                    _redImg.Dispose();
                    _redImg = null;
                }

                base.Dispose();
            }
        }

        #endregion
    }
}
