/*
 * Message box kinds; only None, value 4, has no OzA_NiceTypeName label.
 */
namespace Ozeki;

public enum OzMessageBoxType : byte
{
    [OzA_NiceTypeName("Ok")]
    Ok = 0,

    [OzA_NiceTypeName("OkCancel")]
    OkCancel = 1,

    [OzA_NiceTypeName("YesNo")]
    YesNo = 2,

    [OzA_NiceTypeName("RetryCancel")]
    RetryCancel = 3,
    None = 4
}
