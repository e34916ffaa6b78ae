/*
 * Base for login providers. Authenticate calls the virtual DoAuthenticate, which reports through
 * CallOnAuthenticationResult. That method first runs applyTwoFactor, which may turn a password
 * success into a second-factor step, and then raises OnAuthenticationResult and calls the
 * request's ResultHandler with the same result object. The second-factor step uses the user's
 * OzPowerTwoFactorAuth, token providers chosen by type, a challenge store shared by all providers,
 * and remembered-device tokens that are checked by hashing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Base of the login providers (it knows no users itself). Subclasses check the credentials in DoAuthenticate and report
    /// through CallOnAuthenticationResult, which applies the user's second factor before the
    /// result reaches the request's ResultHandler. Users logged in through a provider get its
    /// Groups.
    /// </summary>
    [DataContract(Name = "OzAuthenticationProvider", Namespace = "Ozeki")]
    public class OzAuthenticationProvider : OzManagedItemWithName
    {
        /// <summary>
        /// The challenges of the second factor, shared by all providers.
        /// </summary>
        protected static readonly OzTwoFactorChallengeStore TwoFactorChallenges = new OzTwoFactorChallengeStore();

        /// <summary>
        /// Deserialization does not run field initializers, so this can be null afterwards;
        /// OnDeserialized recreates it.
        /// </summary>
        [DataMember]
        public OzItemManager<OzUserGroup> Groups = new OzItemManager<OzUserGroup>();

        /// <summary>
        /// Progress texts of a login round, for the login page.
        /// </summary>
        public event EventHandler<OzEventArgs<OzAuthenticationRequest, string>> OnLoginProgress;

        /// <summary>
        /// Every result a provider reports, after the second factor has been applied.
        /// </summary>
        public event EventHandler<OzAuthenticationResult> OnAuthenticationResult;

        public OzAuthenticationProvider() : base()
        {
        }

        protected override void OnDeserialized()
        {
            base.OnDeserialized();
            if (Groups == null)
                Groups = new OzItemManager<OzUserGroup>();
        }

        public OzAuthenticationResult Authenticate(OzAuthenticationRequest request)
        {
            return DoAuthenticate(request);
        }

        /// <summary>
        /// Checks the credentials; this base knows no users.
        /// </summary>
        protected virtual OzAuthenticationResult DoAuthenticate(OzAuthenticationRequest request)
        {
            // Goes through CallOnAuthenticationResult like a real check, so listeners and the
            // ResultHandler still see the result. A UserNotFound status is never changed by the
            // second-factor step.
            var res = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserNotFound, "No users are checked by " + ToString());
            CallOnAuthenticationResult(res);
            return res;
        }

        [OzA_List("Name", Order = 50)]
        public string ProviderName
        {
            get { return Name; }
        }

        [OzA_List("Description", Type = typeof(OzGPC_Label), Order = 70)]
        public string Description
        {
            get { return GetDescription(); }
        }

        protected virtual string GetDescription()
        {
            // Subclasses override this to change Description; the default is ToString.
            return ToString();
        }

        /// <summary>
        /// Changes the password of a user of this provider; this base cannot.
        /// </summary>
        public virtual OzPasswordChangeResultWithUser ChangePassword(string userID, string newPassword, string oldPassword)
        {
            return new OzPasswordChangeResultWithUser(userID, OzPasswordChangeResult.Name.PasswordChangeNotSupported, ToString() + " cannot change passwords.");
        }

        /// <summary>
        /// Start and Stop do nothing here.
        /// </summary>
        public virtual void Start() { }

        public virtual void Stop() { }

        protected void CallOnLoginProgress(OzAuthenticationRequest request, string text)
        {
            OnLoginProgress?.Invoke(this, new OzEventArgs<OzAuthenticationRequest, string>(request, text));
        }

        protected void CallOnAuthenticationResult(OzAuthenticationResult result)
        {
            // The second factor is applied first, so both the event and the handler see the final
            // status.
            applyTwoFactor(result);
            OnAuthenticationResult?.Invoke(this, result);
            // A request or handler that is null is skipped.
            result.Request?.ResultHandler?.Invoke(this, result);
        }

        /// <summary>
        /// The second factors the user of the request has set up.
        /// </summary>
        public IReadOnlyList<OzTwoFactorProviderInfo> GetValidTwoFactorProviders(OzAuthenticationRequest request)
        {
            var list = new List<OzTwoFactorProviderInfo>();
            OzC user = findUser(request);
            var power = user?.PowerHost.GetPower<OzPowerTwoFactorAuth>();
            // A user who is not found, or who has no two-factor power, gets an empty list.
            if (power == null)
                return list;
            // Priorities follow the order of GetConfiguredProviders, starting at 0. A type that
            // has no token provider or cannot generate a token is skipped and uses no number.
            int priority = 0;
            foreach (OzTwoFactorProviderType type in power.GetConfiguredProviders())
            {
                var tokenProvider = createTokenProvider(type);
                if (tokenProvider == null || !tokenProvider.CanGenerateToken(user, request.Password, out string hint))
                    continue;
                list.Add(new OzTwoFactorProviderInfo { UserId = user.ID, ProviderType = type, Hint = hint, Priority = priority++ });
            }
            return list;
        }

        private static OzC findUser(OzAuthenticationRequest request)
        {
            if (request == null || string.IsNullOrEmpty(request.Username))
                return null;
            // A username that contains "@" is used as the full ID; otherwise the domain is added,
            // so "u1" with domain "d" gives "u1@d".
            string userID = request.Username.Contains("@") ? request.Username : request.Username + "@" + request.Domain;
            return OzConnectionManager.Instance[userID];
        }

        private static IOzTwoFactorTokenProvider createTokenProvider(OzTwoFactorProviderType type)
        {
            switch (type)
            {
                case OzTwoFactorProviderType.Authenticator: return new OzTwoFactorTokenProviderAuthenticator();
                case OzTwoFactorProviderType.Email: return new OzTwoFactorTokenProviderEmail();
                case OzTwoFactorProviderType.PhoneNumber: return new OzTwoFactorTokenProviderPhoneNumber();
            }
            // Any other type gives null, and callers must check for it.
            return null;
        }

        /// <summary>
        /// A successful password check of a user with two-factor login turned on becomes
        /// TwoFactorRequired, then TwoFactorChallengeGenerated once a code was sent, and success
        /// only with a valid code.
        /// </summary>
        private void applyTwoFactor(OzAuthenticationResult result)
        {
            // Only a successful password check is changed; failures pass through untouched.
            if (result.Status != OzAuthenticationStatus.UserSuccessfullyLoggedIn)
                return;
            OzAuthenticationRequest request = result.Request;
            OzC user = findUser(request);
            var power = user?.PowerHost.GetPower<OzPowerTwoFactorAuth>();
            // Without a two-factor power that is both enabled and configured, the success stands.
            if (power == null || !power.IsEnabled() || !power.IsConfigured())
                return;

            // A request that carries a code is checked before the remembered-device and send-code
            // paths.
            if (request.TwoFactorVerifyCodeRequest != null)
            {
                var verify = request.TwoFactorVerifyCodeRequest;
                OzTwoFactorChallenge challenge = string.IsNullOrEmpty(verify.ChallangeId) ? null : TwoFactorChallenges.Get(verify.ChallangeId);
                // A challenge the store does not return, or one made for another user, fails with
                // the expired-code message.
                if (challenge == null || challenge.ConnectionId != user.ID)
                {
                    result.Status = OzAuthenticationStatus.TwoFactorFailed;
                    result.ErrorMessage = "The verification code has expired. Please request a new one.";
                    return;
                }
                var tokenProvider = createTokenProvider(challenge.ProviderType);
                string error = null;
                // The lockout is checked first, so a locked-out user fails even with a correct
                // code. The challenge is returned with the failure so the client can try again
                // with it.
                if (power.IsLockedOut() || !tokenProvider.ValidateToken(user, request.Password, verify.Code ?? "", out error))
                {
                    power.RecordFailedLogin(remoteAddress(request), userAgent(request));
                    result.Status = OzAuthenticationStatus.TwoFactorFailed;
                    result.ErrorMessage = power.IsLockedOut() ? "Too many failed attempts." : error;
                    result.TwoFactorChallange = challenge;
                    return;
                }
                // The challenge is consumed so its code cannot pass again, and the failure count
                // is reset.
                TwoFactorChallenges.Consume(challenge.ChallengeId);
                power.ResetRecentFailedAttempts();
                if (verify.RememberDevice)
                {
                    // Guid format "N" is 32 hex digits, so the selector has 32 and the validator
                    // 64. Only the validator's hash is saved, and the full token goes back to the
                    // client in Tags.
                    string selector = Guid.NewGuid().ToString("N");
                    string validator = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
                    power.SaveRememberDeviceToken(selector, hashValidator(validator), userAgent(request), remoteAddress(request));
                    power.TrySaveState(out _);
                    result.Tags["2FA_RememberDeviceToken"] = selector + ":" + validator;
                }
                return;
            }

            // A valid remembered-device token skips the second factor, so the status stays
            // success.
            if (isRememberedDevice(power, request))
                return;

            if (request.TwoFactorSendCodeRequest != null)
            {
                var send = request.TwoFactorSendCodeRequest;
                var tokenProvider = createTokenProvider(send.ProviderType);
                // Preset so that a missing token provider fails with this text; otherwise
                // GenerateToken fills in error.
                string error = "Unknown verification method.";
                if (tokenProvider == null || !tokenProvider.GenerateToken(user, request.Password, send.Target, out error))
                {
                    result.Status = OzAuthenticationStatus.TwoFactorFailed;
                    result.ErrorMessage = error;
                    return;
                }
                result.Status = OzAuthenticationStatus.TwoFactorChallengeGenerated;
                // The challenge records the user ID and provider type that the verify branch later
                // checks.
                result.TwoFactorChallange = TwoFactorChallenges.Create(user.ID, send.ProviderType);
                return;
            }

            // With no code and no send request, the client has to choose a method, for example
            // from GetValidTwoFactorProviders.
            result.Status = OzAuthenticationStatus.TwoFactorRequired;
        }

        /// <summary>
        /// The token stored in the browser is "selector:validator"; the user keeps the hash of
        /// the validator under the selector.
        /// </summary>
        private static bool isRememberedDevice(OzPowerTwoFactorAuth power, OzAuthenticationRequest request)
        {
            string token = request.RememberDeviceToken;
            if (string.IsNullOrEmpty(token))
                return false;
            int colon = token.IndexOf(':');
            // No colon, or an empty selector, is rejected. The split is at the first colon, and
            // the hex validator contains none.
            if (colon <= 0)
                return false;
            var record = power.GetRememberDeviceTokenBySelector(token.Substring(0, colon));
            if (record == null)
                return false;
            // Both sides are uppercase hex from Convert.ToHexString, so a direct string comparison
            // works.
            return record.ValidatorHash == hashValidator(token.Substring(colon + 1));
        }

        private static string hashValidator(string validator)
        {
            return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(validator)));
        }

        private static string remoteAddress(OzAuthenticationRequest request)
        {
            // Requests that are not HTTP give an empty address; userAgent below does the same.
            return (request as OzAuthenticationRequestHttp)?.Request?.Context?.Request?.RemoteEndPoint?.Address.ToString() ?? "";
        }

        private static string userAgent(OzAuthenticationRequest request)
        {
            return (request as OzAuthenticationRequestHttp)?.Request?.Context?.Request?.UserAgent ?? "";
        }
    }
}
