namespace Ozeki
{
    /// <summary>
    /// RADIUS packet codes (RFC 2865, RFC 2866).
    /// </summary>
    public enum RadiusPacketType : byte
    {
        AccessRequest = 1,
        AccessAccept = 2,
        AccessReject = 3,
        AccountingRequest = 4,
        AccountingResponse = 5,
        AccessChallenge = 11,
        StatusServer = 12,
        StatusClient = 13
    }
}
