/*
 * Contract for a device held by a device manager: its address, connect and disconnect, and
 * handling received PDUs.
 */
namespace Ozeki
{
    public interface IOzManagedDevice
    {
        OzDeviceManager DeviceManager { get; set; }

        string Address { get; set; }

        void Connect();
        void Disconnect(string reason = "");

        bool HandleDataReceived(OzPDU d);
    }
}
