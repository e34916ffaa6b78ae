namespace Ozeki
{
    /// <summary>
    /// How the remote party's certificate is checked: not at all, by the operating system's
    /// known authorities, or against an uploaded certificate.
    /// </summary>
    public enum OzSSLValidationEnum
    {
        [OzA_Description("Accept all certificates")]
        AcceptAll,
        [OzA_Description("System verified certificates")]
        SystemVerified,
        [OzA_Description("CA verified certificates")]
        CAVerified
    }
}
