/*
 * Contract for a camera's network settings: HTTP, HTTPS and RTSP ports, the MAC address, and an
 * observable list of network configurations plus a default one. The Get methods return nothing, so
 * anything they load can only be seen through these properties. ApplyConfig takes no arguments and
 * acts on the state held here.
 */
using System.Collections.ObjectModel;

namespace Ozeki.Camera
{
    public interface ICameraNetworkManager
    {
        CameraPort HttpPort { get; set; }
        CameraPort HttpsPort { get; set; }
        CameraPort RtspPort { get; set; }

        string DeviceMacAddress { get; }

        ObservableCollection<CameraNetworkConfig> NetworkConfigurations { get; }
        CameraNetworkConfig DefaultConfig { get; }

        void GetPorts();
        void GetNetworkInfo();
        void GetHostName();
        void GetDNS();
        void GetNTP();

        void ApplyConfig();
    }
}
