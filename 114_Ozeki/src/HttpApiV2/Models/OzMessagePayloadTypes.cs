/*
 * Holds the string values used for the text, binary and media payload kinds.
 */
namespace Ozeki.HttpApiV2.Models
{
    public static class OzMessagePayloadTypes
    {
        public const string Text = "text";
        public const string Binary = "binary";
        public const string Media = "media";
    }
}
