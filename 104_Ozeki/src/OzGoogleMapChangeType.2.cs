/*
 * Byte-sized enum naming marker add, delete and set, and map clear.
 */
using Ozeki;
using Ozeki;
using Ozeki;

namespace Ozeki
{
    public enum OzGoogleMapChangeType : byte
    {
        MarkerAdd,
        MarkerDelete,
        MarkerSet,
        MapClear
    }
}
