/*
 * Value record pairing a rewritten media URL with its media id.
 */
namespace Ozeki.HttpApiV2.Models;

public readonly record struct OzTransformedMediaUrl(string Url, string MediaId);
