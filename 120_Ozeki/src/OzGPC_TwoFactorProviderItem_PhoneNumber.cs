/*
 * Drives the phone-number step of two-factor login. The user confirms a phone number, Send asks
 * the authentication provider for a challenge, and the code step submits the received code against
 * that challenge. Both calls reuse and change the same request object taken from the initial
 * authentication result, while _challenge carries the challenge from send to verify. A Resend link
 * posts a client action back to this component, which regenerates the challenge for the number
 * still in the input.
 */
using System;
using Ozeki.Libs.Rest;

namespace Ozeki
{
	public class OzGPC_TwoFactorProviderItem_PhoneNumber : OzGPC_TwoFactorProviderItem_Base
	{
		/// <summary>
		/// Serves both as the link text and as the "ca" value matched when the client action comes
		/// back.
		/// </summary>
		private const string ClientActionResend = "Resend";
		private readonly OzAuthenticationResult _authResult;
		private OzTwoFactorChallenge? _challenge;

		protected override string TitleText => "Get a verification code";
		protected override string DescriptionText => "Confirm the phone number you provided during 2FA setup: " + Provider.Hint;
		protected override string InputPlaceholder => "Enter phone number";
		protected override string PrimaryButtonText => "Send";

		protected override string CodeTitleText => "Enter a verification code";
		protected override string CodeDescriptionText => "A text message with a 6-digit verification code was just sent to " + Provider.Hint;

		public OzGPC_TwoFactorProviderItem_PhoneNumber(OzAuthenticationResult authResult, OzTwoFactorProviderInfo provider) : base(provider)
		{
			this._authResult = authResult;
			// Seeded from the first result, so Verify has a challenge even if Send is never
			// pressed.
			this._challenge = authResult.TwoFactorChallange;
		}

		protected override void OnPrimaryButtonClick()
		{
			if (this.GenerateChallenge(Input.Value))
			{
				this.ShowCodeStep();
			}
		}

		protected override void OnVerifyButtonClick()
		{
			this.Verify(CodeInput.Value);
		}

		protected override OzGPC CreateResendButton()
		{
			var resendButton = new OzGPC_Hyperlink(ClientActionResend);
			resendButton.CSS.Box.MarginRight = "auto";
			resendButton.CSSUpdate();
			resendButton.JS.InitScript(OzScriptType.OnClick);
			resendButton.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{this.ID}', 'ca={ClientActionResend}'); event.preventDefault();");
			return resendButton;
		}

		private bool GenerateChallenge(string target, bool showInfo = false)
		{
			var authRequest = this._authResult.Request;
			// On the shared request the send part is set and the verify part cleared, so
			// Authenticate sees a send-only call.
			authRequest.TwoFactorSendCodeRequest = new OzTwoFactorSendCodeRequest
			{
				ProviderType = this.Provider.ProviderType,
				Target = target
			};
			// Refresh state to avoid stale challenge data in GUI retries/resends and after failed attempts.
			authRequest.TwoFactorVerifyCodeRequest = null;

			var authResult = this._authResult.Provider.Authenticate(authRequest);

			this._challenge = authResult.TwoFactorChallange;
			// Both info areas get the error because a resend can fail while the code step is
			// showing.
			if (this._challenge == null)
			{
				this.ShowInputInfo("Challenge generation failed. " + authResult.ErrorMessage, true);
				this.ShowCodeInfo("Challenge generation failed. " + authResult.ErrorMessage, true);
				return false;
			}

			if (showInfo)
			{
				this.ShowInputInfo("Verification code sent to " + this.Provider.Hint + ".");
				this.ShowCodeInfo("Verification code sent to " + this.Provider.Hint + ".");
			}
			else
			{
				this.ClearInputInfo();
				this.ClearCodeInfo();
			}
			return true;
		}

		private void Verify(string code)
		{
			var authRequest = this._authResult.Request;
			// ChallangeId is null when no challenge exists.
			authRequest.TwoFactorVerifyCodeRequest = new OzTwoFactorVerifyCodeRequest
			{
				ChallangeId = this._challenge?.ChallengeId,
				Code = code,
				RememberDevice = this.IsRememberDeviceChecked
			};

			var authResult = this._authResult.Provider.Authenticate(authRequest);

			// Any status other than a completed login shows the provider's message, or a fallback,
			// under the code input.
			if (authResult.Status != OzAuthenticationStatus.UserSuccessfullyLoggedIn)
			{
				this.ShowCodeInfo(authResult.ErrorMessage ?? "Invalid verification code. Please try again.", true);
				return;
			}
		}

		public override void OnClientActionReceived(OzHttpRequestParams request)
		{
			if (request.TryGetParam("ca", out var action))
			{
				if (action == ClientActionResend)
				{
					// Handle Resend
					string target = Input.Value;
					this.GenerateChallenge(target, true);
				}
			}
			base.OnClientActionReceived(request);
		}
	}
}
