/*
 * Authenticates an HTTP API v2 request from its Authorization header and returns the connection
 * that represents the caller. AuthenticateAndResolveUser runs three steps in a fixed order. First
 * it parses the header into an authentication request: a Bearer token plus the connection id
 * derived from it, or a decoded Basic user name and password. Next it hands that request to the
 * configured authentication provider. Only after that succeeds does it look up, or create and
 * register, an HTTP user keyed by user@domain, so no user is created for a request that failed
 * verification. Every failure surfaces as a 401 OzHttpApiV2Exception.
 */
using System;
using System.Text;

namespace Ozeki;

/// <summary>
/// Centralizes validation of Bearer API keys and Basic Authentication,
/// wrapping lower-level token logic into per-user authentication methods.
/// </summary>
public sealed class OzHttpApiV2Authenticator
{
    /// <summary>
    /// Holds the authentication provider configuration; the provider is read from it on every
    /// verification rather than cached here.
    /// </summary>
    readonly OzConf_AuthProvider _confAuthProvider;

    /// <summary>
    /// Constructs an instance of the stateless authenticator utilizing the shared authenticator configuration.
    /// </summary>
    /// <param name="confAuthProvider">Shared configuration of the Auth Provider.</param>
    public OzHttpApiV2Authenticator(OzConf_AuthProvider confAuthProvider)
    {
        // Not null-checked here; a null configuration is reported later by VerifyWithAuthProvider
        // as a 401 instead of a NullReferenceException.
        _confAuthProvider = confAuthProvider;
    }

    /// <summary>
    /// Verifies incoming API key or credentials and resolves or automatically provisions an authorized user.
    /// </summary>
    /// <param name="context">The request context containing headers and route info.</param>
    /// <param name="expectedHttpServerMode">The HTTP server mode expected by the current endpoint.</param>
    /// <returns>The active authenticated user.</returns>
    /// <exception cref="OzHttpApiV2Exception">Thrown when authentication fails or the provider is not configured.</exception>
    public OzC AuthenticateAndResolveUser(
        OzHttpApiV2Context context,
        OzHttpServerMode expectedHttpServerMode = OzHttpServerMode.Server)
    {
        ArgumentNullException.ThrowIfNull(context);

        string? authHeader = context.RawRequest.Context.Request.Headers["Authorization"];
        OzAuthenticationRequest authRequest = ParseAuthorizationHeader(authHeader);
        VerifyWithAuthProvider(authRequest);

        // Username is non-null at this point because each parse path that returns sets it to a
        // non-blank value: the connection id for Bearer, the user name for Basic.
        return ResolveOrCreateUser(authRequest.Username!, expectedHttpServerMode);
    }

    // -------------------------------------------------------------------
    // Parsing
    // -------------------------------------------------------------------

