/*
 * Defines the fixed numeric codes of a USSD protocol: command identifiers, protocol versions and
 * operation types. Each enum sets an explicit underlying type, so a cast gives a value of a known
 * width.
 */
namespace vallaDex.Protocol.Components
{
    /// <summary>
    /// Backed by uint, so each command casts to a four-byte value.
    /// </summary>
    public enum CommandId : uint
    {
        UssdBind = 0x00000065,
        UssdUnBind = 0x00000066,
        UssdBindResp = 0x00000067,
        UssdUnBindResp = 0x00000068,
        UssdBegin = 0x0000006F,
        UssdContinue = 0x00000070,
        UssdEnd = 0x00000071,
        UssdAbort = 0x00000072,
        UssdSwitch = 0x00000074,
        UssdChargeInd = 0x00000075,
        UssdChargeIndResp = 0x00000076,
        UssdShake = 0x00000083,
        UssdShakeResp = 0x00000084
    }

    /// <summary>
    /// Backed by byte, so a cast gives a single byte.
    /// </summary>
    public enum UssdVersion : byte
    {
        PHASE1 = 0x10,
        PHASE2 = 0x20,
        PHASE2PLUS = 0x25
    }

    public enum UssdOpType : byte
    {
        Request = 0x01,
        Notify = 0x02,
        Response = 0x03,
        Release = 0x04
    }
}
