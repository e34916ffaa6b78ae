/*
 * Email code view. The input step asks the user to type the address they registered, showing the
 * provider's hint. Send requests a code for that address and moves to the code step on success. A
 * Resend link requests a new code using the current input value and confirms where it went. Verify
 * sends the challenge id, the typed code and the remember-device choice through the shared
 * authentication request.
 */
namespace Ozeki
{
    public class OzGPC_TwoFactorProviderItem_Email : OzGPC_TwoFactorProviderItem_Base
    {
        /// <summary>
        /// Used both as the link's caption and as its client action value.
        /// </summary>
        private const string ClientActionResend = "Resend";

        /// <summary>
        /// Set only after the base constructor has built the steps, so the overridden properties
        /// and CreateResendButton must not use it.
        /// </summary>
        private readonly OzAuthenticationResult _authResult;
        private OzTwoFactorChallenge? _challenge;

        protected override string TitleText => "Get a verification code";
        protected override string DescriptionText => "Confirm the email address you provided during 2FA setup: " + Provider.Hint;
        protected override string InputPlaceholder => "Enter email address";
        protected override string PrimaryButtonText => "Send";
        protected override string CodeTitleText => "Check your inbox";
        protected override string CodeDescriptionText => $"A text message with a 6-digit verification code was just sent to " + Provider.Hint;

        public OzGPC_TwoFactorProviderItem_Email(OzAuthenticationResult authResult, OzTwoFactorProviderInfo provider) : base(provider)
        {
            _authResult = authResult;
            _challenge = authResult.TwoFactorChallange;
        }

        /// <summary>
        /// Stays on the input step when the challenge request fails, leaving the error message
        /// visible there.
        /// </summary>
        protected override void OnPrimaryButtonClick()
        {
            if (!GenerateChallenge(Input.Value, false))
            {
                return;
            }

            ShowCodeStep();
        }

        protected override void OnVerifyButtonClick()
        {
            Verify(CodeInput.Value);
        }

        /// <summary>
        /// MarginRight auto pushes the link to the left of the button row. preventDefault stops the
        /// browser from following the hyperlink after the client action is sent.
        /// </summary>
        protected override OzGPC? CreateResendButton()
        {
            var button = new OzGPC_Hyperlink(ClientActionResend);
            button.CSS.Box.MarginRight = "auto";

            button.CSSUpdate();
            button.JS.InitScript(OzScriptType.OnClick, null);
            button.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{ID}', 'ca={ClientActionResend}'); event.preventDefault();");

            return button;
        }

        /// <summary>
        /// Overwrites the send-code request and clears any verify request before authenticating. On
        /// failure the red message goes to both info lines, since either step may be visible. With
        /// showInfo true, as on resend, both lines say the code was sent to the hint; with false
        /// they are cleared.
        /// </summary>
        private bool GenerateChallenge(string target, bool showInfo)
        {
            OzAuthenticationRequest authRequest = _authResult.Request!;
            authRequest.TwoFactorSendCodeRequest = new OzTwoFactorSendCodeRequest()
            {
                ProviderType = Provider.ProviderType,
                Target = target
            };
            authRequest.TwoFactorVerifyCodeRequest = null;

            OzAuthenticationResult res = _authResult.Provider!.Authenticate(authRequest);
            _challenge = res.TwoFactorChallange;

            if (_challenge == null)
            {
                ShowInputInfo("Challenge generation failed. " + res.ErrorMessage, true);
                ShowCodeInfo("Challenge generation failed. " + res.ErrorMessage, true);
                return false;
            }

            if (showInfo)
            {
                ShowInputInfo("Verification code sent to " + Provider.Hint + ".");
                ShowCodeInfo("Verification code sent to " + Provider.Hint + ".");
            }
            else
            {
                ClearInputInfo();
                ClearCodeInfo();
            }

            return true;
        }

        /// <summary>
        /// Same flow as the authenticator view: a non-success status shows the provider's message
        /// or a fallback in red on the code step.
        /// </summary>
        private void Verify(string code)
        {
            OzAuthenticationRequest authRequest = _authResult.Request!;
            authRequest.TwoFactorVerifyCodeRequest = new OzTwoFactorVerifyCodeRequest()
            {
                ChallangeId = _challenge?.ChallengeId,
                Code = code,
                RememberDevice = IsRememberDeviceChecked
            };

            OzAuthenticationResult res = _authResult.Provider!.Authenticate(authRequest);
            if (res.Status != OzAuthenticationStatus.UserSuccessfullyLoggedIn)
            {
                ShowCodeInfo(res.ErrorMessage ?? "Invalid verification code. Please try again.", true);
                return;
            }
        }

        /// <summary>
        /// Resend is handled here, and the request then passes to the base handler for the shared
        /// actions.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (request.TryGetParam("ca", out var ca) && ca == ClientActionResend)
            {
                string target = Input.Value;
                GenerateChallenge(target, true);
            }

            base.OnClientActionReceived(request);
        }
    }
}
