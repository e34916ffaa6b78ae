/*
 * Process-wide device count that DeviceEmulator stamps into each welcome message as "pos" and then
 * increments.
 */
namespace Ozeki
{
    /// <summary>Device counter.</summary>
    internal static class DeviceCounter
    {
        /// <summary>Number of devices.</summary>
        public static int DeviceCount { get; set; }


        static DeviceCounter()
        {
            DeviceCount = 0;
        }
    }
}
