/*
 * Deletes one stored media item of the authenticated user, chosen by the route's media ID, and
 * answers 204 with no body on success.
 */
namespace Ozeki;

/// <summary>
/// Endpoint implementation for <c>DELETE /api/v2/media/{mediaId}</c>.
/// </summary>
public sealed class OzDeleteMediaEndpoint(OzMediaStorageService storage) : IOzHttpApiV2Endpoint
{
    private readonly OzMediaStorageService _storage = storage ?? throw new ArgumentNullException(nameof(storage));

    /// <summary>
    /// Initializes the endpoint with a default <see cref="OzMediaStorageService"/> instance.
    /// </summary>
    public OzDeleteMediaEndpoint()
        : this(new OzMediaStorageService())
    {
    }

    /// <inheritdoc />
    public OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context)
    {
        ArgumentNullException.ThrowIfNull(context);
        var user = context.User ?? throw OzHttpApiV2Exception.Unauthorized("User context is not available.");
        var mediaId = context.Route.MediaId;
        // A malformed ID and a failed deletion both produce the same 404 message, so the response
        // does not show which check failed. The format check also keeps malformed IDs away from
        // the storage call.
        if (!OzMediaPathResolver.IsValidMediaId(mediaId))
        {
            throw OzHttpApiV2Exception.NotFound($"Media '{mediaId}' was not found.");
        }

        if (!_storage.TryDeleteUserMedia(user, mediaId))
        {
            throw OzHttpApiV2Exception.NotFound($"Media '{mediaId}' was not found.");
        }

        return new OzHttpApiV2EndpointResult(204, null);
    }
}
