using Ozeki.Network;

namespace Ozeki.Camera
{
    /// <summary>
    /// Converts IP camera transport types to network transport types.
    /// </summary>
    internal static class CameraTransportTypeEx
    {
        /// <summary>
        /// Any value other than TCP maps to UDP, so UDP is also the fallback for unknown values.
        /// </summary>
        internal static TransportType AsTransportType(this CameraTransportType type)
        {
            switch (type)
            {
                case CameraTransportType.UDP: return TransportType.UDP;
                case CameraTransportType.TCP: return TransportType.TCP;
            }
            return TransportType.UDP;
        }
    }
}
