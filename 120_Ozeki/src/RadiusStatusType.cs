namespace Ozeki
{
    /// <summary>
    /// Values of the Acct-Status-Type attribute (RFC 2866 5.1).
    /// </summary>
    public enum RadiusStatusType : uint
    {
        Unknown = 0,
        Start = 1,
        Stop = 2,
        InterimUpdate = 3,
        AccountingOn = 7,
        AccountingOff = 8
    }
}
