/*
 * Holds one HID device's vendor and product IDs, device path, report byte lengths and open stream,
 * all filled in by the device manager during enumeration and OpenStream.
 */
using System.IO;

namespace Ozeki
{
    public class OzUSB_Device
    {
        public ushort Vid;

        public ushort Pid;

        public string UsbPath;

        public short inputBufferSize;

        public short outputBufferSize;

        public FileStream Stream;

        public OzUSB_Device()
        {
        }

        public OzUSB_Device(ushort vid, ushort pid, string url)
        {
            this.Vid = vid;
            this.Pid = pid;
            this.UsbPath = url;
        }

        public override string ToString()
        {
            return "Usb device (VID:" + this.Vid + ", PID:" + this.Pid + ")";
        }
    }
}
