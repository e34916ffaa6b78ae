/*
 * Queries DirectShow through COM for video capture devices and for the frame sizes and rates each
 * one offers. GetDevices walks the system device enumerator's video input category, records each
 * moniker as an InternalVideoDeviceInfo numbered in enumeration order, then calls GetCapabilities
 * for each moniker string. GetCapabilities binds the moniker to a source filter through
 * CreateFilter, asks a capture graph builder for the capture pin's IAMStreamConfig, and
 * FromStreamConfig reads each capability entry through CreateVideoCapabilities, keeping one per
 * resolution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Ozeki.Media
{
    /// <summary>
    /// Class for accessing the COM API
    /// </summary>
    internal static class VideoCOMHelper
    {
        /// <summary>
        /// GetStreamCaps fills config and allocates mediaType, which is disposed in finally even
        /// when the call fails. The rate comes from the shortest frame interval, in 100-nanosecond
        /// units, so it is the highest rate the entry allows: a MinFrameInterval of 333333 gives
        /// 10000000 / 333333 = 30 frames per second, truncated.
        /// </summary>
        internal static VideoCapabilities CreateVideoCapabilities(IAMStreamConfig videoStreamConfig, int index)
        {
            AMMediaType mediaType = null;
            VideoStreamConfigCaps config = new VideoStreamConfigCaps();
            Ozeki.OzResolution frameSize;
            int framerate;
            try
            {
                int hr = videoStreamConfig.GetStreamCaps(index, out mediaType, config);
                if (hr != 0)
                {
                    Marshal.ThrowExceptionForHR(hr);
                }

                frameSize = new Ozeki.OzResolution(config.InputSize.Width, config.InputSize.Height);
                framerate = (int)(10000000 / config.MinFrameInterval);
            }
            finally
            {
                if (mediaType != null)
                {
                    mediaType.Dispose();
                }
            }

            return new VideoCapabilities(frameSize, framerate);
        }

        /// <summary>
        /// Throws on a null config, a failed HRESULT, a device reporting no entries, or a
        /// capability structure larger than VideoStreamConfigCaps, since such entries would not fit
        /// the structure passed to GetStreamCaps.
        /// </summary>
        internal static List<VideoCapabilities> FromStreamConfig(IAMStreamConfig videoStreamConfig)
        {
            if (videoStreamConfig == null)
            {
                throw new ArgumentNullException("VideoStreamConfig cannot be null.");
            }

            int count;
            int size;

            int hr = videoStreamConfig.GetNumberOfCapabilities(out count, out size);
            if (hr != 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            if (count <= 0)
            {
                throw new NotSupportedException("This video device does not report capabilities.");
            }

            if (size > Marshal.SizeOf(typeof(VideoStreamConfigCaps)))
            {
                throw new NotSupportedException("Unable to retrieve video device capabilities. This video device requires a larger VideoStreamConfigCaps structure.");
            }

            Dictionary<uint, VideoCapabilities> dictCapabilities = new Dictionary<uint, VideoCapabilities>();
            for (int i = 0; i < count; i++)
            {
                VideoCapabilities item = CreateVideoCapabilities(videoStreamConfig, i);
                // The key packs height into the upper 16 bits and width into the lower: 640x480
                // gives (480 << 16) | 640 = 0x01E00280. Only the first entry of each size is kept,
                // so later entries at the same size with other rates are dropped.
                uint key = (uint)(((item.Resolution.Height << 16) | item.Resolution.Width));
                if (!dictCapabilities.ContainsKey(key))
                {
                    dictCapabilities.Add(key, item);
                }
            }

            return dictCapabilities.Select(kvp => kvp.Value).ToList();
        }

        #region Helper Code - Get Video Capabilities

        /// <summary>
        /// Opens the device only long enough to read its capabilities. Any exception, from a failed
        /// filter creation to FromStreamConfig rejecting the device, is swallowed and an empty list
        /// is returned, because capabilities is replaced only by a successful FromStreamConfig; the
        /// finally block releases the filter, builder and stream config in every case.
        /// </summary>
        internal static List<VideoCapabilities> GetCapabilities(string deviceMoniker)
        {
            object filterObj = null;
            object builderObj = null;
            object vControlObj = null;
            var capabilities = new List<VideoCapabilities>();
            try
            {
                // Create the source filter
                filterObj = CreateFilter(deviceMoniker);
                if (filterObj == null)
                    throw new ApplicationException("Cannot create source filter.");

                IBaseFilter obj_source_filter = filterObj as IBaseFilter;

                Type type = Type.GetTypeFromCLSID(CLSID.CaptureGraphBuilder2);
                if (type == null)
                    throw new ApplicationException("Cannot create capture graph builder.");

                builderObj = Activator.CreateInstance(type);

                // Get video stream config
                ICaptureGraphBuilder graphBuilder = builderObj as ICaptureGraphBuilder;

                // If the builder lacks this interface, vControlObj stays null and the empty list
                // is returned.
                if (graphBuilder != null)
                {
                    graphBuilder.FindInterface(PinCategory.Capture, MediaMajorTypes.Video,
                    obj_source_filter, typeof(IAMStreamConfig).GUID, out vControlObj);
                }

                if (vControlObj != null)
                {
                    IAMStreamConfig ivControl = vControlObj as IAMStreamConfig;
                    if (ivControl == null)
                    {
                        return capabilities;
                    }
                    capabilities = FromStreamConfig(ivControl);
                }

            } catch (Exception)
            {

            }
            finally
            {
                if (filterObj != null)
                {
                    Marshal.ReleaseComObject(filterObj);
                    filterObj = null;
                }
                
                if (builderObj != null)
                {
                    Marshal.ReleaseComObject(builderObj);
                    builderObj = null;
                }

                if (vControlObj != null)
                {
                    Marshal.ReleaseComObject(vControlObj);
                    vControlObj = null;
                }
            }
            return capabilities;
        }
        
        #region Helper Funtions

        /// <summary>
        /// Parses a display name into a moniker and binds it to an IBaseFilter. Returns null when
        /// the bind context or the parse fails or binding throws. The moniker and bind context are
        /// released here; the returned filter belongs to the caller, who must release it with
        /// Marshal.ReleaseComObject.
        /// </summary>
        internal static object CreateFilter(string filterMoniker)
        {
            object filterObj = null;
            IBindCtx bindCtx;
            int chEaten = 0;

            if (VideoInterop.CreateBindCtx(0, out bindCtx) != 0)
                return null;

            IMoniker moniker;
            if (VideoInterop.MkParseDisplayName(bindCtx, filterMoniker, ref chEaten, out moniker) == 0)
            {
                try
                {
                    Guid id = typeof(IBaseFilter).GUID;
                    moniker.BindToObject(null, null, ref id, out filterObj);
                    
                }
                catch 
                { 

                }
                Marshal.ReleaseComObject(moniker);
            }
            Marshal.ReleaseComObject(bindCtx);

            return filterObj;
        }

        #endregion

        /// <summary>
        /// Returns all available video capturing devices.
        /// </summary>
        /// <returns>List of available video capturing devices.</returns>
        public static List<VideoDeviceInfo> GetDevices()
        {
            // Works in two phases: the loop records each moniker's info and releases the moniker
            // at once, and capabilities are read only after the enumerator objects are released,
            // by opening each device again through GetCapabilities. An exception while enumerating
            // keeps the devices found so far.
            var devInfo = new List<InternalVideoDeviceInfo>();
            var result = new List<VideoDeviceInfo>();
            object devEnumObj = null;
            IMoniker[] moniker = new IMoniker[1];
            IEnumMoniker devMoniker = null;
            // Find system device enumerator
            try
            {
                Type type;
                if ((type = Type.GetTypeFromCLSID(CLSID.SystemDeviceEnum)) == null)
                {
                    // Failed to get the system device enumerator type, return without doing anything
                    return result;
                }
                else
                {
                    // Create the system device enumerator.
                    devEnumObj = Activator.CreateInstance(type);

                    ICreateDevEnum devEnum = devEnumObj as ICreateDevEnum;

                    // Enumerate the devices of the video input category.
                    Guid catGuid = CLSID.VideoInputDevice; // Look for the Camera Category
                    // CreateClassEnumerator returns a nonzero code such as S_FALSE when the
                    // category is empty, and the empty list is returned then.
                    if (devEnum != null && devEnum.CreateClassEnumerator(ref catGuid, out devMoniker, 0) != 0)
                    {
                        // Failed to get devices, return nothing
                        return result;
                    }
                }

                // Collect the information of every device the enumerator returns.
                int index = 0;
                while (true)
                {
                    // Get next object
                    if (devMoniker != null && (devMoniker.Next(1, moniker, IntPtr.Zero) != 0 || moniker[0] == null))
                    {
                        break;
                    }

                    // index becomes the DeviceID, so IDs start at 0 and follow enumeration order;
                    // plugging in or removing a device can shift the IDs of the others between
                    // calls.
                    var monikerInfo = InternalVideoDeviceInfo.CreateInfoFromIMoniker(index, moniker[0]);

                    // Add it to the device info list
                    devInfo.Add(monikerInfo);

                    // Release the moniker information, since info has been stored and isn't needed anymore. Otherwise locks the moniker information.
                    Marshal.ReleaseComObject(moniker[0]);
                    moniker[0] = null;
                    
                    // Increase moniker information index by one.
                    index++;
                }
            }
            catch (Exception)
            {
                // Continue with the devices found so far.
            }
            finally
            {
                // Finally release camera device objects.
                if (devEnumObj != null)
                {
                    Marshal.ReleaseComObject(devEnumObj);
                    devEnumObj = null;
                }

                if (devMoniker != null)
                {
                    Marshal.ReleaseComObject(devMoniker);
                    devMoniker = null;
                }

                if (moniker[0] != null)
                {
                    Marshal.ReleaseComObject(moniker[0]);
                    moniker[0] = null;
                }

            }

            foreach (var info in devInfo)
            {
                // Get Device capabilities
                var capabilities = VideoCOMHelper.GetCapabilities(info.MonikerString);
                // A device whose capabilities couldn't be read still appears, with an empty list.
                info.SetCapabilities(capabilities);
                result.Add(info.AsVideoDeviceInfo());
            }
                                   
            return result;
        }



        #endregion

    }
}
