/*
 * Wraps a VideoCaptureDevice as a VideoSender. Each captured frame is given a timestamp and sent
 * on as RGB24 VideoData through SendMediaData. Both constructors call Initialize, which creates
 * the TimeMapper and the device and then subscribes to its ImageCaptured, Unpluged and Stopped
 * events. Start and Stop (with Connect and Disconnect as aliases) drive the device, and state
 * changes flow through OnStateChanged. Most properties read from the device and fall back to -1,
 * an empty string, null or 640x480 when the device or its DeviceInfo is missing. Dispose nulls the
 * device, so these fallbacks also apply after disposal.
 */
using Ozeki.Media;
using System;
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.Camera
{
    public class WebCamera : VideoSender, IWebCamera
    {
        /// <summary>
        /// Null when the public constructor found no device, and again after Dispose. Every member
        /// checks it before use.
        /// </summary>
        private VideoCaptureDevice _captureDevice;

        /// <summary>
        /// Started on the first captured frame, so time is measured from that frame rather than
        /// from construction.
        /// </summary>
        private readonly System.Diagnostics.Stopwatch _frameClock = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// Created in Initialize. It takes each frame's millisecond delta and supplies the
        /// timestamp for the outgoing frame.
        /// </summary>
        private TimeMapper _timeMapper;
        /// <summary>
        /// Stopwatch reading at the previous frame. It starts at 0, so the first delta is the time
        /// elapsed since the clock started.
        /// </summary>
        private long _lastMillisec = 0;

        public event EventHandler StateChanged;

        /// <summary>
        /// State as an int. It keeps the enum's default value until OnStateChanged first runs.
        /// </summary>
        public int StateCode
        {
            get { return (int)State; }
        }

        /// <summary>
        /// Only OnStateChanged assigns this.
        /// </summary>
        public CameraState State { get; private set; }

        public event EventHandler<CameraStateEventArgs> CameraStateChanged;

        public IAudioSender AudioChannel { get; private set; }

        /// <summary>
        /// The camera is itself the VideoSender, so the video channel is this object.
        /// </summary>
        public IVideoSender VideoChannel { get { return this; } }

        /// <summary>
        /// Returns -1 both when there is no capture device and when the device has no DeviceInfo.
        /// </summary>
        public int DeviceID
        {
            get
            {
                if (_captureDevice == null)
                {
                    return -1;
                }
                else
                {
                    if (_captureDevice.DeviceInfo == null)
                    {
                        return -1;
                    }
                    else
                    {
                        return _captureDevice.DeviceInfo.DeviceID;
                    }
                }
            }
            private set
            { }
        }

        /// <summary>
        /// Empty string when the device or its DeviceInfo is missing.
        /// </summary>
        public String Moniker
        {
            get
            {
                if (_captureDevice == null)
                {
                    return string.Empty;
                }
                else
                {
                    if (_captureDevice.DeviceInfo != null) return _captureDevice.DeviceInfo.MonikerString;
                    else return string.Empty;
                }
            }
            private set
            { }
        }

        /// <summary>
        /// Empty string without a device or DeviceInfo. Host and ToString build on this value.
        /// </summary>
        public string DeviceName
        {
            get
            {
                if (_captureDevice == null)
                {
                    return string.Empty;
                }
                else
                {
                    if (_captureDevice.DeviceInfo != null) return _captureDevice.DeviceInfo.Name;
                    else return string.Empty;
                }
            }
            private set
            { }
        }

        /// <summary>
        /// Returns null, not an empty list, when the device or its DeviceInfo is missing, so
        /// callers must check for null.
        /// </summary>
        public List<VideoCapabilities> Capabilities
        {
            get
            {
                if (_captureDevice == null)
                {
                    return null;
                }
                else
                {
                    if (_captureDevice.DeviceInfo != null) return _captureDevice.DeviceInfo.Capabilities;
                    else return null;
                }
            }
            private set
            { }
        }

        /// <summary>
        /// Falls back to 640x480 when there is no device or the device's FrameSize is null.
        /// </summary>
        public OzResolution Resolution
        {
            get
            {
                if (_captureDevice == null)
                {
                    return new OzResolution(640, 480);
                }
                else
                {
                    return _captureDevice.FrameSize != null ? _captureDevice.FrameSize : new OzResolution(640, 480);
                }
            }
            // Writes are dropped silently when there is no device or the value is null.
            set
            {
                if (_captureDevice == null)
                {
                    return;
                }
                else
                {
                    if (value == null)
                    {
                        return;
                    }
                    else
                    {
                        _captureDevice.FrameSize = value;
                    }
                }
            }
        }

        /// <summary>
        /// -1 signals that there is no device.
        /// </summary>
        public float CurrentFrameRate
        {
            get
            {
                if (_captureDevice == null)
                {
                    return -1;
                }
                else
                {
                    return _captureDevice.CurrentFrameRate;
                }
            }
        }

        /// <summary>
        /// Reads -1 without a device, and writes are ignored in that case.
        /// </summary>
        public int DesiredFrameRate
        {
            get
            {
                if (_captureDevice == null)
                {
                    return -1;
                }
                else
                {
                    return _captureDevice.DesiredFrameRate;
                }
            }
            set
            {
                if (_captureDevice == null)
                {
                    return;
                }
                else
                {
                    _captureDevice.DesiredFrameRate = value;
                }
            }
        }

        /// <summary>
        /// The device name serves as the host, so this is empty when no device is present.
        /// </summary>
        public string Host
        {
            get
            {
                return DeviceName;
            }
        }

        /// <summary>
        /// Always empty. The same holds for Password below.
        /// </summary>
        public string UserName
        {
            get
            {
                return string.Empty;
            }
        }

        public string Password
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// False without a device; otherwise the device's own flag.
        /// </summary>
        public bool Capturing
        {
            get
            {
                return _captureDevice != null && _captureDevice.Capturing;
            }
        }

        public bool Initialized
        {
            get
            {
                return _captureDevice != null && _captureDevice.Initialized;
            }
        }

        /// <summary>
        /// Construction of USB Camera.
        /// </summary>
        /// <param name="deviceInfo"></param>
        public WebCamera(VideoDeviceInfo? deviceInfo = null)
        {
            // With no info given, the first entry of WebCameraFactory.GetDevices is used. If that
            // list is empty, Initialize never runs and _captureDevice stays null, so Start then
            // reports Error.
            if (deviceInfo == null)
            {
                var devices = WebCameraFactory.GetDevices();
                if (devices.Count > 0)
                {
                    Initialize(devices[0], null, 0);
                }
            }
            else
            {
                Initialize(deviceInfo, null, 0);
            }
        }

        /// <summary>
        /// Used by WebCameraFactoryWindows.CreateCamera to pass the requested resolution and frame
        /// rate straight to the device.
        /// </summary>
        internal WebCamera(VideoDeviceInfo info, OzResolution resolution, int frameRate)
        {
            Initialize(info, resolution, frameRate);

        }

        /// <summary>
        /// The TimeMapper is created before ImageCaptured is subscribed, because the frame handler
        /// dereferences it. The public constructor passes a null resolution and a frame rate of 0
        /// here.
        /// </summary>
        private void Initialize(VideoDeviceInfo info, OzResolution resolution, int frameRate)
        {
            _timeMapper = new TimeMapper();
            _captureDevice = new VideoCaptureDevice(info.AsInternalVideoDeviceInfo(), resolution, frameRate);
            _captureDevice.ImageCaptured += CaptureDevice_ImageCaptured;

            _captureDevice.Unpluged += _captureDevice_Unpluged;
            _captureDevice.Stopped += _captureDevice_Stopped;
        }



        /// <summary>
        /// Closed is set only here, so a Stop call reaches Closed only when the device raises
        /// Stopped.
        /// </summary>
        private void _captureDevice_Stopped(object? sender, EventArgs e)
        {
            OnStateChanged(CameraState.Closed);
        }

        /// <summary>
        /// An unplugged device is handled as a normal Stop.
        /// </summary>
        private void _captureDevice_Unpluged(object? sender, EventArgs e)
        {
            Stop();
        }


        /// <summary>
        /// Turns each captured frame into VideoData. Example: frames arrive at stopwatch readings
        /// 0, 33 and 67 ms. The deltas are 0, 33 and 34, and each is added to the TimeMapper.
        /// </summary>
        private void CaptureDevice_ImageCaptured(object? sender, VideoCaptureEventArgs e)
        {
            if (!_frameClock.IsRunning)
            {
                _frameClock.Start();
            }

            var currentSampleTimeMs = _frameClock.ElapsedMilliseconds;
            // The delta is taken against the previous frame before _lastMillisec is overwritten.
            // Reversing these two lines would make every delta 0.
            var deltaMsec = currentSampleTimeMs - _lastMillisec;
            _lastMillisec = currentSampleTimeMs;

            _timeMapper.IncrementExternalTime((int)deltaMsec);

            var currentTime = _timeMapper.SystemTime;

            // The size comes from each frame's event data rather than from Resolution, so the
            // format matches the bytes actually delivered.
            var res = new OzResolution(e.Width, e.Height);

            // Frames are tagged as RGB24 at the device's CameraFrameRate, with the mapped system
            // time as the timestamp.
            var data = new VideoData(new VideoFormat(VideoType.VIDEO_RGB24, _captureDevice.CameraFrameRate, res, OzPixelFormat.RGB24), e.SampleData, currentTime);

            this.SendMediaData(data);
        }

        public event EventHandler<EventArgs> Disposed;

        /// <summary>
        /// The handlers are unsubscribed before the device is disposed, so no frame or Stopped
        /// callback reaches this object during teardown. A second call skips this block but still
        /// calls base.Dispose and raises Disposed again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_captureDevice != null)
            {
                _captureDevice.ImageCaptured -= CaptureDevice_ImageCaptured;
                _captureDevice.Unpluged -= _captureDevice_Unpluged;
                _captureDevice.Stopped -= _captureDevice_Stopped;

                _captureDevice.Dispose();
                _captureDevice = null;
            }

            base.Dispose(disposing);

            // The delegate is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave it null.
            var disposed = Disposed;
            if (disposed != null)
            {
                disposed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Does nothing and raises no event if the device is already capturing. With no device it
        /// reports Error. Otherwise Connected is raised after the device's Start returns.
        /// </summary>
        public void Start()
        {
            if (_captureDevice != null && _captureDevice.Capturing){
                return;
            }

            if (_captureDevice == null)
            {
                OnStateChanged(CameraState.Error);
            }
            else
            {
                _captureDevice.Start();
                OnStateChanged(CameraState.Connected);
            }
        }

        /// <summary>
        /// Returns early if the device exists but is not capturing. With no device it reports
        /// Error. A successful stop raises no state change here; Closed comes later from the
        /// Stopped handler.
        /// </summary>
        public void Stop()
        {
            if (_captureDevice != null && !_captureDevice.Capturing)
            {
                return;
            }

            if (_captureDevice == null)
            {
                OnStateChanged(CameraState.Error);
            }
            else
            {
                _captureDevice.Stop();
            }
        }

        public void Connect()
        {
            Start();
        }

        public void Disconnect()
        {
            Stop();
        }

        /// <summary>
        /// Does nothing without a device. Otherwise it passes IntPtr.Zero as the pointer argument
        /// of the device's dialog call.
        /// </summary>
        public void DisplayPropertiesWindow()
        {
            if (_captureDevice == null)
            {
                return;
            }
            _captureDevice.DisplayPropertiesWindow(IntPtr.Zero);
        }

        /// <summary>
        /// State is assigned before either event fires, so handlers read the new value.
        /// CameraStateChanged fires first, then StateChanged, and each delegate is copied to a
        /// local before the null check.
        /// </summary>
        private void OnStateChanged(CameraState state)
        {
            State = state;
            var tmp = CameraStateChanged;
            if (tmp != null)
            {
                tmp(this, new CameraStateEventArgs(state));
            }

            EventHandler tmp2 = StateChanged;
            if (tmp2 != null)
                tmp2(this, EventArgs.Empty);
        }

        /// <summary>
        /// With no device this yields "[USB] " followed by an empty name.
        /// </summary>
        public override string ToString()
        {
            return "[USB] " + DeviceName;
        }
    }
}
