/*
 * Kinds of map change, each stored as one byte.
 */
namespace Ozeki
{
   public enum OzGoogleMapChangeType : byte
    {
        MarkerAdd = 0,
        MarkerDelete = 1,
        MarkerSet = 2,
        MapClear = 3,
    }
}
