namespace Ozeki
{
    /// <summary>
    /// A connection that places phone calls (the VoIP telephone and outside lines, which this build
    /// leaves out): a dialer job reaches its contacts on it by their phone numbers.
    /// </summary>
    public interface IOzPhoneLine
    {
    }
}
