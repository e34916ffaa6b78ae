/*
 * Keeps the list of Linux video devices. It is filled from /dev/video* entries at construction and
 * then kept current by PnPDeviceWatcher connect and disconnect events. GetLinuxCameraInfo reads
 * each device's capabilities through LinuxNativeApi, wraps every native call in
 * NativeExceptions.Try, and takes the numeric ID from the path. GetDevices hands out the live list
 * itself. Dispose detaches from the watcher before disposing the base.
 */
using Ozeki.Media;
using System;
using System.Collections.Generic;
using System.IO;
using Ozeki.Common;

namespace Ozeki.Camera
{
    internal class WebCameraFactoryLinux : AbstractWebCameraFactory
    {
        private List<VideoDeviceInfo> _devices;
        public WebCameraFactoryLinux()
        {
            _devices = new List<VideoDeviceInfo>();
            // GetDevicesLinux returns null when no video entries exist, so an empty list is used
            // instead.
            _devices = GetDevicesLinux() ?? new List<VideoDeviceInfo>();
            PnPDeviceWatcher.Instance.OnCameraChanged += PnPDeviceWatcher_OnCameraChanged;
        }

        private void PnPDeviceWatcher_OnCameraChanged(object? sender, OzPnPArgs e)
        {
            switch (e.State)
            {
                case OzPnPDeviceWatcherState.Connected:
                    AddCamera(e.ID);
                    break;
                case OzPnPDeviceWatcherState.Disconnected:
                    RemoveCamera(e.ID);
                    break;
            }
        }
        /// <summary>
        /// The watcher's ID is treated as the device path.
        /// </summary>
        private void AddCamera(string ID)
        {
            var info = GetLinuxCameraInfo(ID);
            _devices.Add(info);
        }

        /// <summary>
        /// Removes only the first device whose Name equals the ID. The loop breaks right after
        /// Remove, because continuing a foreach over a list that was just changed would throw.
        /// </summary>
        private void RemoveCamera(string ID)
        {
            foreach (var device in _devices)
            {
                if (device.Name.Equals(ID))
                {
                    _devices.Remove(device);
                    break;
                }
            }
        }

        private List<VideoDeviceInfo> GetDevicesLinux()
        {
            var res = new List<VideoDeviceInfo>();
            var cameras = Directory.GetFiles("/dev/", "video*");
            if (cameras.Length == 0)
            {
                return (null);
            }
            foreach (string camera in cameras)
            {
                res.Add(GetLinuxCameraInfo(camera));
            }
            return res;
        }

        private static VideoDeviceInfo GetLinuxCameraInfo(String fullpath)
        {
            // Only the last piece after splitting on 'o' is used. For example, "/dev/video0"
            // splits into "/dev/vide" and "0", giving ID 0. A tail that is not numeric makes
            // int.Parse throw.
            string[] pathsplit = fullpath.Split('o');
            IntPtr instance = IntPtr.Zero;
            var capabilities = new List<VideoCapabilities>();
            // Starts at 0, so if the native call never sets it, the capability loop does not run.
            int capabilityCount = 0;
            LinuxErrorCode status = LinuxErrorCode.SUCCESS;
            NativeExceptions.Try(
                () => { status = (LinuxErrorCode)LinuxNativeApi.CollectCapabilities(fullpath, out instance, ref capabilityCount); }
                );
            if (capabilityCount != 0 && status == LinuxErrorCode.SUCCESS)
            {
                for (int i = 0; i < capabilityCount; i++)
                {
                    // A height of -1 is a sentinel. An entry still at -1 after the call was not
                    // filled and is skipped.
                    capability cap = new capability { height = -1, width = -1, fps = 0 };
                    NativeExceptions.Try(
                        () => { cap = LinuxNativeApi.GetCapability(instance, i); }
                        );
                    if (cap.height != -1)
                    {
                        capabilities.Add(new VideoCapabilities(new OzResolution(cap.width, cap.height), cap.fps));
                    }
                }
            }
            VideoDeviceInfo vdi = new VideoDeviceInfo(int.Parse(pathsplit[pathsplit.Length - 1]), fullpath, fullpath, capabilities);
            // The native capability vector is released after the info is built, whether or not any
            // capabilities were read.
            NativeExceptions.Try(
                () => { LinuxNativeApi.DisposeCapabilityVector(instance); }
                );
            return vdi;
        }

        public override void Dispose()
        {
            PnPDeviceWatcher.Instance.OnCameraChanged -= PnPDeviceWatcher_OnCameraChanged;
            base.Dispose();
        }

        /// <summary>
        /// This returns the internal list, not a copy, so watcher events change what callers hold.
        /// </summary>
        public override List<VideoDeviceInfo> GetDevices()
        {
            return _devices;
        }

        protected override IWebCamera CreateCamera(VideoDeviceInfo info, OzResolution res, int framerate)
        {
            return new LinuxWebCamera(info, res, framerate);
        }
    }
}
