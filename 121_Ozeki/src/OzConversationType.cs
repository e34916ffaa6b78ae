/*
 * Three conversation kinds: all, one-to-one, and group.
 */
namespace Ozeki
{
    internal enum OzConversationType
    {
        All, P2P, Group
    }
}
