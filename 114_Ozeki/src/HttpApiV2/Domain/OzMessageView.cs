/*
 * Lists message detail levels; Unspecified is first, so it is the default value.
 */
namespace Ozeki.HttpApiV2.Domain
{
    public enum OzMessageView
    {
        Unspecified,
        Basic,
        StatusOnly,
        Full
    }
}
