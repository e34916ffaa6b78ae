/*
 * Claims HTTP requests whose path is /mcp and serves them through a freshly built MCP server. CORS
 * preflight requests are answered here with 204 and never reach authentication. Every other
 * request must carry Basic or Bearer credentials in the Authorization header. These credentials
 * are checked by the configured auth provider and then resolved to an MCP user connection. A
 * missing or rejected credential gives 401, and a valid login with no matching MCP user or user
 * config gives 403. A new OzMcpServer is created for each accepted request, with tools chosen by
 * that user's config, so this class keeps no MCP session state between requests.
 */
namespace Ozeki;

internal class OzHttpRequestFilter_Mcp : OzHttpRequestFilter, IDisposable
{
    /// <summary>
    /// Compared after trailing slashes are trimmed and ignoring case, so "/mcp/" and "/MCP" match
    /// while "/mcp/tools" does not.
    /// </summary>
    public const string PATH = "/mcp";

    public override string Name => "MCP";

    public readonly OzConf_WebServer Conf_WebServer;
    public readonly OzConf_AuthProvider Conf_AuthProvider;

    /// <summary>
    /// Empty by default, which makes IsCorsOriginAllowed reject every origin until the array is
    /// filled.
    /// </summary>
    public string[] CorsAllowedOrigins = Array.Empty<string>();

    /// <summary>
    /// Sent in full, comma-joined, as Access-Control-Allow-Methods on a successful preflight.
    /// </summary>
    public string[] CorsAllowedMethods = new[] { "GET", "POST" };

    /// <summary>
    /// Each name in Access-Control-Request-Headers must match one of these, ignoring case, or the
    /// preflight gets no allow headers.
    /// </summary>
    public string[] CorsAllowedHeaders = new[] { "authorization", "content-type", "mcp-protocol-version" };

    public OzHttpRequestFilter_Mcp(OzConf_WebServer conf_WebServer, OzConf_AuthProvider conf_AuthProvider)
    {
        Conf_WebServer = conf_WebServer;
        Conf_AuthProvider = conf_AuthProvider;
    }

    /// <summary>
    /// The filter holds nothing to release: a disposed filter is a stopped one.
    /// </summary>
    public void Dispose()
    {
        Stop();
    }

    #region ProcessHttpRequest

    public override bool ProcessHttpRequest(IOzHttpListenerContext context)
    {
        // Blocks on the async path with no cancellation. A failure therefore surfaces from Wait
        // wrapped in an AggregateException.
        var task = ProcessHttpRequestAsync(context, CancellationToken.None);
        task.Wait();
        return task.Result;
    }


