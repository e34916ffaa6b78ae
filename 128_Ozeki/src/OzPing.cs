using System.Net.NetworkInformation;

namespace Ozeki
{
    /// <summary>
    /// ICMP echo to a host.
    /// </summary>
    public static class OzPing
    {
        public const int TimeoutInMs = 1000;

        /// <summary>
        /// True when the host answers the ping within the timeout.
        /// </summary>
        public static bool PingHost(string host)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    return ping.Send(host, TimeoutInMs).Status == IPStatus.Success;
                }
            }
            catch (PingException)
            {
                return false;
            }
        }
    }
}
