/*
 * Code-entry view for authenticator-app providers: it opens directly on the code step, so the
 * input-step texts are left empty. It takes an existing challenge from the authentication result.
 * If there is none, it asks the authentication provider for one the first time it is indexed.
 * Verify then sends the challenge id, the typed code and the remember-device choice through the
 * same shared request object.
 */
namespace Ozeki
{
    public class OzGPC_TwoFactorProviderItem_Authenticator : OzGPC_TwoFactorProviderItem_Base
    {
        private readonly OzAuthenticationResult _authResult;
        private OzTwoFactorChallenge? _challenge;

        /// <summary>
        /// Skips the input step entirely; the constructor of the base class reads this before this
        /// class's constructor body runs.
        /// </summary>
        protected override bool StartAtCodeStep => true;
        protected override string TitleText => string.Empty;
        protected override string DescriptionText => string.Empty;
        protected override string InputPlaceholder => string.Empty;
        protected override string PrimaryButtonText => string.Empty;
        protected override string CodeTitleText => "Enter your verification code";
        protected override string CodeDescriptionText => $"Open your authenticator app and enter the 6-digit code shown for this account.";

        public OzGPC_TwoFactorProviderItem_Authenticator(OzAuthenticationResult authResult, OzTwoFactorProviderInfo provider) : base(provider)
        {
            _authResult = authResult;
            _challenge = authResult.TwoFactorChallange;
        }

        /// <summary>
        /// Nothing to do, because the input step with its primary button is never shown.
        /// </summary>
        protected override void OnPrimaryButtonClick()
        {
        }

        protected override void OnVerifyButtonClick()
        {
            Verify(CodeInput.Value);
        }

        /// <summary>
        /// Writes the verify request onto the shared authentication request and authenticates
        /// again. On any status other than a successful login, it shows the provider's error
        /// message (or a fallback) in red on the code step.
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
        /// Requests a challenge lazily on the first index only when none came with the
        /// authentication result.
        /// </summary>
        protected override void IndexOnce(OzHttpRequestParams r)
        {
            if (_challenge == null)
            {
                GenerateChallenge();
            }

            base.IndexOnce(r);
        }

        /// <summary>
        /// Sets a send-code request for this provider type and clears any verify request, so the
        /// call asks only for a new challenge. On failure it shows a red message on the code step
        /// and returns false.
        /// </summary>
        private bool GenerateChallenge()
        {
            OzAuthenticationRequest authRequest = _authResult.Request!;
            authRequest.TwoFactorSendCodeRequest = new OzTwoFactorSendCodeRequest()
            {
                ProviderType = Provider.ProviderType
            };
            authRequest.TwoFactorVerifyCodeRequest = null;

            OzAuthenticationResult res = _authResult.Provider!.Authenticate(authRequest);
            _challenge = res.TwoFactorChallange;

            if (_challenge == null)
            {
                ShowCodeInfo("Challenge generation failed. " + res.ErrorMessage, true);
                return false;
            }

            return true;
        }
    }
}
