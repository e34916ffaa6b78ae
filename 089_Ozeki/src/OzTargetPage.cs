/*
 * Link target names, each labeled with its own member name, with _blank first.
 */
namespace Ozeki;

public enum OzTargetPage : byte
{
    [OzA_NiceTypeName("_blank")]
    _blank = 0,
    [OzA_NiceTypeName("_self")]
    _self = 1,
    [OzA_NiceTypeName("_parent")]
    _parent = 2,
    [OzA_NiceTypeName("_top")]
    _top = 3
}