    static OzAuthenticationRequest ParseAuthorizationHeader(string? authHeader)
    {
        if (string.IsNullOrWhiteSpace(authHeader))
        {
            throw OzHttpApiV2Exception.Unauthorized("Missing Authorization header.");
        }

        // The scheme match ignores case but requires the trailing space, so "bearer   abc " yields
        // the token "abc". A bare "Bearer" with no space matches neither scheme and gets the
        // unsupported-scheme 401.
        if (authHeader.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            return ParseBearerToken(authHeader.Substring("Bearer ".Length).Trim());
        }

        if (authHeader.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        {
            return ParseBasicCredentials(authHeader.Substring("Basic ".Length).Trim());
        }

        throw OzHttpApiV2Exception.Unauthorized("Unsupported Authorization scheme. Use Bearer or Basic authentication.");
    }

    static OzAuthenticationRequest ParseBearerToken(string token)
    {
        if (string.IsNullOrWhiteSpace(token))
        {
            throw OzHttpApiV2Exception.Unauthorized("Bearer token cannot be empty.");
        }

        // The connection id extracted from the token becomes the user name, and the full token is
        // passed on as the API key for the provider to check. A token that yields no id is
        // rejected before the provider is consulted.
        if (!OzPowerApiKey.TryGetConnectionId(token, out var connectionId) || string.IsNullOrWhiteSpace(connectionId))
        {
            throw OzHttpApiV2Exception.Unauthorized("Invalid Bearer token.");
        }

        return new OzAuthenticationRequest
        {
            ApiKey = token,
            Username = connectionId
        };
    }

    static OzAuthenticationRequest ParseBasicCredentials(string encodedCredentials)
    {
        if (!TryDecodeBasicHeader(encodedCredentials, out string? username, out string? password))
        {
            throw OzHttpApiV2Exception.Unauthorized("Malformed Basic authentication credentials.");
        }

        return new OzAuthenticationRequest
        {
            Username = username,
            Password = password
        };
    }

    // -------------------------------------------------------------------
    // Decoding
    // -------------------------------------------------------------------

    static bool TryDecodeBasicHeader(string encoded, out string username, out string password)
    {
        // Both outputs are set first so they are defined on every false return.
        username = string.Empty;
        password = string.Empty;

        // The buffer is sized to the encoded length, which always exceeds the decoded size because
        // base64 turns 4 chars into at most 3 bytes. TryFromBase64String therefore fails only on
        // malformed input, never for lack of space.
        Span<byte> buffer = new Span<byte>(new byte[encoded.Length]);
        int written;
        if (!Convert.TryFromBase64String(encoded, buffer, out written))
        {
            return false;
        }

        // ISO-8859-1 maps each byte to exactly one char, so any decoded byte sequence converts
        // without error.
        string raw = Encoding.GetEncoding("iso-8859-1").GetString(buffer.Slice(0, written));
        int idx = raw.IndexOf(':', StringComparison.Ordinal);
        // The split is on the first colon, so passwords may contain colons: "bob:a:b" gives user
        // "bob" and password "a:b". A missing colon, or an empty user name as in ":pw", counts as
        // malformed.
        if (idx <= 0)
        {
            return false;
        }

        username = raw.Substring(0, idx);
        password = raw.Substring(idx + 1);
        // A whitespace-only user name is rejected, while an empty password is allowed through to
        // the provider.
        return !string.IsNullOrWhiteSpace(username);
    }

    // -------------------------------------------------------------------
    // Auth Provider Verification
    // -------------------------------------------------------------------

    void VerifyWithAuthProvider(OzAuthenticationRequest authRequest)
    {
        // A missing configuration, provider reference or provider item all end in the same 401.
        OzAuthenticationProvider? authProvider = _confAuthProvider?.AuthProvider?.Item;
        if (authProvider is null)
        {
            throw OzHttpApiV2Exception.Unauthorized("Authentication provider is not configured.");
        }

        OzAuthenticationResult result = authProvider.Authenticate(authRequest);
        // Any status other than a successful login gives one generic message, which does not
        // reveal whether the name, password or key was wrong.
        if (result.Status != OzAuthenticationStatus.UserSuccessfullyLoggedIn)
        {
            throw OzHttpApiV2Exception.Unauthorized("Invalid username, password, or API key.");
        }
    }

    // -------------------------------------------------------------------
    // Connection Manager User Resolution
    // -------------------------------------------------------------------

    static OzC ResolveOrCreateUser(string rawUsername, OzHttpServerMode expectedHttpServerMode)
    {
        // The station part is discarded; only the user name and the domain form the lookup
        // address.
        CyneTraStrings.GetUsernameAndDomainAndStation(
            rawUsername,
            out string username,
            out string domain,
            out string _);

        // An empty domain defaults to localhost, so a raw name that parses to user "alice" with no
        // domain is looked up as "alice@localhost".
        string normalizedDomain = string.IsNullOrEmpty(domain) ? "localhost" : domain;
        string address = username + "@" + normalizedDomain;
        OzC? resolvedConn = OzConnectionManager.Instance[address];
        if (resolvedConn is not null)
        {
            // A found connection of another type is returned unchecked. An existing HTTP user must
            // have a configuration whose server mode matches the endpoint's, so the same name
            // cannot be used across server modes.
            if (resolvedConn is OzC_HttpUser existingHttpUser)
            {
                OzConf_C_HttpUser? existingConfig = existingHttpUser.ConfigOfImpl;
                if (existingConfig is null || existingConfig.HttpServerMode != expectedHttpServerMode)
                {
                    throw OzHttpApiV2Exception.Unauthorized("Invalid username, password, or API key.");
                }
            }

            return resolvedConn;
        }

        // The new user is named with the raw user name as received, not with the normalized
        // address used for the lookup.
        OzC_HttpUser newUser = new OzC_HttpUser
        {
            Name = rawUsername
        };

        // The server mode is set only when the configuration has the expected type; otherwise the
        // user is registered without it.
        if (newUser.ConfigOfImpl is OzConf_C_HttpUser newUserConfig)
        {
            newUserConfig.HttpServerMode = expectedHttpServerMode;
        }

        // Cache for subsequent requests.
        OzConnectionManager.Instance.Add(newUser);
        return newUser;
    }
}
