using Ozeki.Media;

namespace Ozeki.Media
{
    /// <summary>
    /// Extension methods for VideoDeviceInfo
    /// </summary>
    public static class VideoDeviceInfoEx
    {
        /// <summary>
        /// Transforms VideoDeviceInfo to InternalVideoDeviceInfo
        /// </summary>
        /// <param name="info">VideoDeviceInfo</param>
        /// <returns>InternalVideoDeviceInfo</returns>
        public static InternalVideoDeviceInfo AsInternalVideoDeviceInfo(this VideoDeviceInfo info)
        {
            // Capabilities are not carried over; CreateCamera queries them when it builds the
            // graph.
            return new InternalVideoDeviceInfo(info.DeviceID, info.Name, info.MonikerString);
        }

        /// <summary>
        /// Transforms InternalVideoDeviceInfo to VideoDeviceInfo
        /// </summary>
        /// <param name="info">InternalVideoDeviceInfo</param>
        /// <returns>VideoDeviceInfo</returns>
        public static VideoDeviceInfo AsVideoDeviceInfo(this InternalVideoDeviceInfo info)
        {
            // The capabilities list is shared by reference between both objects.
            return new VideoDeviceInfo(info.DeviceID, info.Name, info.MonikerString, info.Capabilities);
        }
    }
}
