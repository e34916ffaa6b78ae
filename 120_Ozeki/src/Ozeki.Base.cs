/*
 * Defines serializable two-factor authentication records and a dashboard control that shows an
 * account's 2FA state. The records are a remembered-device token and an abstract token-provider
 * record with authenticator, email and phone-number subclasses. All of them use value equality:
 * Equals checks an EqualityContract type and then each field, GetHashCode folds the same fields,
 * and a copy constructor copies every backing field so with-expressions keep the required members.
 * The dashboard rebuilds its children from OzPowerTwoFactorAuth when constructed, on each IndexB
 * call and after each recognised client action. Its buttons send a "ca" value back through
 * clientAction, which OnClientActionReceived dispatches before calling the base handler.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;


namespace Ozeki {

    /// <summary>
    /// The DataContract Name and Namespace, not the C# type name, identify this record to
    /// DataContractSerializer, so changing them makes earlier serialized data no longer match; each
    /// DataMember property below is serialized by its property name.
    /// </summary>
    [System.Runtime.Serialization.DataContract(Name="OzTwoFactorRememberDeviceTokenRecord", Namespace="Ozeki")]
    public sealed record OzTwoFactorRememberDeviceTokenRecord : IEquatable<OzTwoFactorRememberDeviceTokenRecord> {
        /// <summary>
        /// Selector, ValidatorHash, CreatedAtUtc and UpdatedAtUtc are required, so an object
        /// initializer using this constructor must set all four or compilation fails.
        /// </summary>
        public OzTwoFactorRememberDeviceTokenRecord() {
        }

        /// <summary>
        /// The dashboard compares this against the text before the first ':' of the browser's
        /// remember-device value, and embeds it in the forget-device client action.
        /// </summary>
        private readonly string _selector;
        [System.Runtime.Serialization.DataMember]
        public required string Selector {
            get => _selector;
            init => _selector = value;
        }

        /// <summary>
        /// Init-only like Selector and CreatedAtUtc, so these three cannot change after
        /// construction; only UpdatedAtUtc and the two last-seen fields have setters.
        /// </summary>
        private readonly string _validatorHash;
        [System.Runtime.Serialization.DataMember]
        public required string ValidatorHash {
            get => _validatorHash;
            init => _validatorHash = value;
        }

        private readonly DateTime _createdAtUtc;
        [System.Runtime.Serialization.DataMember]
        public required DateTime CreatedAtUtc {
            get => _createdAtUtc;
            init => _createdAtUtc = value;
        }

        /// <summary>
        /// The dashboard computes a token's expiry as this value plus
        /// OzPowerTwoFactorAuth.RememberDeviceTokenLifetime, so moving it forward moves the shown
        /// expiry forward by the same amount.
        /// </summary>
        private DateTime _updatedAtUtc;
        [System.Runtime.Serialization.DataMember]
        public required DateTime UpdatedAtUtc {
            get => _updatedAtUtc;
            set => _updatedAtUtc = value;
        }

        /// <summary>
        /// Not required, so it may be null; the dashboard shows "Unknown Device / Browser" when it
        /// is null or empty.
        /// </summary>
        private string _lastUserAgent;
        [System.Runtime.Serialization.DataMember]
        public string LastUserAgent {
            get => _lastUserAgent;
            set => _lastUserAgent = value;
        }

        /// <summary>
        /// Also optional; a null or empty value is shown as "Unknown" on the dashboard.
        /// </summary>
        private string _lastIpAddress;
        [System.Runtime.Serialization.DataMember]
        public string LastIpAddress {
            get => _lastIpAddress;
            set => _lastIpAddress = value;
        }

        /// <summary>
        /// Produces text such as "OzTwoFactorRememberDeviceTokenRecord { Selector = a,
        /// ValidatorHash = b, ... }"; the space before '}' is added only because PrintMembers
        /// returns true.
        /// </summary>
        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("OzTwoFactorRememberDeviceTokenRecord");
            stringBuilder.Append(" { ");
            if (PrintMembers(stringBuilder)) {
                stringBuilder.Append(' ');
            }

            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        /// <summary>
        /// EnsureSufficientExecutionStack throws InsufficientExecutionStackException when the stack
        /// is nearly exhausted instead of overflowing. Null strings go through Append(object),
        /// which appends nothing, so a missing user agent prints as "LastUserAgent = ,". Dates use
        /// DateTime.ToString, so their format follows the current culture.
        /// </summary>
        private bool PrintMembers(StringBuilder builder) {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("Selector = ");
            builder.Append((object)Selector);
            builder.Append(", ValidatorHash = ");
            builder.Append((object)ValidatorHash);
            builder.Append(", CreatedAtUtc = ");
            builder.Append(CreatedAtUtc.ToString());
            builder.Append(", UpdatedAtUtc = ");
            builder.Append(UpdatedAtUtc.ToString());
            builder.Append(", LastUserAgent = ");
            builder.Append((object)LastUserAgent);
            builder.Append(", LastIpAddress = ");
            builder.Append((object)LastIpAddress);
            return true;
        }

        /// <summary>
        /// Starts from the hash of EqualityContract, then for each of the six fields multiplies the
        /// running value by the same constant and adds that field's hash. Null strings hash to 0
        /// through EqualityComparer&lt;string&gt;.Default. The fields match those in Equals, so
        /// equal records get equal hashes. In an unchecked context the multiplications wrap around
        /// instead of throwing.
        /// </summary>
        public override int GetHashCode() {
            return (((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_selector)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_validatorHash)) * -1521134295 + EqualityComparer<DateTime>.Default.GetHashCode(_createdAtUtc)) * -1521134295 + EqualityComparer<DateTime>.Default.GetHashCode(_updatedAtUtc)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_lastUserAgent)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_lastIpAddress);
        }

        /// <summary>
        /// Returns true at once for the same reference and false for null. Otherwise it compares
        /// EqualityContract and then the six fields in declaration order, stopping at the first
        /// mismatch. Strings compare ordinally and case-sensitively. DateTime equality compares
        /// ticks only, so two values with the same ticks but different Kind count as equal.
        /// </summary>
        public bool Equals(OzTwoFactorRememberDeviceTokenRecord other) {
            if ((object)this == other) {
                return true;
            }

            if ((object)other != null && EqualityContract == other.EqualityContract && EqualityComparer<string>.Default.Equals(_selector, other._selector) && EqualityComparer<string>.Default.Equals(_validatorHash, other._validatorHash) && EqualityComparer<DateTime>.Default.Equals(_createdAtUtc, other._createdAtUtc) && EqualityComparer<DateTime>.Default.Equals(_updatedAtUtc, other._updatedAtUtc) && EqualityComparer<string>.Default.Equals(_lastUserAgent, other._lastUserAgent)) {
                return EqualityComparer<string>.Default.Equals(_lastIpAddress, other._lastIpAddress);
            }

            return false;
        }

        /// <summary>
        /// Copy constructor used by with-expressions. SetsRequiredMembers tells the compiler the
        /// required members are already set, so a with-expression need not repeat them. It copies
        /// backing fields directly, including the mutable ones, so the copy starts with the
        /// original's current values.
        /// </summary>
        [SetsRequiredMembers]
        private OzTwoFactorRememberDeviceTokenRecord(OzTwoFactorRememberDeviceTokenRecord original) {
            _selector = original._selector;
            _validatorHash = original._validatorHash;
            _createdAtUtc = original._createdAtUtc;
            _updatedAtUtc = original._updatedAtUtc;
            _lastUserAgent = original._lastUserAgent;
            _lastIpAddress = original._lastIpAddress;
        }
    }

    /// <summary>
    /// Base for per-provider records. Type is abstract so each subclass reports its provider kind.
    /// EqualityContract is overridden per subclass, so records of different subclasses never
    /// compare equal, even with the same CreatedAt.
    /// </summary>
    [System.Runtime.Serialization.DataContract(Name="OzTwoFactorTokenProviderRecord", Namespace="Ozeki")]
    public abstract record OzTwoFactorTokenProviderRecord : IEquatable<OzTwoFactorTokenProviderRecord> {
        public abstract OzTwoFactorProviderType Type { get; }

        /// <summary>
        /// Each subclass overrides this with its own type; Equals compares it before any field, and
        /// GetHashCode mixes it in first.
        /// </summary>
        protected virtual Type EqualityContract => typeof(OzTwoFactorTokenProviderRecord);

        /// <summary>
        /// The only data field shared by all provider records; it takes part in ToString,
        /// GetHashCode and Equals for every subclass.
        /// </summary>
        private readonly DateTime _createdAt;
        [System.Runtime.Serialization.DataMember]
        public required DateTime CreatedAt {
            get => _createdAt;
            init => _createdAt = value;
        }

        /// <summary>
        /// The three subclasses here override ToString with their own names, so virtual dispatch
        /// reaches this version only for subclasses that do not.
        /// </summary>
        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("OzTwoFactorTokenProviderRecord");
            stringBuilder.Append(" { ");
            if (PrintMembers(stringBuilder)) {
                stringBuilder.Append(' ');
            }

            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns true so that derived overrides append ", " before their own members.
        /// Type.ToString() prints the enum member name, for example "Authenticator".
        /// </summary>
        protected virtual bool PrintMembers(StringBuilder builder) {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("Type = ");
            builder.Append(Type.ToString());
            builder.Append(", CreatedAt = ");
            builder.Append(CreatedAt.ToString());
            return true;
        }

        /// <summary>
        /// Covers only the contract and CreatedAt; each subclass multiplies this result by the same
        /// constant and adds its own fields, keeping the chain consistent with Equals.
        /// </summary>
        public override int GetHashCode() {
            return EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<DateTime>.Default.GetHashCode(_createdAt);
        }

        /// <summary>
        /// The reference check comes first. A null argument, or one whose EqualityContract differs,
        /// returns false before CreatedAt is read. Subclasses call this first and then compare only
        /// their own fields.
        /// </summary>
        public virtual bool Equals(OzTwoFactorTokenProviderRecord other) {
            if ((object)this != other) {
                if ((object)other != null && EqualityContract == other.EqualityContract) {
                    return EqualityComparer<DateTime>.Default.Equals(_createdAt, other._createdAt);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Chained from the subclass copy constructors through base(original), so CreatedAt carries
        /// into with-expression copies of any subclass.
        /// </summary>
        [SetsRequiredMembers]
        protected OzTwoFactorTokenProviderRecord(OzTwoFactorTokenProviderRecord original) {
            _createdAt = original._createdAt;
        }

        /// <summary>
        /// Protected, so instances exist only as subclass objects; subclasses reach it implicitly
        /// through their own parameterless constructors.
        /// </summary>
        protected OzTwoFactorTokenProviderRecord() {
        }
    }

    /// <summary>
    /// Provider record for the Authenticator type; its one extra required field is Secret, which is
    /// serialized and also appears in ToString output.
    /// </summary>
    [System.Runtime.Serialization.DataContract(Name="OzTwoFactorTokenProviderRecordAuthenticator", Namespace="Ozeki")]
    public record OzTwoFactorTokenProviderRecordAuthenticator : OzTwoFactorTokenProviderRecord, IEquatable<OzTwoFactorTokenProviderRecordAuthenticator> {
        protected override Type EqualityContract => typeof(OzTwoFactorTokenProviderRecordAuthenticator);

        public override OzTwoFactorProviderType Type => OzTwoFactorProviderType.Authenticator;

        private readonly string _secret;
        [System.Runtime.Serialization.DataMember]
        public required string Secret {
            get => _secret;
            init => _secret = value;
        }

        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("OzTwoFactorTokenProviderRecordAuthenticator");
            stringBuilder.Append(" { ");
            if (PrintMembers(stringBuilder)) {
                stringBuilder.Append(' ');
            }

            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Appends after the base members, giving text such as "Type = Authenticator, CreatedAt =
        /// ..., Secret = ...".
        /// </summary>
        protected override bool PrintMembers(StringBuilder builder) {
            if (base.PrintMembers(builder)) {
                builder.Append(", ");
            }

            builder.Append("Secret = ");
            builder.Append((object)Secret);
            return true;
        }

        /// <summary>
        /// Extends the base hash by one step: base result times the constant plus the hash of
        /// _secret, with a null secret contributing 0.
        /// </summary>
        public override int GetHashCode() {
            return base.GetHashCode() * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_secret);
        }

        /// <summary>
        /// base.Equals returns false for a null argument, so other._secret is dereferenced only
        /// when other is non-null and has the same contract.
        /// </summary>
        public virtual bool Equals(OzTwoFactorTokenProviderRecordAuthenticator other) {
            if ((object)this != other) {
                if (base.Equals(other)) {
                    return EqualityComparer<string>.Default.Equals(_secret, other._secret);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Calls the base copy constructor first so CreatedAt is copied, then copies _secret.
        /// </summary>
        [SetsRequiredMembers]
        protected OzTwoFactorTokenProviderRecordAuthenticator(OzTwoFactorTokenProviderRecordAuthenticator original)
            : base(original) {
            _secret = original._secret;
        }

        public OzTwoFactorTokenProviderRecordAuthenticator() {
        }
    }

    /// <summary>
    /// Provider record for the Email type; ToConnection and ToEmail are both required and
    /// init-only.
    /// </summary>
    [System.Runtime.Serialization.DataContract(Name="OzTwoFactorTokenProviderRecordEmail", Namespace="Ozeki")]
    public record OzTwoFactorTokenProviderRecordEmail : OzTwoFactorTokenProviderRecord, IEquatable<OzTwoFactorTokenProviderRecordEmail> {
        protected override Type EqualityContract => typeof(OzTwoFactorTokenProviderRecordEmail);

        public override OzTwoFactorProviderType Type => OzTwoFactorProviderType.Email;

        private readonly string _toConnection;
        [System.Runtime.Serialization.DataMember]
        public required string ToConnection {
            get => _toConnection;
            init => _toConnection = value;
        }

        private readonly string _toEmail;
        [System.Runtime.Serialization.DataMember]
        public required string ToEmail {
            get => _toEmail;
            init => _toEmail = value;
        }

        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("OzTwoFactorTokenProviderRecordEmail");
            stringBuilder.Append(" { ");
            if (PrintMembers(stringBuilder)) {
                stringBuilder.Append(' ');
            }

            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Output continues the base text, such as "Type = Email, CreatedAt = ..., ToConnection =
        /// ..., ToEmail = ...".
        /// </summary>
        protected override bool PrintMembers(StringBuilder builder) {
            if (base.PrintMembers(builder)) {
                builder.Append(", ");
            }

            builder.Append("ToConnection = ");
            builder.Append((object)ToConnection);
            builder.Append(", ToEmail = ");
            builder.Append((object)ToEmail);
            return true;
        }

        public override int GetHashCode() {
            // Two extra hash steps, first ToConnection and then ToEmail; the order matches Equals,
            // but only the set of fields matters for consistency.
            return (base.GetHashCode() * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_toConnection)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_toEmail);
        }

        /// <summary>
        /// Checks the base part first, then ToConnection, then ToEmail, short-circuiting at the
        /// first mismatch.
        /// </summary>
        public virtual bool Equals(OzTwoFactorTokenProviderRecordEmail other) {
            if ((object)this != other) {
                if (base.Equals(other) && EqualityComparer<string>.Default.Equals(_toConnection, other._toConnection)) {
                    return EqualityComparer<string>.Default.Equals(_toEmail, other._toEmail);
                }

                return false;
            }

            return true;
        }

        [SetsRequiredMembers]
        protected OzTwoFactorTokenProviderRecordEmail(OzTwoFactorTokenProviderRecordEmail original)
            : base(original) {
            _toConnection = original._toConnection;
            _toEmail = original._toEmail;
        }

        public OzTwoFactorTokenProviderRecordEmail() {
        }
    }

    /// <summary>
    /// Mirrors the email record, but its second field is ToPhoneNumber and Type reports
    /// PhoneNumber.
    /// </summary>
    [System.Runtime.Serialization.DataContract(Name="OzTwoFactorTokenProviderRecordPhoneNumber", Namespace="Ozeki")]
    public record OzTwoFactorTokenProviderRecordPhoneNumber : OzTwoFactorTokenProviderRecord, IEquatable<OzTwoFactorTokenProviderRecordPhoneNumber> {
        protected override Type EqualityContract => typeof(OzTwoFactorTokenProviderRecordPhoneNumber);

        public override OzTwoFactorProviderType Type => OzTwoFactorProviderType.PhoneNumber;

        private readonly string _toConnection;
        [System.Runtime.Serialization.DataMember]
        public required string ToConnection {
            get => _toConnection;
            init => _toConnection = value;
        }

        private readonly string _toPhoneNumber;
        [System.Runtime.Serialization.DataMember]
        public required string ToPhoneNumber {
            get => _toPhoneNumber;
            init => _toPhoneNumber = value;
        }

        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("OzTwoFactorTokenProviderRecordPhoneNumber");
            stringBuilder.Append(" { ");
            if (PrintMembers(stringBuilder)) {
                stringBuilder.Append(' ');
            }

            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        protected override bool PrintMembers(StringBuilder builder) {
            if (base.PrintMembers(builder)) {
                builder.Append(", ");
            }

            builder.Append("ToConnection = ");
            builder.Append((object)ToConnection);
            builder.Append(", ToPhoneNumber = ");
            builder.Append((object)ToPhoneNumber);
            return true;
        }

        /// <summary>
        /// Same scheme as the email record: the base hash, then ToConnection, then ToPhoneNumber,
        /// each step multiplied by the constant.
        /// </summary>
        public override int GetHashCode() {
            return (base.GetHashCode() * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_toConnection)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_toPhoneNumber);
        }

        public virtual bool Equals(OzTwoFactorTokenProviderRecordPhoneNumber other) {
            if ((object)this != other) {
                if (base.Equals(other) && EqualityComparer<string>.Default.Equals(_toConnection, other._toConnection)) {
                    return EqualityComparer<string>.Default.Equals(_toPhoneNumber, other._toPhoneNumber);
                }

                return false;
            }

            return true;
        }

        [SetsRequiredMembers]
        protected OzTwoFactorTokenProviderRecordPhoneNumber(OzTwoFactorTokenProviderRecordPhoneNumber original)
            : base(original) {
            _toConnection = original._toConnection;
            _toPhoneNumber = original._toPhoneNumber;
        }

        public OzTwoFactorTokenProviderRecordPhoneNumber() {
        }
    }

    /// <summary>
    /// A vertical list that shows three sections in this order: security status, remembered devices
    /// and failed login logs. All data comes from, and all actions go to, the OzPowerTwoFactorAuth
    /// passed in.
    /// </summary>
    public class OzGPC_PowerTwoFactorAuthDashboard : OzGPC_List {
        private readonly OzPowerTwoFactorAuth _power;
        /// <summary>
        /// Each action string is sent as the "ca" value and matched in OnClientActionReceived.
        /// ActionUnblock is also the Unblock button's caption, so renaming it changes both the
        /// label and the action value.
        /// </summary>
        private const string ActionUnblock = "Unblock";
        private const string ActionRemoveAllProviders = "RemoveAllProviders";
        private const string ActionForgetDevice = "ForgetDevice";
        private const string ParamSelector = "selector";
        /// <summary>
        /// Set only in IndexB from the current request's browser value. It is still null when the
        /// constructor first builds the content, so that first build marks no row as "This Device".
        /// </summary>
        private string _rememberDeviceTokenSelector;

        /// <summary>
        /// Builds the content immediately, so the control has children even before any request
        /// reaches IndexB.
        /// </summary>
        public OzGPC_PowerTwoFactorAuthDashboard(OzPowerTwoFactorAuth power) {
            _power = power;
            Orientation = OzListItemType.Vertical;
            CSS.Box.Padding = "1rem";
            CSSUpdate();
            ReloadContent();
        }

        /// <summary>
        /// Clear(false) empties the list first, so repeated calls replace the sections instead of
        /// adding to them. The build order sets the on-page order, and Refresh runs after all three
        /// sections are added.
        /// </summary>
        private void ReloadContent() {
            Clear(false);
            BuildSecurityStatusSection();
            BuildRememberedDevicesSection();
            BuildFailedAttemptsLogSection();
            Refresh();
        }

        /// <summary>
        /// A null or empty log shows a placeholder and returns early, so the bottom spacer is added
        /// only when at least one attempt is listed.
        /// </summary>
        private void BuildFailedAttemptsLogSection() {
            OzGPC_Header header = new OzGPC_Header("Failed login logs");
            header.CSS.Box.MarginBottom = "1rem";
            header.CSSUpdate();
            Add(header);

            List<OzTwoFactorFailedAttemptRecord> failedAttempts = _power.GetFailedAttemptLog();

            if (failedAttempts == null || failedAttempts.Count == 0) {
                OzGPC_HtmlRaw noAttemptsLabel = new OzGPC_HtmlRaw("<span><i>No failed login attempts recorded.</i></span>");
                Add(noAttemptsLabel);
                return;
            }

            foreach (OzTwoFactorFailedAttemptRecord attempt in failedAttempts) {
                OzGPC_List attemptRow = new OzGPC_List();
                attemptRow.Orientation = OzListItemType.Vertical;
                attemptRow.CSS.Box.MarginBottom = "0.5rem";
                attemptRow.CSS.Box.Padding = "0.5rem";
                attemptRow.CSS.Border.Border = "1px dashed #eed5d5";
                attemptRow.CSS.Background.Color = OzColor.FromArgbHexa("#fff5f5");
                attemptRow.CSS.Box.Width = "100%";
                attemptRow.CSS.Box.MaxWidth = "650px";
                attemptRow.CSSUpdate();

                // Custom format with a 24-hour clock, for example "yyyy-MM-dd HH:mm:ss" giving
                // digits such as 14:05:09. The value is printed as stored, with no conversion, and
                // " UTC" is appended as text.
                string timeStr = attempt.TimestampUtc.ToString("yyyy-MM-dd HH:mm:ss") + " UTC";
                // IP address and user agent are HTML-encoded because they go into OzGPC_HtmlRaw
                // markup; null or empty values are replaced with fixed fallback text.
                string ipStr = string.IsNullOrEmpty(attempt.IpAddress) ? "Unknown" : WebUtility.HtmlEncode(attempt.IpAddress);
                string devStr = string.IsNullOrEmpty(attempt.UserAgent) ? "Unknown Device / Browser" : WebUtility.HtmlEncode(attempt.UserAgent);

                OzGPC_HtmlRaw attemptLabel = new OzGPC_HtmlRaw(
                    $"<span><b>Time:</b> {timeStr}</span>" +
                    $"<span><b>IP:</b> {ipStr}</span>" +
                    $"<span><b>Device:</b> {devStr}</span>"
                );

                attemptRow.Add(attemptLabel);
                Add(attemptRow);
            }

            OzGPC_List bottomSpace = new OzGPC_List();
            bottomSpace.CSS.Box.MarginBottom = "1.5rem";
            bottomSpace.CSSUpdate();
            Add(bottomSpace);
        }

        /// <summary>
        /// Reads the browser's selector before ReloadContent so the rebuilt device list can mark
        /// the current device, then lets the base class handle the request.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r) {
            _rememberDeviceTokenSelector = GetRememberDeviceTokenSelector(r);
            ReloadContent();
            base.IndexB(r);
        }

        /// <summary>
        /// Only a recognised "ca" value causes a reload. A missing or unknown value skips the
        /// switch, and the base handler runs in every case. ForgetDevice without a selector
        /// parameter deletes nothing but still reloads.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request) {
            if (request.TryGetParam("ca", out string parameter)) {
                switch (parameter) {
                    case ActionUnblock:
                        _power.ResetRecentFailedAttempts();
                        ReloadContent();
                        break;
                    case ActionRemoveAllProviders:
                        _power.RemoveConfiguration();
                        ReloadContent();
                        break;
                    case ActionForgetDevice:
                        if (request.TryGetParam(ParamSelector, out string selector)) {
                            _power.DeleteRememberDeviceToken(selector);
                        }

                        ReloadContent();
                        break;
                }
            }

            base.OnClientActionReceived(request);
        }

        /// <summary>
        /// Expects a browser value of the form "selector:rest" and returns the text before the
        /// first ':'. The check separatorIndex &lt;= 0 covers both a missing colon (-1) and an
        /// empty selector (0). Example: "abc:xyz" gives index 3 and returns "abc"; ":xyz" returns
        /// null.
        /// </summary>
        private static string GetRememberDeviceTokenSelector(OzHttpRequestParams r) {
            if (!OzHttpSession.TryGetRememberDeviceTokenFromBrowser(r.Context, out string value)) {
                return null;
            }

            int separatorIndex = value.IndexOf(':');
            if (separatorIndex <= 0) {
                return null;
            }

            return value.Substring(0, separatorIndex);
        }

        /// <summary>
        /// A null or empty token list shows a placeholder and returns. Otherwise each token becomes
        /// a bordered row with device, IP, dates and a forget button.
        /// </summary>
        private void BuildRememberedDevicesSection() {
            OzGPC_Header header = new OzGPC_Header("Remembered devices");
            header.CSS.Box.MarginBottom = "1rem";
            header.CSSUpdate();
            Add(header);

            List<OzTwoFactorRememberDeviceTokenRecord> tokens = _power.GetRememberDeviceTokens();

            if (tokens == null || tokens.Count == 0) {
                OzGPC_HtmlRaw noTokensLabel = new OzGPC_HtmlRaw("<span><i>No remembered devices found for this account.</i></span>");
                noTokensLabel.CSSUpdate();
                Add(noTokensLabel);
                return;
            }

            foreach (OzTwoFactorRememberDeviceTokenRecord token in tokens) {
                OzGPC_List tokenRow = new OzGPC_List();
                tokenRow.Orientation = OzListItemType.Vertical;
                tokenRow.CSS.Box.MarginBottom = "1rem";
                tokenRow.CSS.Box.Padding = "0.5rem";
                tokenRow.CSS.Border.Border = "1px solid #ccc";
                tokenRow.CSS.Box.Width = "100%";
                tokenRow.CSS.Box.MaxWidth = "650px";
                tokenRow.CSSUpdate();

                // String == compares ordinally. When _rememberDeviceTokenSelector is null, only a
                // token with a null Selector would match, so normally no row is marked.
                if (token.Selector == _rememberDeviceTokenSelector) {
                    OzGPC_HtmlRaw thisDeviceLabel = new OzGPC_HtmlRaw("<span><b>This Device</b></span>");
                    tokenRow.Add(thisDeviceLabel);
                }

                string userAgentInfo = string.IsNullOrEmpty(token.LastUserAgent) ? "Unknown Device / Browser" : WebUtility.HtmlEncode(token.LastUserAgent);
                OzGPC_HtmlRaw userAgentInfoLabel = new OzGPC_HtmlRaw("<span><b>Device:</b> " + userAgentInfo + "</span>");
                tokenRow.Add(userAgentInfoLabel);

                string ipAddressInfo = string.IsNullOrEmpty(token.LastIpAddress) ? "Unknown" : WebUtility.HtmlEncode(token.LastIpAddress);
                OzGPC_HtmlRaw ipAddressInfoLabel = new OzGPC_HtmlRaw("<span><b>Last IP:</b> " + ipAddressInfo + "</span>");
                tokenRow.Add(ipAddressInfoLabel);

                // The expiry is measured from the last update, not from creation, so a token
                // updated more recently shows a later expiry even if it was created long ago.
                DateTime expirationDate = token.UpdatedAtUtc + OzPowerTwoFactorAuth.RememberDeviceTokenLifetime;
                string createdStr = token.CreatedAtUtc.ToString("yyyy-MM-dd HH:mm:ss") + " UTC";
                string updatedStr = token.UpdatedAtUtc.ToString("yyyy-MM-dd HH:mm:ss") + " UTC";
                string expirationStr = expirationDate.ToString("yyyy-MM-dd HH:mm:ss") + " UTC";
                // Compared against OzDateTime.UtcNow at build time. Expired tokens stay in the
                // list, flagged in red, and can still be forgotten.
                string expiredWarning = expirationDate < OzDateTime.UtcNow ? " <span style='color:red;'>(Expired)</span>" : "";

                OzGPC_HtmlRaw tokenInfoLabel = new OzGPC_HtmlRaw(
                    $"<span><b>First login:</b> {createdStr}</span>" +
                    $"<span><b>Last login:</b> {updatedStr}</span>" +
                    $"<span><b>Expires:</b> {expirationStr}{expiredWarning}</span>"
                );
                tokenRow.Add(tokenInfoLabel);

                // The button runs clientAction with this control's ID and a query such as
                // "ca=ForgetDevice&selector=abc". OnClientActionReceived reads that selector and
                // passes it to DeleteRememberDeviceToken.
                OzGPC_Button forgetDeviceButton = new OzGPC_Button("Forget device");
                forgetDeviceButton.Class = "OzGrayControlButton OzControlButton";
                forgetDeviceButton.JS.Script.OnClick.Function = new OzJSFunction(
                    $"clientAction('{ID}', 'ca={ActionForgetDevice}&{ParamSelector}={token.Selector}');"
                );
                tokenRow.Add(forgetDeviceButton);

                Add(tokenRow);
            }
        }

        /// <summary>
        /// Shows the 2FA status text, the lock state and the recent failed-attempt count from
        /// _power, followed by the Unblock and Remove 2FA buttons.
        /// </summary>
        private void BuildSecurityStatusSection() {
            OzGPC_Header header = new OzGPC_Header("2FA security status");
            header.CSS.Box.MarginBottom = "1rem";
            header.CSSUpdate();
            Add(header);

            OzGPC_HtmlRaw statusLabel = new OzGPC_HtmlRaw("<span>2FA status: <b>" + Get2FAStatusStr() + "</b></span>");
            Add(statusLabel);

            bool isLockedOut = _power.IsLockedOut();
            OzGPC_HtmlRaw accountStatusLabel = new OzGPC_HtmlRaw("<span>Account status: <b>" + (isLockedOut ? "Locked out" : "Active") + "</b></span>");
            Add(accountStatusLabel);

            // This count is shown as-is and is what the Unblock action resets through
            // ResetRecentFailedAttempts.
            int recentFailedAttempts = _power.RecentFailedAttempts;
            OzGPC_HtmlRaw attemptsLabel = new OzGPC_HtmlRaw($"<span>Recent failed login attempts: <b>{recentFailedAttempts}</b></span>");
            Add(attemptsLabel);

            OzGPC_List controls = new OzGPC_List();
            controls.Orientation = OzListItemType.Vertical;
            controls.ItemDistance = "0.5rem";
            controls.CSS.Box.MarginBottom = "1rem";
            controls.CSSUpdate();

            OzGPC_Button unblockButton = new OzGPC_Button(ActionUnblock);
            unblockButton.Class = "OzGrayControlButton OzControlButton";
            unblockButton.CSS.Box.MarginRight = "1rem";
            unblockButton.CSSUpdate();
            unblockButton.JS.Script.OnClick.Function = new OzJSFunction(
                $"clientAction('{ID}', 'ca={ActionUnblock}');"
            );
            // Unblock is enabled only while _power reports a lockout; otherwise the button is
            // shown disabled.
            if (!_power.IsLockedOut()) {
                unblockButton.Enabled = false;
            }

            controls.Add(unblockButton);

            // Sends ActionRemoveAllProviders, which calls RemoveConfiguration. Unlike Unblock,
            // this button is never disabled here.
            OzGPC_Button removeAllButton = new OzGPC_Button("Remove 2FA");
            removeAllButton.Class = "OzRedControlButton OzControlButton";
            removeAllButton.CSSUpdate();
            removeAllButton.JS.Script.OnClick.Function = new OzJSFunction(
                $"clientAction('{ID}', 'ca={ActionRemoveAllProviders}');"
            );
            controls.Add(removeAllButton);

            Add(controls);
        }

        /// <summary>
        /// Checks IsConfigured before IsEnabled, so an unconfigured account shows "Not configured"
        /// whatever IsEnabled would return; "Disabled" means configured but not enabled.
        /// </summary>
        private string Get2FAStatusStr() {
            if (!_power.IsConfigured()) {
                return "Not configured";
            }
            else if (!_power.IsEnabled()) {
                return "Disabled";
            }
            else {
                return "Enabled";
            }
        }
    }
}