    public override async Task<bool> ProcessHttpRequestAsync(IOzHttpListenerContext context, CancellationToken cancellationToken)
    {
        if (!string.Equals(context.Request.Url.AbsolutePath.TrimEnd('/'), PATH, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Returns true once the path matched, even when the reply was an error status, so the
        // request counts as consumed by this filter.
        await HandleHttpRequest(context, cancellationToken);
        return true;
    }

    #endregion

    #region Private methods

    private async Task HandleHttpRequest(IOzHttpListenerContext context, CancellationToken cancellationToken)
    {
        // Preflights carry no Authorization header, so they must be answered before the credential
        // check or they would all get 401.
        if (IsPreflightRequest(context.Request))
        {
            HandlePreflightRequest(context);
            return;
        }

        // Null covers a missing header, an unknown scheme, malformed Basic data, and a Bearer key
        // that maps to no connection id. All of these answer 401 with no body.
        var auth = TryGetCredentialsFromAuthHeader(context);
        if (auth == null)
        {
            context.Response.StatusCode = 401;
            context.Response.Close();
            return;
        }

        // The request holds either a username and password (Basic) or a username and API key
        // (Bearer); the provider decides which to check.
        var result = Conf_AuthProvider.AuthProvider.Item.Authenticate(auth);
        if (result.Status != OzAuthenticationStatus.UserSuccessfullyLoggedIn)
        {
            context.Response.StatusCode = 401;
            context.Response.Close();
            return;
        }

        // For Bearer logins this is the connection id taken from the key, not a name typed by the
        // client.
        var user = TryFindMcpUser(auth.Username);

        // 403 rather than 401: the login succeeded, but there is no MCP user connection to serve
        // it, or it has no config.
        if (user == null || user.ConfigOfImpl == null)
        {
            context.Response.StatusCode = 403;
            context.Response.Close();
            return;
        }

        // Built per request, so tool enablement changes in the user config apply to the next
        // request.
        var mcpServer = CreateMcpServer(user.ConfigOfImpl);

        await mcpServer.HandleContextAsync(context, cancellationToken, user);
    }

    private OzC_McpUser? TryFindMcpUser(string usernameAtDomain)
    {
        CyneTraStrings.GetUsernameAndDomain(usernameAtDomain, out var username, out var domain);

        if (string.IsNullOrEmpty(domain))
        {
            domain = "localhost";
        }

        // The as-cast yields null when the connection exists but is not an MCP user, which the
        // caller turns into 403.
        return OzConnectionManager.Instance[username + "@" + domain] as OzC_McpUser;
    }


    private static OzAuthenticationRequest? TryGetCredentialsFromAuthHeader(IOzHttpListenerContext context)
    {
        try
        {
            // Basic is tried first; for a Bearer header it returns null and the Bearer path runs
            // next.
            var creds = TryGetCredentialsFromAuthHeader_Basic(context);
            if (creds != null)
            {
                return new OzAuthenticationRequest
                {
                    Username = creds.Value.username,
                    Password = creds.Value.password
                };
            }

            var apiKey = TryGetCredentialsFromAuthHeader_Bearer(context);
            if (!string.IsNullOrWhiteSpace(apiKey))
            {
                // A key whose connection id cannot be extracted falls through to null, and the
                // caller answers 401.
                if (OzPowerApiKey.TryGetConnectionId(apiKey, out var username))
                {
                    return new OzAuthenticationRequest
                    {
                        Username = username,
                        ApiKey = apiKey
                    };
                }
            }

            return null;
        }
        catch
        {
            // Any unexpected failure while reading credentials is treated as no credentials.
            return null;
        }
    }

    private static (string username, string password)? TryGetCredentialsFromAuthHeader_Basic(IOzHttpListenerContext context)
    {
        try
        {
            var authHeader = context.Request.Headers["Authorization"];
            if (string.IsNullOrWhiteSpace(authHeader))
            {
                return null;
            }

            // The scheme check ignores case, so "basic " is accepted too.
            if (!authHeader.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var encoded = authHeader.Substring("Basic ".Length).Trim();
            if (string.IsNullOrWhiteSpace(encoded))
            {
                return null;
            }

            // Invalid Base64 throws FormatException, which the catch below turns into null.
            var bytes = Convert.FromBase64String(encoded);
            var decoded = System.Text.Encoding.UTF8.GetString(bytes);

            // The split happens at the first colon only, so a password may contain colons:
            // "u:pa:ss" gives username "u" and password "pa:ss". Data with no colon is rejected.
            var idx = decoded.IndexOf(':');
            if (idx < 0)
            {
                return null;
            }

            var username = decoded.Substring(0, idx);
            var password = decoded.Substring(idx + 1);

            return (username, password);
        }
        catch
        {
            return null;
        }
    }

    private static string? TryGetCredentialsFromAuthHeader_Bearer(IOzHttpListenerContext context)
    {
        try
        {
            var authHeader = context.Request.Headers["Authorization"];
            if (string.IsNullOrWhiteSpace(authHeader))
            {
                return null;
            }
            if (!authHeader.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            // The text after the scheme is trimmed, so extra spaces before or after the key are
            // ignored.
            var token = authHeader.Substring("Bearer ".Length).Trim();
            if (string.IsNullOrWhiteSpace(token))
            {
                return null;
            }
            return token;
        }
        catch
        {
            return null;
        }
    }

    #endregion

    #region Creation

    private OzMcpServer CreateMcpServer(OzConf_C_McpUser conf_C_McpUser)
    {
        // This fixed identity is what the initialize request reports back to the client as
        // serverInfo.
        var serverInfo = new OzMcpImplementation
        {
            Name = "ozekisms_mcp",
            Version = "1.0.0",
            Title = "Ozeki SMS MCP server"
        };

        var mcpServer = new OzMcpServer
        {
            LogSource = LogSource,

            LogHttpRequests = Conf_WebServer.LogHttpRequests,

            ServerInfo = serverInfo,
            Instructions = conf_C_McpUser.Instructions
        };

        mcpServer.LogSource = LogSource;

        // Tools are registered only when enabled; with both flags off, tools/list returns an empty
        // array and every tools/call fails as an unknown tool.
        if (conf_C_McpUser.IsToolSendSmsEnabled)
        {
            mcpServer.AddTool(new OzMcpServerTool_SendSms { Config = conf_C_McpUser });
        }

        if (conf_C_McpUser.IsToolListIncomingsEnabled)
        {
            mcpServer.AddTool(new OzMcpServerTool_ListIncomings { Config = conf_C_McpUser });
        }

        return mcpServer;
    }

    #endregion

    #region Cors

    private static bool IsPreflightRequest(IOzHttpListenerRequest httpRequest)
    {
        // A preflight needs OPTIONS plus both the Access-Control-Request-Method and Origin
        // headers. A bare OPTIONS falls through to authentication and then to the MCP server.
        if (!string.Equals(httpRequest.HttpMethod, "OPTIONS", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var headers = httpRequest.Headers;
        if (headers["Access-Control-Request-Method"] == null)
        {
            return false;
        }

        if (headers["Origin"] == null)
        {
            return false;
        }

        return true;
    }

    private void HandlePreflightRequest(IOzHttpListenerContext context)
    {
        try
        {
            // Each failed check throws into the catch below, so a rejected preflight still gets
            // 204 but no Access-Control headers, and the browser then refuses the real request.
            var origin = context.Request.Headers["Origin"] ?? throw new Exception("Missing Origin header in preflight request.");

            if (!IsCorsOriginAllowed(origin))
            {
                throw new Exception("Origin not allowed in preflight request.");
            }

            var method = context.Request.Headers["Access-Control-Request-Method"] ?? throw new Exception("Missing Access-Control-Request-Method header in preflight request.");
            if (!IsCorsMethodAllowed(method))
            {
                throw new Exception("Requested method not allowed in preflight request.");
            }

            var requestedHeaders = context.Request.Headers["Access-Control-Request-Headers"];

            // When the browser asks for no extra headers, the header check is skipped entirely.
            if (requestedHeaders != null && !AreCorsHeadersAllowed(requestedHeaders))
            {
                throw new Exception("Requested headers not allowed in preflight request.");
            }

            // The request's own origin is echoed back, even when the match came from a "*" entry.
            context.Response.AddHeader("Access-Control-Allow-Origin", origin);
            context.Response.AddHeader("Access-Control-Allow-Methods", string.Join(",", CorsAllowedMethods));

            if (requestedHeaders != null)
            {
                // The whole allowed list is returned, not just the headers that were requested.
                context.Response.AddHeader("Access-Control-Allow-Headers", string.Join(",", CorsAllowedHeaders));
            }

            // Lets the browser cache this preflight answer for 600 seconds.
            context.Response.AddHeader("Access-Control-Max-Age", "600");
        }
        catch (Exception)
        {
            // ignore
        }

        // Reached on both success and failure; the presence of the allow headers is what tells the
        // browser the outcome.
        context.Response.StatusCode = 204;
        context.Response.Close();
    }

    /// <summary>
    /// Checks the CORS allowed origins.
    /// </summary>
    /// <param name="origin">The origin to check.</param>
    /// <returns>True if the origin is allowed, false otherwise.</returns>
    private bool IsCorsOriginAllowed(string origin)
    {
        if (CorsAllowedOrigins == null
            || CorsAllowedOrigins.Length == 0)
        {
            // An empty list denies every origin, so CORS stays off until origins are configured.
            return false;
        }

        if (CorsAllowedOrigins.Contains("*"))
        {
            return true;
        }

        return CorsAllowedOrigins.Contains(origin, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Checks the CORS allowed methods.
    /// </summary>
    /// <param name="method">The method to check.</param>
    /// <returns>True if the method is allowed, false otherwise.</returns>
    private bool IsCorsMethodAllowed(string method)
    {
        if (CorsAllowedMethods == null
            || CorsAllowedMethods.Length == 0)
        {
            return false;
        }

        if (CorsAllowedMethods.Contains("*"))
        {
            return true;
        }

        // With the default list, a preflight asking for PUT is rejected while "post" is accepted.
        return CorsAllowedMethods.Contains(method, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Checks the CORS allowed headers.
    /// </summary>
    /// <param name="headers">The headers to check.</param>
    /// <returns>True if the headers are allowed, false otherwise.</returns>
    private bool AreCorsHeadersAllowed(string headers)
    {
        if (CorsAllowedHeaders == null
            || CorsAllowedHeaders.Length == 0)
        {
            return false;
        }

        if (CorsAllowedHeaders.Contains("*"))
        {
            return true;
        }

        // The requested list is split on commas and trimmed: "Content-Type, Authorization" passes,
        // but adding "x-custom" rejects the whole set.
        var requestHeaders = headers.Split(',').Select(h => h.Trim());

        return requestHeaders.All(h => CorsAllowedHeaders.Contains(h, StringComparer.OrdinalIgnoreCase));
    }

    #endregion
}
