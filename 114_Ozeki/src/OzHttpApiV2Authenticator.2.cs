/*
 * Turns the Authorization header into an authenticated connection. The header is parsed as Bearer,
 * where an API key is mapped to a connection name, or as Basic, with a username and password. The
 * configured authentication provider then checks that request, and only after that is an existing
 * connection looked up by name or a new HTTP user registered. Each failure on this path surfaces
 * as a 401 OzHttpApiV2Exception, and the only instance state is the provider configuration given
 * to the constructor.
 */
using System;
using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// Validates incoming <see cref="Ozeki.OzHttpApiV2Context"/> requests and resolves the authenticated <see cref="OzC"/> instance.
    /// </summary>
    public sealed class OzHttpApiV2Authenticator
    {
        /// <summary>
        /// This is dereferenced on each verification rather than resolved once, so a null
        /// configuration or item shows up as an unconfigured-provider 401 at request time, not at
        /// construction.
        /// </summary>
        private readonly OzConf_AuthProvider _confAuthProvider;

        public OzHttpApiV2Authenticator(OzConf_AuthProvider confAuthProvider)
        {
            _confAuthProvider = confAuthProvider;
        }

        /// <summary>
        /// Authenticates the HTTP request headers and resolves the target <see cref="OzC"/> user.
        /// </summary>
        /// <param name="context">The request context to authenticate.</param>
        /// <returns>The authenticated and resolved <see cref="OzC"/> user.</returns>
        public OzC AuthenticateAndResolveUser(OzHttpApiV2Context context)
        {
            ArgumentNullException.ThrowIfNull(context);

            string authHeader = context.RawRequest.Context.Request.Headers["Authorization"];
            OzAuthenticationRequest authRequest = ParseAuthorizationHeader(authHeader);

            // Verification runs before user resolution, so a connection is never looked up or
            // created for credentials the provider rejects.
            VerifyWithAuthProvider(authRequest);

            return ResolveOrCreateUser(authRequest.Username);
        }

        private static OzAuthenticationRequest ParseAuthorizationHeader(string authHeader)
        {
            if (string.IsNullOrWhiteSpace(authHeader))
            {
                throw OzHttpApiV2Exception.Unauthorized("Missing Authorization header.");
            }

            // Scheme names match case-insensitively and need the trailing space, so 'bearer abc'
            // is accepted while a bare 'Bearer' falls through to the unsupported-scheme error.
            if (authHeader.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return ParseBearerToken(authHeader.Substring("Bearer ".Length).Trim());
            }

            if (authHeader.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return ParseBasicCredentials(authHeader.Substring("Basic ".Length).Trim());
            }

            throw OzHttpApiV2Exception.Unauthorized(
                "Unsupported Authorization scheme. Use Bearer or Basic authentication.");
        }

        private static OzAuthenticationRequest ParseBearerToken(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                throw OzHttpApiV2Exception.Unauthorized("Bearer token cannot be empty.");
            }

            // The token must map to a non-blank connection name, and the raw token is kept as the
            // API key so the provider can verify it.
            if (!OzPowerApiKey.TryGetConnectionId(token, out string username) || string.IsNullOrWhiteSpace(username))
            {
                throw OzHttpApiV2Exception.Unauthorized("Invalid Bearer token.");
            }

            return new OzAuthenticationRequest
            {
                ApiKey = token,
                Username = username
            };
        }

        private static OzAuthenticationRequest ParseBasicCredentials(string encodedCredentials)
        {
            if (!TryDecodeBasicHeader(encodedCredentials, out string username, out string password))
            {
                throw OzHttpApiV2Exception.Unauthorized("Malformed Basic authentication credentials.");
            }

            return new OzAuthenticationRequest
            {
                Username = username,
                Password = password
            };
        }

        private static bool TryDecodeBasicHeader(string encoded, out string username, out string password)
        {
            username = string.Empty;
            password = string.Empty;

            // Base64 always decodes to fewer bytes than it has characters, so a buffer of the
            // encoded length is large enough.
            Span<byte> buffer = new byte[encoded.Length];
            if (!Convert.TryFromBase64String(encoded, buffer, out int bytesWritten))
            {
                return false;
            }

            // The standard describes the Basic scheme to use the ISO-8859-1 encoding on credential values.
            // https://datatracker.ietf.org/doc/html/rfc7617#section-2.1
            string decoded = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(buffer[..bytesWritten]);
            int separator = decoded.IndexOf(':', StringComparison.Ordinal);
            // Splitting at the first colon lets the password contain colons: 'alice:pa:ss' gives
            // user 'alice' and password 'pa:ss'. A missing colon or a leading colon, which means
            // an empty username, returns false.
            if (separator <= 0)
            {
                return false;
            }

            username = decoded[..separator];
            password = decoded[(separator + 1)..];
            return !string.IsNullOrWhiteSpace(username);
        }

        private void VerifyWithAuthProvider(OzAuthenticationRequest authRequest)
        {
            OzAuthenticationProvider authProvider = _confAuthProvider?.AuthProvider?.Item;
            if (authProvider == null)
            {
                throw OzHttpApiV2Exception.Unauthorized("Authentication provider is not configured.");
            }

            OzAuthenticationResponse response = authProvider.Authenticate(authRequest);
            // Any status other than a successful login becomes a 401 carrying one generic message
            // for all three credential kinds.
            if (response.Status != OzAuthenticationStatus.UserSuccessfullyLoggedIn)
            {
                throw OzHttpApiV2Exception.Unauthorized("Invalid username, password, or API key.");
            }
        }

        private static OzC ResolveOrCreateUser(string rawUsername)
        {
            CyneTraStrings.GetUsernameAndDomainAndStation(rawUsername, out string baseUsername, out string domain, out string station);
            // The lookup key is the base username plus the domain, with localhost used for an
            // empty domain and the station part ignored. A name that splits into base 'bob' with
            // no domain is therefore looked up as 'bob@localhost'.
            string domainForKey = string.IsNullOrEmpty(domain) ? "localhost" : domain;

            string connectionKey = baseUsername + "@" + domainForKey;
            OzC user = OzConnectionManager.Instance[connectionKey];
            if (user != null)
            {
                return user;
            }

            // A newly registered user is named with the raw username as received, not with the
            // lookup key.
            var httpUser = new OzC_HttpUser
            {
                Name = rawUsername
            };
            OzConnectionManager.Instance.Add(httpUser);
            return httpUser;
        }
    }
}
