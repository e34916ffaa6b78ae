/*
 * Message box outcome as a byte: Ok is 0 and Cancel is 1.
 */
namespace Ozeki;

public enum OzMessageBoxResult : byte
{
    [OzA_NiceTypeName("Ok")]
    Ok = 0,
    [OzA_NiceTypeName("Cancel")]
    Cancel = 1
}
