using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Describes a user interface that is used for user generated two-factor codes 
    /// (such as TOTP apps or a GAuthenticator)
    /// </summary>

    public sealed class OzTwoFactorProviderInfo
    {
        public required string UserId { get; init; }
        public required OzTwoFactorProviderType ProviderType { get; init; }
        /// <summary>
        /// Hint is optional free text and may be null.
        /// </summary>
        public string? Hint { get; init; }  // e.g. "Authy token", "personal token"
        /// <summary>
        /// Priority defaults to zero when not set.
        /// </summary>
        public int Priority { get; init; }

    }
}
