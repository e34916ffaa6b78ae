/*
 * Gives each accounting termination cause its attribute code on a uint base, so a plain cast
 * converts between them; Unknown takes 0, the value of an unset field, and the numbers must not
 * change.
 */
namespace Ozeki
{
    /// <summary>
    /// Values of the Acct-Terminate-Cause attribute (RFC 2866 5.10).
    /// </summary>
    public enum RadiusTerminateCauseType : uint
    {
        Unknown = 0,
        UserRequest = 1,
        LostCarrier = 2,
        LostService = 3,
        IdleTimeout = 4,
        SessionTimeout = 5,
        AdminReset = 6,
        AdminReboot = 7,
        PortError = 8,
        NasError = 9,
        NasRequest = 10,
        NasReboot = 11,
        PortUnneeded = 12,
        PortPreempted = 13,
        PortSuspended = 14,
        ServiceUnavailable = 15,
        Callback = 16,
        UserError = 17,
        HostRequest = 18
    }
}
