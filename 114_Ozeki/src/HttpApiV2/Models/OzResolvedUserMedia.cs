/*
 * Value record bundling a media id with its file path and metadata.
 */
namespace Ozeki.HttpApiV2.Models;

public readonly record struct OzResolvedUserMedia(string MediaId, string FullFilePath, OzMediaMetadata Metadata);
