/*
 * Finds HID devices through the SetupAPI and opens them for asynchronous reads and writes.
 * EnumerateUSBDevices walks each interface of the HID class. For each interface it calls
 * getDeviceInterfaceName, which gets the device path, briefly opens the device to read its vendor
 * and product IDs, and closes it again. OpenStream later reopens a device by that path and reads
 * its capabilities to learn the report lengths. It then wraps the handle in a FileStream stored on
 * the device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Ozeki
{
    public class OzUSB_DeviceManager
    {
        public static bool OpenStream(OzUSB_Device device, out string errorMessage)
        {
            // The handle is opened with the overlapped flag, which is why the FileStream below is
            // created with isAsync true; the two settings must agree.
            SafeFileHandle file = OzUSB_HidImports.CreateFile(
                device.UsbPath,
                FileAccess.ReadWrite,
                FileShare.ReadWrite,
                IntPtr.Zero,
                FileMode.Open,
                OzUSB_HidImports.EFileAttributes.Overlapped,
                IntPtr.Zero);

            IntPtr ptrToPreparsedData;
            // From here on the preparsed data belongs to this method and is freed on both the
            // failure and success paths below.
            if (!OzUSB_HidImports.HidD_GetPreparsedData(file.DangerousGetHandle(), out ptrToPreparsedData))
            {
                file.Close();
                errorMessage = "No response received from USB device";
                return false;
            }

            OzUSB_HidImports.HIDP_CAPS caps;
            // Only the exact status 0x00110000 counts as success; any other value frees the data,
            // closes the handle and reports failure.
            if (OzUSB_HidImports.HidP_GetCaps(ptrToPreparsedData, out caps) != 0x00110000)
            {
                OzUSB_HidImports.HidD_FreePreparsedData(ref ptrToPreparsedData);
                file.Close();
                errorMessage = "No CAPS for received from USB device";
                return false;
            }

            OzUSB_HidImports.HidD_FreePreparsedData(ref ptrToPreparsedData);

            device.inputBufferSize = caps.InputReportByteLength;
            device.outputBufferSize = caps.OutputReportByteLength;
            // Using the input report length as the buffer size keeps each read aligned to one
            // report. The stream takes over the handle, so the handle is not closed here.
            device.Stream = new FileStream(file, FileAccess.ReadWrite, device.inputBufferSize, true);

            errorMessage = "";
            return true;
        }

        public static List<OzUSB_Device> EnumerateUSBDevices()
        {
            List<OzUSB_Device> devices = new List<OzUSB_Device>();

            int index = 0;
            Guid guidHid;
            OzUSB_HidImports.HidD_GetHidGuid(out guidHid);

            IntPtr deviceClassHandle = OzUSB_HidImports.SetupDiGetClassDevs(ref guidHid, null, IntPtr.Zero, 18);
            OzUSB_HidImports.SP_DEVICE_INTERFACE_DATA diDataHidInterface = new OzUSB_HidImports.SP_DEVICE_INTERFACE_DATA();
            diDataHidInterface.cbSize = Marshal.SizeOf(diDataHidInterface);
            // The loop ends when the call returns false for the first index past the last
            // interface.
            while (OzUSB_HidImports.SetupDiEnumDeviceInterfaces(deviceClassHandle, IntPtr.Zero, ref guidHid, index, ref diDataHidInterface))
            {
                var device = getDeviceInterfaceName(deviceClassHandle, ref diDataHidInterface, index);
                if (device != null)
                {
                    devices.Add(device);
                }

                // The interface struct is rebuilt with cbSize set before each call, since the API
                // checks that field on every call.
                diDataHidInterface = new OzUSB_HidImports.SP_DEVICE_INTERFACE_DATA();
                diDataHidInterface.cbSize = Marshal.SizeOf(diDataHidInterface); index++;
            }

            // Releases the device information set obtained from SetupDiGetClassDevs.
            OzUSB_HidImports.SetupDiDestroyDeviceInfoList(deviceClassHandle);
            return devices;
        }

        private static OzUSB_Device getDeviceInterfaceName(IntPtr hDevInfo, ref OzUSB_HidImports.SP_DEVICE_INTERFACE_DATA diData, int index)
        {
            UInt32 cbsize;
            // Get the Size to see what we need to allocate
            OzUSB_HidImports.SetupDiGetDeviceInterfaceDetail(hDevInfo, ref diData, IntPtr.Zero, 0, out cbsize, IntPtr.Zero);
            // Allocate that Buffer
            OzUSB_HidImports.SP_DEVICE_INTERFACE_DETAIL_DATA diDetail = new OzUSB_HidImports.SP_DEVICE_INTERFACE_DETAIL_DATA();
            // cbSize must give the size of the fixed header as the native API sees it, not the
            // size of the managed struct, or the detail call fails.
            diDetail.cbSize = (uint)((IntPtr.Size == 8) ? 8 : 5);// 8 on x64, 5 on x86
            // Now fill it with the information on the actual device record
            if (OzUSB_HidImports.SetupDiGetDeviceInterfaceDetail(hDevInfo, ref diData, ref diDetail, cbsize, out cbsize, IntPtr.Zero))
            {
                string.Format("{0}, {1}, {2}", index, diDetail.DevicePath, Marshal.GetLastWin32Error());
                // The path is stored before the attributes are read, but if that read fails the
                // method returns null and the caller drops the device.
                OzUSB_Device device = new OzUSB_Device();
                device.UsbPath = diDetail.DevicePath;

                // The device is opened only to query its attributes and is closed on both outcomes
                // below.
                SafeFileHandle file = OzUSB_HidImports.CreateFile(
                    diDetail.DevicePath,
                    FileAccess.ReadWrite,
                    FileShare.ReadWrite,
                    IntPtr.Zero, FileMode.Open,
                    OzUSB_HidImports.EFileAttributes.Overlapped,
                    IntPtr.Zero);

                OzUSB_HidImports.HIDD_ATTRIBUTES HIDAttributes = new OzUSB_HidImports.HIDD_ATTRIBUTES();
                HIDAttributes.Size = Marshal.SizeOf(HIDAttributes);

                if (OzUSB_HidImports.HidD_GetAttributes(file.DangerousGetHandle(), ref HIDAttributes))
                {
                    // The IDs are narrowed to 16 bits to fit the device's ushort fields.
                    device.Pid = (UInt16)HIDAttributes.ProductID;
                    device.Vid = (UInt16)HIDAttributes.VendorID;
                    file.Close();

                    return device;
                }

                file.Close();
            }
            else
            {
                // A failed detail call aborts the whole enumeration with an exception naming the
                // interface index, rather than skipping that one device.
                throw new Exception("USB discovery failed on device " + index);
            }
            return null;
        }
    }
}
