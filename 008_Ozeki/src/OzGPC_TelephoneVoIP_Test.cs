/*
 * Builds the test panel for a VoIP telephone connection. A form over fresh test data asks for a
 * phone number and a text to speech audio, and submitting it sends that audio as a message to the
 * number through this telephone. The form sits inside a vertical list handed back to the base test
 * device, and Dispose releases the data, list and form under a lock.
 */
using Ozeki.Voip;

namespace Ozeki
{
    public class OzGPC_TelephoneVoIP_Test : OzGPC_TestDevice
    {
        private OzC_TelephoneVoIP _telephone;
        private OzekiTelephone_TestData _testData;
        private OzGPC_List _inputList;
        private OzGPC_GForm form;

        public OzGPC_TelephoneVoIP_Test(OzC_TelephoneVoIP telephone) : base(telephone)
        {
            _telephone = telephone;
        }

        protected override OzGPC CreateTestInputBox()
        {
            _testData = new OzekiTelephone_TestData();

            OzFormFactory factory = new OzFormFactory("");
            form = factory.Create(_testData, setupStyle(), null);
            setupForm();
            // Subscribed here and removed in Dispose before the form is released, so the handler
            // does not outlive the panel.
            form.OnSubmit += Form_OnSubmit;

            _inputList = new OzGPC_List { Orientation = OzListItemType.Vertical };
            _inputList.Add<OzGPC_GForm>(form);
            _inputList.Class += " InputList";

            return _inputList;
        }

        private void Form_OnSubmit(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            // Wraps the audio file path from the form into a message addressed to the entered
            // number. ToConnection is then set to this telephone's ID so the message targets this
            // connection.
            OzMessage message = new OzAudioFile { AbsolutePath = _testData.AudioToPlay.AbsolutePath }.ToMessage(_testData.NumberToCall);
            message.ToConnection = _telephone.ID;

            OzAppControlPanel.Instance.Msg.Out(message);
            OzLogger.Log(_telephone.M.LogSource, LogLevel.Info, _testData.NumberToCall + " Test started...");
        }

        private void setupForm()
        {
            form.CSS.Box.AlignItems = BoxAlignItems.Flex_End;        // Align Items
            form.CSSUpdate();

            form.Ok.Value = "Start test call";
            form.Ok.CSS.Box.Width = "150px";        // Button Width
            form.Ok.CSSUpdate();
        }

        private OzGForm_Style setupStyle()
        {
            OzGForm_Style style = new OzGForm_Style();
            style.ButtonType = OzButtonSet.None;
            // These names match the Audio and Number form names on OzekiTelephone_TestData, making
            // both fields required.
            style.RequiredProperties = new System.Collections.Generic.List<string>();
            style.RequiredProperties.Add("Audio");
            style.RequiredProperties.Add("Number");            

            return style;
        }

        public override void Dispose()
        {
            // Checked once without the lock and again inside it, so concurrent calls dispose the
            // parts only once.
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                if (_testData != null)
                {
                    _testData.Dispose();
                    _testData = null;
                }

                if (_inputList != null)
                {
                    _inputList.Dispose();
                    _inputList = null;
                }
                
                if (form != null)
                {
                    form.OnSubmit -= Form_OnSubmit;
                    form.Dispose();
                    form = null;
                }

                base.Dispose();
            }
        }
    }
}
