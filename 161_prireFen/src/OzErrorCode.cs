namespace prireFen
{
    /// <summary>
    /// Codes of the Parlay X connection's events; each value is the number its name carries.
    /// Ip091_TempBlocked is what a failed submit hands back to the server as its error code.
    /// </summary>
    public enum OzErrorCode
    {
        Ip001_StartupParlayX = 1,
        Ip009_ReceiptTimeOut = 9,
        Ip010_DelReceipt = 10,
        Ip091_TempBlocked = 91
    }
}
