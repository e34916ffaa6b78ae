using Ozeki.HttpApiV2.Models;

namespace Ozeki;

/// <summary>
/// Endpoint implementation for <c>GET /api/v2/media</c>.
/// </summary>
public sealed class OzListMediaEndpoint(OzMediaStorageService storage) : IOzHttpApiV2Endpoint
{
    private readonly OzMediaStorageService _storage = storage ?? throw new ArgumentNullException(nameof(storage));

    /// <summary>
    /// Initializes the endpoint with a default <see cref="OzMediaStorageService"/> instance.
    /// </summary>
    public OzListMediaEndpoint()
        : this(new OzMediaStorageService())
    {
    }

    /// <inheritdoc />
    public OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context)
    {
        ArgumentNullException.ThrowIfNull(context);
        var user = context.User ?? throw OzHttpApiV2Exception.Unauthorized("User context is not available.");
        // The current local time is the reference for deciding which items count as active. Items
        // judged inactive at this moment are left out of the list.
        var items = _storage.ListActiveMedia(user, DateTimeOffset.Now);
        // An empty list serializes as an empty JSON array, not null.
        var body = OzHttpApiV2Json.Serialize<List<OzMediaItem>>(items);
        return new OzHttpApiV2EndpointResult(200, body);
    }
}
