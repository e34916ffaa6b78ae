namespace Ozeki;

/// <summary>
/// Immutable record capturing the successful resolution of an incoming HTTP path and verb
/// against the API v2 route graph, containing the bound endpoint handler and optional extracted parameters.
/// </summary>
/// <param name="MessageId">Extracted unescaped message ID, or null if not applicable to this route.</param>
/// <param name="Endpoint">The endpoint handler handling this route.</param>
/// <param name="MediaRelativePath">Extracted relative file path, or null if not applicable.</param>
/// <param name="MediaId">Extracted unescaped media ID, or null if not applicable.</param>
public readonly record struct OzHttpApiV2RouteMatch(
    string? MessageId,
    IOzHttpApiV2Endpoint Endpoint,
    string? MediaRelativePath = null,
    string? MediaId = null);
