/*
 * Wraps a LinuxVideoCaptureDevice as a video sender: each frame raised by the device's
 * ImageCaptured event gets a timestamp built from the milliseconds since the previous frame and is
 * sent on as uncompressed YUV420P VideoData. Initialize creates the device, the time mapper and
 * the cached format, then hooks the frame handler; until it runs the camera stays inert. The
 * cached format is rebuilt whenever Resolution or DesiredFrameRate is set, so later frames carry
 * the new size and rate. Start/Connect and Stop/Disconnect drive the device and report state
 * through OnStateChanged, and Dispose unhooks and releases the device before raising Disposed.
 */
using System;
using System.Collections.Generic;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.Camera
{
    public class LinuxWebCamera : VideoSender, IWebCamera
    {
        #region Public fields

        #region Video capture properties

        /// <summary>
        /// Null until Initialize runs and again after Dispose; the properties and methods check it
        /// first and fall back to placeholders such as -1, an empty string or 640x480.
        /// </summary>
        public LinuxVideoCaptureDevice _captureDevice;

        /// <summary>
        /// Stopwatch reading taken at the previous frame; the gap to the current reading is the
        /// interval fed to the time mapper.
        /// </summary>
        private long _lastMillisec = 0;

        /// <summary>
        /// Accumulates the per-frame intervals into the timestamp placed on each outgoing
        /// VideoData.
        /// </summary>
        private TimeMapper _timeMapper;

        /// <summary>
        /// Format attached to every outgoing frame; it must be rebuilt whenever the frame size or
        /// rate changes, which the Resolution and DesiredFrameRate setters do.
        /// </summary>
        private VideoFormat format;
        #endregion

        #region States
        /// <summary>
        /// Actual state of the web camera.
        /// </summary>
        public CameraState StreamAttributeEventArgs { get; private set; }
        #endregion

        #region Events

        /// <summary>
        /// Occurs when the state of the camera has changed.
        /// </summary>
        public event EventHandler<CameraStateEventArgs> CameraStateChanged;

        #endregion

        #region Implemented interfaces

        #region ICamera

        ///<inheritdoc/>
        public CameraState State { get; private set; }

        ///<inheritdoc/>
        public IAudioSender AudioChannel { get; private set; }

        ///<inheritdoc/>
        public IVideoSender VideoChannel
        {
            // The camera is its own video channel because the class derives from VideoSender.
            get { return this; }
        }
        #endregion

        #region IWebCamera inteface

        /// <summary>
        /// DirectShow ID of the object.
        /// </summary>
        public int DeviceID
        {
            get
            {
                // Both a missing device and a device without info give -1.
                if (_captureDevice == null)
                    return -1;

                if (_captureDevice.Info == null)
                    return -1;

                return _captureDevice.Info.DeviceID;
            }
            // The assigned value is discarded; the ID is always read from the device info.
            private set
            {
            }
        }

        /// <summary>
        /// Gets the camera's device moniker.
        /// </summary>
        public string Moniker
        {
            get
            {
                // Empty when there is no device or the device has no info.
                if (_captureDevice == null)
                    return string.Empty;

                if (_captureDevice.Info != null)
                    return _captureDevice.Info.MonikerString;

                return string.Empty;
            }
            private set
            {

            }
        }

        /// <summary>
        /// Gets the camera's device name.
        /// </summary>
        public string DeviceName
        {
            get
            {
                // Empty when there is no device or the device has no info.
                if (_captureDevice == null)
                    return string.Empty;
                if (_captureDevice.Info != null)
                    return _captureDevice.Info.Name;

                return string.Empty;
            }
            private set
            {

            }
        }

        /// <summary>
        /// Gets the item's capabilities
        /// </summary>
        public List<VideoCapabilities> Capabilities
        {
            get
            {
                // Null when there is no device or the device has no info.
                if (_captureDevice == null)
                    return null;

                if (_captureDevice.Info != null)
                    return _captureDevice.Info.Capabilities;

                return null;
            }
            private set
            {

            }
        }

        /// <summary>
        /// Get/Set the frame size of the web camera.
        /// </summary>
        public OzResolution Resolution
        {
            get
            {
                // Falls back to 640x480 when there is no device or it reports no frame size.
                if (_captureDevice == null)
                    return new OzResolution(640, 480);

                if (_captureDevice.FrameSize == null)
                    return new OzResolution(640, 480);

                return _captureDevice.FrameSize;
            }
            set
            {
                // A missing device or a null value leaves the current size unchanged.
                if (_captureDevice == null)
                    return;

                if (value == null)
                    return;

                _captureDevice.FrameSize = value;

                // The format reads the size back through the getter, so frames are labelled with
                // what the device reports after the change.
                format = new VideoFormat(VideoType.Uncompressed, _captureDevice.CameraFrameRate, this.Resolution, OzPixelFormat.YUV420P);
            }
        }

        /// <summary>
        /// Gets the current frame rate of the device in FPS.
        /// </summary>
        public float CurrentFrameRate
        {
            get
            {
                // -1 signals that there is no device.
                if (_captureDevice == null)
                    return -1;

                return _captureDevice.CameraFrameRate;
            }
        }

        /// <summary>
        /// Get/Set the desired frame rate of the device in FPS.
        /// </summary>
        public int DesiredFrameRate
        {
            get
            {
                if (_captureDevice == null)
                    return -1;

                return _captureDevice.DesiredFrameRate;
            }
            set
            {
                if (_captureDevice == null)
                    return;

                _captureDevice.DesiredFrameRate = value;

                // The format takes the device's CameraFrameRate rather than the desired value just
                // set.
                format = new VideoFormat(VideoType.Uncompressed, _captureDevice.CameraFrameRate, this.Resolution, OzPixelFormat.YUV420P);
            }
        }
        #endregion

        #region IOzMedia interface

        /// <summary>
        /// Endpoint (IP address of the camera)
        /// </summary>
        public string Host
        {
            get
            {
                // The device name stands in as the host.
                return DeviceName;
            }
        }

        /// <summary>
        /// Gets the user name to connect to the resource.
        /// </summary>
        public string UserName
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the password to connect to the resource.
        /// </summary>
        public string Password
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns state of the camera.
        /// </summary>
        public bool Capturing
        {
            get { return _captureDevice != null && _captureDevice.Capturing; }
        }

        /// <summary>
        /// Returns true after the video channel of the camera was initalied.
        /// </summary>
        public bool Initialized
        {
            get { return _captureDevice != null && _captureDevice.Initialized; }
        }

        /// <summary>
        /// Gets the state of IP camera with int type.
        /// </summary>
        public int StateCode
        {
            get { return (int)State; }
        }


        #endregion

        #endregion

        #endregion

        #region Constructors
        /// <summary>
        /// Initialize the WebCamera class with a VideoDeviceInfo object. 
        /// The object can be obtained from the WebCameraFactory::GetDevices() function.
        /// </summary>
        /// <param name="deviceInfo">VideoDeviceInfo object.</param>
        public LinuxWebCamera(VideoDeviceInfo deviceInfo = null)
        {
            // Set up devices
            if (deviceInfo == null)
            {
                // Without explicit info the first enumerated device is used; with an empty list
                // Initialize is skipped and _captureDevice stays null.
                List<VideoDeviceInfo> devices = WebCameraFactory.GetDevices();

                if (devices.Count > 0)
                {
                    Initialize(devices[0]);
                }
            }
            else
            {
                Initialize(deviceInfo);
            }
        }

        /// <summary>
        /// Takes the requested size and frame rate directly instead of using the defaults.
        /// </summary>
        internal LinuxWebCamera(VideoDeviceInfo info, OzResolution resolution, int frameRate)
		{
			this.Initialize(info, resolution, frameRate);
		}

        /// <summary>
        /// A null resolution and a zero frame rate are passed to the device unchanged, for the
        /// device to interpret.
        /// </summary>
        private void Initialize(VideoDeviceInfo info, OzResolution resolution = null, int frameRate = 0)
		{
			this._timeMapper = new TimeMapper();
			this._captureDevice = new LinuxVideoCaptureDevice(info, resolution, frameRate);
			this.format = new VideoFormat(VideoType.Uncompressed, this._captureDevice.CameraFrameRate, this.Resolution, OzPixelFormat.YUV420P);
			// The handler is hooked last, so the time mapper and format already exist when the
			// first frame arrives.
			this._captureDevice.ImageCaptured += this.CaptureDevice_ImageCaptured;
		}

        /// <summary>
        /// Timestamp given to the most recent frame.
        /// </summary>
        uint ts = 0;
        long totalElapsed = 0;
        long elapsed = 0;
        /// <summary>
        /// Started lazily on the first frame, so that frame's interval is 0.
        /// </summary>
        private System.Diagnostics.Stopwatch _frameClock = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// Example: frames at stopwatch readings of 0, 33 and 67 ms yield intervals of 0, 33 and 34
        /// ms, each passed to the time mapper before its external time is read as the frame
        /// timestamp.
        /// </summary>
        private void CaptureDevice_ImageCaptured(object sender, VideoCaptureEventArgs e)
        {
            if (!_frameClock.IsRunning)
                _frameClock.Start();

            totalElapsed = _frameClock.ElapsedMilliseconds;

            elapsed = totalElapsed - this._lastMillisec;
            _lastMillisec = totalElapsed;

            // The long interval is narrowed to int for the time mapper.
            _timeMapper.IncrementExternalTime((int)elapsed);
            ts = _timeMapper.ExternalTime;

            // The sample data is passed as received and labelled with the current cached format.
            var vdata = new VideoData(format, e.SampleData, ts);
            // Send video data
            SendMediaData(vdata);
        }
        #endregion

        #region Events

        /// <summary>
        /// Occurs when the camera has been disposed.
        /// </summary>
        public event EventHandler<EventArgs> Disposed;
        /// <summary>
        /// Raised right after CameraStateChanged by OnStateChanged.
        /// </summary>
        public event EventHandler StateChanged;

        #endregion

        #region Dispose
        /// <summary>
        /// Release used resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Dispose devices
            if (_captureDevice != null)
            {
                // Unhooking before disposal keeps frames raised during or after the device's
                // disposal from reaching this object.
                _captureDevice.ImageCaptured -= CaptureDevice_ImageCaptured;

                _captureDevice.Dispose();
                _captureDevice = null;
            }

            // dispose base class
            base.Dispose(disposing);

            // call custom event
            Disposed?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Public methods

        
        /// <summary>
        /// Reports LocalMedia after starting the device, or NotInitalized when there is no device.
        /// </summary>
        public void Start()
        {   
            if(_captureDevice != null) {
                _captureDevice.Start();
                OnStateChanged(CameraState.LocalMedia);
            }
            else {
                OnStateChanged(CameraState.NotInitalized);
            }
        }

        public void Stop()
        {   
            if(_captureDevice != null) {
                // The device's stop result is read as a LinuxErrorCode; Success reports
                // Disconnected, anything else reports NotInitalized and then throws a
                // VoIPException carrying the code and its ToErrorString text.
                LinuxErrorCode er = (LinuxErrorCode)(_captureDevice.Stop());                
                if (er == LinuxErrorCode.Success)
                {
                    OnStateChanged(CameraState.Disconnected);
                    return;
                }

                OnStateChanged(CameraState.NotInitalized);
                throw new VoIPException((int)er, er.ToErrorString());
            }
            else {
                OnStateChanged(CameraState.NotInitalized);
            }
        }

        /// <summary>
        /// Behaves like Start.
        /// </summary>
        public void Connect()
        {
            if(_captureDevice != null) {
                _captureDevice.Start();
                OnStateChanged(CameraState.LocalMedia);
            }
            else {
                OnStateChanged(CameraState.NotInitalized);
            }
        }

        public void Disconnect()
        {
            if(_captureDevice != null) {
                // Same flow as Stop, but the exception message is the enum's ToString text.
                LinuxErrorCode er = (LinuxErrorCode)(_captureDevice.Stop());                
                if (er == LinuxErrorCode.Success)
                {
                    OnStateChanged(CameraState.Disconnected);
                    return;
                }

                OnStateChanged(CameraState.NotInitalized);
                throw new VoIPException((int)er, er.ToString());
            }
            else {
                OnStateChanged(CameraState.NotInitalized);
            }
        }

        public void DisplayPropertiesWindow()
        {
            // Do nothing.
        }
        /// <summary>
        /// State is set before the events fire, so handlers reading State see the new value.
        /// </summary>
        private void OnStateChanged(CameraState state)
        {
            State = state;
            CameraStateChanged?.Invoke(this, new CameraStateEventArgs(state));
            StateChanged?.Invoke(this, EventArgs.Empty);
        }


        #endregion

        public override string ToString()
		{
			// Prefixes the device name, which is empty when there is no device.
			return "[USB] " + this.DeviceName;
		}
    }
}
