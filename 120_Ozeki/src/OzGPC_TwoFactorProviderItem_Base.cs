/*
 * Common base for provider views, with two steps. The input step has a title, description, input
 * box, info line, and "Try another way" plus primary buttons. The code step has a title,
 * description, code box, info line, remember-device checkbox, optional resend control, and "Try
 * another way" plus Verify buttons. Subclasses supply the texts and button handlers; the
 * constructor builds both steps once and shows one, and ShowInputStep/ShowCodeStep swap between
 * them. Client actions are routed by their "ca" value to the matching handler or to
 * OnTryAnotherWay.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Ozeki
{
    public abstract class OzGPC_TwoFactorProviderItem_Base : OzGPC_List
    {
        /// <summary>
        /// Action values written into the button click scripts and matched in
        /// OnClientActionReceived.
        /// </summary>
        private const string ClientActionTryAnotherWay = "TryAnotherWay";
        private const string ClientActionPrimaryButtonClick = "OnPrimaryButtonClick";
        private const string ClientActionVerifyButtonClick = "OnVerifyButtonClick";

        /// <summary>
        /// Set first in the constructor, so overridden text properties may read it while the steps
        /// are built.
        /// </summary>
        protected readonly OzTwoFactorProviderInfo Provider;

        /// <summary>
        /// Both steps are built once and kept, so switching steps re-adds the same control
        /// instances instead of recreating them.
        /// </summary>
        private OzGPC? _inputStep;
        private OzGPC? _codeStep;
        private OzGPC_HtmlRaw? _inputErrorRaw;
        private OzGPC_HtmlRaw? _codeErrorRaw;
        private OzGPC_CheckBox? _rememberDeviceCheckbox;

        public OzGPC_TextBox? Input { get; protected set; }
        public OzGPC_TextBox? CodeInput { get; protected set; }

        /// <summary>
        /// These are read from the base constructor, before a subclass constructor body runs, so
        /// overrides must not depend on fields that the subclass constructor sets.
        /// </summary>
        protected abstract string TitleText { get; }
        protected abstract string DescriptionText { get; }
        protected abstract string InputPlaceholder { get; }
        protected abstract string PrimaryButtonText { get; }
        protected abstract string CodeTitleText { get; }
        protected abstract string CodeDescriptionText { get; }

        public Action? OnTryAnotherWay { get; set; }

        protected abstract void OnPrimaryButtonClick();
        protected abstract void OnVerifyButtonClick();

        /// <summary>
        /// Chooses the step shown first; read in the constructor.
        /// </summary>
        protected virtual bool StartAtCodeStep => false;

        /// <summary>
        /// False once the checkbox has been disposed.
        /// </summary>
        protected bool IsRememberDeviceChecked => _rememberDeviceCheckbox?.Checked ?? false;

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> elements = base.HeadElements();
            elements.Add(new OzHtmlHead_CSS("TwoFactorProviderItem.css"));
            return elements;
        }


        /// <summary>
        /// The inputs, info lines and checkbox must exist before CreateInputStep and
        /// CreateCodeStep, which add them into the step layouts.
        /// </summary>
        protected OzGPC_TwoFactorProviderItem_Base(OzTwoFactorProviderInfo provider)
        {
            Provider = provider;
            Input = CreateInputBox(InputPlaceholder);
            CodeInput = CreateInputBox("6-digit code");
            _inputErrorRaw = new OzGPC_HtmlRaw(string.Empty);
            _codeErrorRaw = new OzGPC_HtmlRaw(string.Empty);
            _rememberDeviceCheckbox = new OzGPC_CheckBox(true);

            _inputStep = CreateInputStep();
            _codeStep = CreateCodeStep();

            if (StartAtCodeStep)
            {
                ShowCodeStep();
            }
            else
            {
                ShowInputStep();
            }
        }

        /// <summary>
        /// Replaces the current child with the input step and re-renders.
        /// </summary>
        protected void ShowInputStep()
        {
            Clear(false);
            Add(_inputStep);
            Refresh();
        }

        protected void ShowCodeStep()
        {
            Clear(false);
            Add(_codeStep);
            Refresh();
        }

        public void ShowInputInfo(string message, bool isError = false)
        {
            ShowInfo(_inputErrorRaw, message, isError);
        }

        public void ShowCodeInfo(string message, bool isError = false)
        {
            ShowInfo(_codeErrorRaw, message, isError);
        }

        public void ClearInputInfo()
        {
            ShowInfo(_inputErrorRaw, string.Empty);
        }

        public void ClearCodeInfo()
        {
            ShowInfo(_codeErrorRaw, string.Empty);
        }

        /// <summary>
        /// An empty message clears the line. Otherwise the message is HTML-encoded and wrapped in a
        /// span, coloured red when isError; for example "bad &lt;code&gt;" becomes "bad
        /// &amp;lt;code&amp;gt;". Both the info line and the whole item are refreshed so the change
        /// reaches the page.
        /// </summary>
        private void ShowInfo(OzGPC_HtmlRaw? target, string message, bool isError = false)
        {
            if (string.IsNullOrEmpty(message))
            {
                target!.Html = string.Empty;
            }
            else
            {
                string encoded = WebUtility.HtmlEncode(message);
                string color = isError ? "color:red;" : string.Empty;
                target!.Html = $"<span style=\"margin:0.25rem 0 0.5rem 0;{color}\">{encoded}</span>";
            }

            target.Refresh();
            Refresh();
        }

        /// <summary>
        /// Layout order defines the page: title, description, input box, info line, then buttons.
        /// </summary>
        private OzGPC CreateInputStep()
        {
            OzGPC_List wrapper = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                Class = "tfpi-wrapper"
            };

            wrapper.Add(CreateLabel("tfpi-title", TitleText));
            wrapper.Add(CreateLabel("tfpi-description", DescriptionText));
            wrapper.Add(Input);
            wrapper.Add(_inputErrorRaw);
            wrapper.Add(CreateInputButtonRow());

            return wrapper;
        }

        /// <summary>
        /// Both buttons post client actions to this item's ID; the primary button's caption comes
        /// from the subclass.
        /// </summary>
        private OzGPC CreateInputButtonRow()
        {
            OzGPC_List buttonRow = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                Class = "tfpi-buttons"
            };

            OzGPC_Button tryAnotherButton = new OzGPC_Button("Try another way");
            tryAnotherButton.Class = "OzGrayControlButton OzControlButton";
            tryAnotherButton.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{ID}', 'ca={ClientActionTryAnotherWay}');");

            OzGPC_Button primaryButton = new OzGPC_Button(PrimaryButtonText);
            primaryButton.Class = "OzBlueControlButton OzControlButton";
            primaryButton.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{ID}', 'ca={ClientActionPrimaryButtonClick}');");

            buttonRow.Add(tryAnotherButton);
            buttonRow.Add(primaryButton);

            return buttonRow;
        }

        private OzGPC CreateCodeStep()
        {
            OzGPC_List wrapper = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                Class = "tfpi-wrapper"
            };

            wrapper.Add(CreateLabel("tfpi-title", CodeTitleText));
            wrapper.Add(CreateLabel("tfpi-description", CodeDescriptionText));
            wrapper.Add(CodeInput);
            wrapper.Add(_codeErrorRaw);
            wrapper.Add(CreateRememberDeviceRow());
            wrapper.Add(CreateCodeButtonRow());

            return wrapper;
        }

        /// <summary>
        /// Any resend control from a subclass comes first, before "Try another way" and Verify.
        /// </summary>
        private OzGPC CreateCodeButtonRow()
        {
            OzGPC_List buttonRow = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                Class = "tfpi-buttons"
            };

            OzGPC_Button tryAnotherButton = new OzGPC_Button("Try another way");
            tryAnotherButton.Class = "OzGrayControlButton OzControlButton";
            tryAnotherButton.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{ID}', 'ca={ClientActionTryAnotherWay}');");

            OzGPC_Button primaryButton = new OzGPC_Button("Verify");
            primaryButton.Class = "OzBlueControlButton OzControlButton";
            primaryButton.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{ID}', 'ca={ClientActionVerifyButtonClick}');");

            buttonRow.Add(CreateResendButton());
            buttonRow.Add(tryAnotherButton);
            buttonRow.Add(primaryButton);

            return buttonRow;
        }

        /// <summary>
        /// No resend control by default; subclasses that can resend a code override this. It is
        /// called from the constructor.
        /// </summary>
        protected virtual OzGPC? CreateResendButton()
        {
            return null;
        }

        /// <summary>
        /// The label's for attribute targets the checkbox ID plus "_check", so clicking the text
        /// toggles the box when the checkbox renders its input with that id.
        /// </summary>
        private OzGPC CreateRememberDeviceRow()
        {
            OzGPC_List rememberRow = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                Class = "tfpi-remember-device"
            };

            var rememberDeviceLabel = new OzGPC_HtmlRaw("<label for=\"" +
                _rememberDeviceCheckbox!.ID + "_check\" class=\"tfpi-remember-device-label\">Don't ask again on this device</label>");
            rememberRow.Add(_rememberDeviceCheckbox);
            rememberRow.Add(rememberDeviceLabel);

            return rememberRow;
        }

        /// <summary>
        /// The matching info line is cleared before each handler runs, so an old message disappears
        /// unless the handler shows a new one. Subclasses check their own actions before calling
        /// this, and every request still reaches the base list.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (request.TryGetParam("ca", out var ca))
            {
                switch (ca)
                {
                    case ClientActionPrimaryButtonClick:
                        ClearInputInfo();
                        OnPrimaryButtonClick();
                        break;
                    case ClientActionVerifyButtonClick:
                        ClearCodeInfo();
                        OnVerifyButtonClick();
                        break;
                    case ClientActionTryAnotherWay:
                        OnTryAnotherWay?.Invoke();
                        break;
                }
            }

            base.OnClientActionReceived(request);
        }


        /// <summary>
        /// Shared styling for both text boxes: full width, 30px tall, 16px text.
        /// </summary>
        private OzGPC_TextBox CreateInputBox(string placeholder)
        {
            OzGPC_TextBox result = new OzGPC_TextBox();
            result.CSS.Box.Height = "30px";
            result.CSS.Box.PaddingLeft = "5px";
            result.CSS.Box.PaddingRight = "5px";
            result.CSS.Text.FontSize = "16px";
            result.CSS.Box.Width = "100%";
            result.CSSUpdate();

            result.Placeholder = placeholder;

            return result;
        }

        /// <summary>
        /// The text is inserted into the span unencoded.
        /// </summary>
        private OzGPC CreateLabel(string cssClass, string text)
        {
            return new OzGPC_HtmlRaw($"<span class=\"{cssClass}\">{text}</span>");
        }

        /// <summary>
        /// Disposal is checked before and inside the lock so concurrent calls dispose the controls
        /// only once. Each control is nulled after disposal, which makes IsRememberDeviceChecked
        /// return false afterwards.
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

                Input?.Dispose();
                Input = null;
                CodeInput?.Dispose();
                CodeInput = null;
                _rememberDeviceCheckbox?.Dispose();
                _rememberDeviceCheckbox = null;
                _inputErrorRaw?.Dispose();
                _inputErrorRaw = null;
                _codeErrorRaw?.Dispose();
                _codeErrorRaw = null;
                _inputStep?.Dispose();
                _inputStep = null;
                _codeStep?.Dispose();
                _codeStep = null;

                base.Dispose();
            }
        }
    }
}
