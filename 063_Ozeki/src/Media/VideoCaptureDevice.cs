/*
 * Drives one DirectShow camera. A filter graph links the device's source filter to a sample
 * grabber whose callback object, _grabber, reports frames through NewFrame; Grabber_NewFrame flips
 * each frame's rows and raises ImageCaptured while Capturing is true. CreateCamera builds the
 * graph, negotiating RGB24 and the size and rate against the device's capabilities; the
 * constructor tries it once and Start repeats it whenever _needReinit is set or Initialized is
 * false. Stop halts the graph and releases every COM object, so each Start after a Stop rebuilds
 * it. A plug-and-play watcher raises Unpluged when the device disappears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// This class implements video capturing device.
    /// </summary>
    public class VideoCaptureDevice : IVideoCaptureDevice, IDisposable
    {
        #region Event

        public event EventHandler<VideoCaptureEventArgs> ImageCaptured;

        public event EventHandler<EventArgs> Stopped;

        public event EventHandler<EventArgs> Unpluged;

        #endregion

        #region Properties

        public InternalVideoDeviceInfo DeviceInfo
        {
            get;
            private set;
        }

        #region FPS Counter

        private FPSCounter _fpsCounter;
        public float CurrentFrameRate => _fpsCounter.FrameRate;

        private int _desiredFrameRate;
        /// <summary>
        /// A different value marks the graph stale; Restart rebuilds it at once only when
        /// capturing, otherwise the next Start applies it. A value of 0 or less makes
        /// UpdateFrameSize use the highest rate of the chosen resolution.
        /// </summary>
        public int DesiredFrameRate
        {
            get {
                return _desiredFrameRate;
            }
            set {
                if (_desiredFrameRate != value) {
                    _desiredFrameRate = value;
                    _needReinit = true;
                    // Restart camera if it's running
                    Restart();
                }
            }
        }

        /// <summary>
        /// The rate actually requested from the device: CreateCamera starts it at the desired rate
        /// and UpdateFrameSize lowers it to the resolution's maximum when the desired rate exceeds
        /// that maximum or is 0 or less.
        /// </summary>
        public int CameraFrameRate
        {
            get;
            private set;
        }

        #endregion

        private OzResolution _frameSize;
        /// <summary>
        /// Assigning an equal resolution does nothing. UpdateFrameSize replaces the stored value
        /// with the device's first resolution when no capability matches it, so the getter can
        /// return a different size once the graph is built.
        /// </summary>
        public OzResolution FrameSize
        {
            get {
                return _frameSize;
            }
            set {
                if (!object.Equals(_frameSize, value))
                {
                    _frameSize = value;
                    _needReinit = true;
                    // Restart camera if it's running
                    Restart();
                }
            }
        }

        /// <summary>
        /// Set by size, rate and device changes so the next Start rebuilds the graph; a successful
        /// CreateCamera clears it.
        /// </summary>
        private bool _needReinit;

        public bool Capturing
        {
            get; 
            private set;
        }

        public bool Initialized
        {
            get; 
            private set;
        }

        #endregion

        #region Field

        object _lockObj;

        private ILog _logger;

        #region Camera Logic

        // capture graph builder
        private ICaptureGraphBuilder2 _capGraphBuilder;
        // graph
        private IFilterGraph2 _graph;
        // grabber
        private ISampleGrabber _sampleGrabber;
        // source filter of the camera
        private IBaseFilter _sourceFilter;
        // grabber filter - {C1F400A0-3F08-11D3-9F0B-006008039E37}
        private IBaseFilter _grabberFilter;
        // media control
        private IMediaControl _control;
        //EventCodes
        private IMediaEvent _mediaEvent;

        /// <summary>
        /// Callback object given to the DirectShow sample grabber; created once in the constructor,
        /// it survives graph rebuilds and is only started, stopped and reset with the negotiated
        /// size.
        /// </summary>
        private SampleGrabber _grabber;

        #endregion

        private AMMediaType _mediaType;

        #region COM Objects

        private object _capGraphBuilderObj;

        private object _graphObj;

        private object _sourceObj;

        private object _sampleObj;

        private object _videoStreamConfigObj;

        #endregion

        #endregion

        #region Event Implementation

        /// <summary>
        /// Grabber_NewFrame - Handling sample from grabber.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        private void Grabber_NewFrame(object sender, VideoCaptureEventArgs e)
        {
            // Rows are copied in reverse order into a new buffer, turning the bottom-up RGB24
            // layout DirectShow usually delivers into top-down. Output row y is read from offset
            // dataLen - Stride * (y + 1): with Height 480, Stride 1920 and dataLen 921600, row 0
            // takes bytes 919680 to 921599. This assumes the buffer holds Height rows of Stride
            // bytes.
            if (e.SampleData == null)
                return;
            int dataLen = e.SampleData.Length;
            byte[] data = new byte[dataLen];

            //Reverse image
            for (int y = 0; y < e.Height; y++)
            {
                Array.Copy(e.SampleData, dataLen - e.Stride * y - e.Stride, data, y * e.Stride, e.Stride);
            }

            VideoCaptureEventArgs newEvent = new VideoCaptureEventArgs(e.Buffer, data, e.Width, e.Height, e.Stride);
            // Update runs before the Capturing check, so frames dropped because capturing has
            // stopped still reach the counter.
            _fpsCounter.Update();
            if (!Capturing)
                return;
            OnImageCaptured(newEvent);
        }
        #endregion

        /// <summary>
        /// Returns false only when the device has no capabilities, which CreateCamera turns into a
        /// not-supported error. A matching resolution keeps the desired rate unless that exceeds
        /// the resolution's maximum or is 0 or less, when the maximum is used: desired 60 at
        /// 640x480 with a maximum of 30 gives 30. With no match, the first capability's resolution
        /// replaces _frameSize and its maximum rate is used only when the desired rate is 0 or
        /// less; a desired rate above it is kept.
        /// </summary>
        private bool UpdateFrameSize()
        {
            if (DeviceInfo.Capabilities == null)
                return false;
            if (DeviceInfo.Capabilities.Count == 0)
                return false;
            var frame = DeviceInfo.Capabilities.Find(cap => cap.Resolution.Equals(_frameSize));
            if (frame != null)
            {
                // Check if the selected camera framerate is greater than the camera capabilities
                if (frame.MaxFrameRate < _desiredFrameRate)
                {
                    CameraFrameRate = frame.MaxFrameRate;
                }
                if (_desiredFrameRate <= 0)
                {
                    CameraFrameRate = frame.MaxFrameRate;
                }
            }
            else
            {
                _frameSize = DeviceInfo.Capabilities[0].Resolution;
                if (_desiredFrameRate <= 0)
                {
                    CameraFrameRate = DeviceInfo.Capabilities[0].MaxFrameRate;
                }
            }
            return true;
        }

        #region Public Method

        /// <summary>
        /// Returns all available video capturing devices.
        /// </summary>
        /// <returns>List of available video capturing devices.</returns>
        public static List<VideoDeviceInfo> GetDevices()
        {
            return VideoCOMHelper.GetDevices();
        }

        /// <summary>
        /// Display the configuration window
        /// </summary>
        /// <param name="parentWindow">parent window</param>
        public void DisplayPropertiesWindow(IntPtr parentWindow)
        {
            // Reuses the graph's source filter when one exists, otherwise creates a temporary one
            // and releases it afterwards. OleCreatePropertyFrame shows a modal dialog, so the lock
            // is held until the user closes it. The CLSID array from GetPages is COM task memory,
            // freed with FreeCoTaskMem.
            lock(_lockObj)
            {
                bool needToRelease = false;

                // create source filter
                if (_sourceObj == null)
                {
                    _sourceObj = VideoCOMHelper.CreateFilter(DeviceInfo.MonikerString);
                    if (_sourceObj == null)
                        throw new ApplicationException("Cannot create source filter.");
                    needToRelease = true;
                }
                // check if the video source provides configuration property page
                if (!(_sourceObj is ISpecifyPropertyPages))
                    throw new NotSupportedException("The video source does not support configuration property page.");

                // show property pages
                CAUUID caGUID;

                (_sourceObj as ISpecifyPropertyPages).GetPages(out caGUID);
                VideoInterop.OleCreatePropertyFrame(parentWindow, 0, 0, DeviceInfo.Name, 1, ref _sourceObj, caGUID.cElems, caGUID.pElems, 0, 0, IntPtr.Zero);
                Marshal.FreeCoTaskMem(caGUID.pElems);

                // release in case of newly created object
                if (needToRelease)
                {
                    Marshal.ReleaseComObject(_sourceObj);
                    _sourceObj = null;
                }
            }
        }

        #endregion

        private void Shutdown()
        {
            DisposeCOMObjects();
            Initialized = false;
        }

        /// <summary>
        /// This method starts streaming mode.
        /// </summary>
        public void Start()
        {
            // Returns at once when already capturing. The grabber and FPS counter start before the
            // graph is built; a failure while building releases the partial COM objects and
            // surfaces as a MediaException with the VideoCouldNotInitializeCamera code, the
            // original message going only to the log. Capturing turns true only after the graph
            // runs.
            if (Capturing)
                return;
            
            if (DeviceInfo == null || string.IsNullOrEmpty(DeviceInfo.MonikerString))
                throw new MediaException((int)ErrorCodes.VideoCaptureNoDevice, "No capturing device selected.");
            // Setup Sample grabber
            _grabber.Start();
            LogManager.LogWithCode(_logger, LogCode.StartCapturingWithState, Capturing);
            // Reset FPS counter
            _fpsCounter.Start();
            if (_needReinit || !Initialized)
            {
                try
                {
                    DisposeCOMObjects();
                    CreateCamera();
                    if (_control == null)
                        throw new MediaException((int)ErrorCodes.VideoCaptureControlIsNull, "Control is null.");
                }
                catch (Exception e)
                {
                    LogManager.LogWithCode(_logger, LogCode.CameraCreateError, e.Message);
                    DisposeCOMObjects();
                    throw new MediaException((int)ErrorCodes.VideoCouldNotInitializeCamera, "Could not initialize camera.");
                }
            }
            _control.Run();
            Capturing = true;
            LogManager.LogWithCode(_logger, LogCode.CameraWithState, "Capturing");
        }

        private void Restart()
        {
            // Capturing is read before Stop clears it. Stop releases the graph, so the following
            // Start rebuilds it with the new settings; when not capturing, nothing runs and
            // _needReinit carries the change to the next Start.
            bool capturing = Capturing;
            Stop();
            if (capturing)
            {
                Start();
            }
        }

        /// <summary>
        /// This method stops streaming mode.
        /// </summary>
        public void Stop()
        {
            // Capturing is cleared before the graph stops, so frames still delivered are dropped
            // by Grabber_NewFrame. Shutdown then releases every COM object and Stopped is raised
            // last; calling Stop when not capturing raises nothing.
            if (!Capturing)
                return;
            _grabber.Stop();
            LogManager.LogWithCode(_logger, LogCode.CapturingStop);
            _fpsCounter.Stop();
            Capturing = false;
            _control.Stop();
            // Dispose COM objects properly
            Shutdown();
            LogManager.LogWithCode(_logger, LogCode.CameraWithState, "Stopped");
            OnStopped();
        }

        #region Invoke Events

        private void OnImageCaptured(VideoCaptureEventArgs e)
        {
            var handler = ImageCaptured;
            if (handler != null)
                handler(this, e);
        }

        private void OnStopped()
        {
            var handler = Stopped;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// VideoCaptureDevice - Creates object with some default settings.
        /// </summary>
        /// <param name="deviceInfo">Information about the video capture device.</param>
        public VideoCaptureDevice(InternalVideoDeviceInfo deviceInfo)
            : this (deviceInfo, null, 15)
        {

        }

        /// <summary>
        /// VideoCaptureDevice - Creates object with custom settings.
        /// </summary>
        /// <param name="deviceInfo">Information about the video capture device.</param>
        /// <param name="frameSize">Frames processing size.</param>
        /// <param name="desiredFrameRate">Desired frame rate.</param>
        public VideoCaptureDevice(InternalVideoDeviceInfo deviceInfo, OzResolution frameSize, int desiredFrameRate)
        {
            // Subscribes to the shared plug-and-play watcher; Dispose removes this handler.
            PnPDeviceWatcher.Instance.OnCameraChanged += new EventHandler<OzPnPArgs>(WebCameraFactory_OnCameraDisconnected);
            DeviceInfo = deviceInfo;
            _needReinit = false;
            _desiredFrameRate = desiredFrameRate;
            _frameSize = frameSize;
            _lockObj = new object();
            Capturing = false;
            _fpsCounter = new FPSCounter();
            _grabber = new SampleGrabber();
            _grabber.NewFrame += Grabber_NewFrame;

            // Create Logger
            var loggerName = deviceInfo.Name.Replace(' ', '_');
            // Spaces become underscores: a device named Front Cam logs as
            // Media.WebCamera.Front_Cam.
            _logger = LogManager.GetLogger(string.Format("Media.WebCamera.{0}", loggerName));

            // Create camera
            LogManager.LogWithCode(_logger, LogCode.CameraCreate, deviceInfo.MonikerString, deviceInfo.Name);
            try
            {
                // A failure is only logged: partial objects are released, Initialized stays false,
                // and the first Start calls CreateCamera again.
                CreateCamera();
            }
            catch (Exception ex)
            {
                LogManager.LogWithCode(_logger, LogCode.CameraCreateError, ex.Message);
                DisposeCOMObjects();
            }
        }

        private void _dataReceivedTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            GetEvents();
            Stop();
            return;
        }

        /// <summary>
        /// Drains the graph's event queue while capturing, waiting up to 200 ms per event. A
        /// ClockChanged event puts both filters back on no reference clock, and each event's
        /// parameters are freed with FreeEventParams. Any exception ends the loop silently.
        /// </summary>
        private void GetEvents()
        {
            try
            {
                EventCode ecEvent;
                IntPtr lParam1, lParam2;
                int msTimeout = 200;

                while (Capturing && (_mediaEvent.GetEvent(out ecEvent, out lParam1, out lParam2, msTimeout) == 0))
                {
                    if (ecEvent == EventCode.ClockChanged)
                    {
                        _sourceFilter.SetSyncSource(null);
                        _grabberFilter.SetSyncSource(null);
                    }

                    _mediaEvent.FreeEventParams(ecEvent, lParam1, lParam2);
                }
            }
            catch
            {
            }
        }

        private void WebCameraFactory_OnCameraDisconnected(object sender, OzPnPArgs e)
        {
            // Only disconnect events count. The ID is lowercased and its backslashes replaced by
            // '#' before being searched for in the moniker string, so USB\VID_0000 is looked up as
            // usb#vid_0000.
            if (e.State == OzPnPDeviceWatcherState.Connected) return;
            string id = e.ID;
            id = id.ToLower().Replace("\\", "#");
            if (DeviceInfo.MonikerString.Contains(id))
            {
                OnUnplugged();
            }
        }

        private void OnUnplugged()
        {
            // Dispatch to same thread
            var handler = Unpluged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #region Internal Method

        private void CreateCamera()
        {
            LogManager.LogWithCode(_logger, LogCode.CreateCameraStart);
            Initialized = false;
            CameraFrameRate = this._desiredFrameRate;
            if (DeviceInfo == null)
            {
                return;
            }
            
            // create capture graph builder
            Type type = Type.GetTypeFromCLSID(CLSID.CaptureGraphBuilder2);
            if (type == null)
                throw new ApplicationException("Cannot create capture graph builder.");
            _capGraphBuilderObj = Activator.CreateInstance(type);
            _capGraphBuilder = _capGraphBuilderObj as ICaptureGraphBuilder2;

            // create filter graph
            type = Type.GetTypeFromCLSID(CLSID.FilterGraph);
            if (type == null)
                throw new ApplicationException("Cannot create filter graph.");
            _graphObj = Activator.CreateInstance(type);
            _graph = _graphObj as IFilterGraph2;

            // set filter graph
            _capGraphBuilder.SetFiltergraph(_graph);

            _mediaEvent = _graphObj as IMediaEvent;

            // create source device's object
            _sourceObj = VideoCOMHelper.CreateFilter(DeviceInfo.MonikerString);
            if (_sourceObj == null)
                throw new ApplicationException("Cannot create source filter.");
            _sourceFilter = _sourceObj as IBaseFilter;

            // create sample grabber
            _sampleObj = Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID.SampleGrabber));
            _sampleGrabber = _sampleObj as ISampleGrabber;
            _grabberFilter = _sampleObj as IBaseFilter;

            // add source and sample grabber to the graph
            _graph.AddFilter(_sourceFilter, "source");
            _graph.AddFilter(_grabberFilter, "grabber");

            // set media type
            _mediaType = new AMMediaType();
            _mediaType.MajorType = MediaMajorTypes.Video;
            // Restricting the grabber to RGB24 makes RenderStream connect the source to it in that
            // format, inserting a converter when the camera offers another.
            _mediaType.SubType = MediaSubTypes.RGB24;

            _sampleGrabber.SetMediaType(_mediaType);

            // Every sample goes to the callback and the graph keeps running; callback mode 0
            // selects SampleCB.
            _sampleGrabber.SetBufferSamples(false);
            _sampleGrabber.SetOneShot(false);
            _sampleGrabber.SetCallback(_grabber, 0);

            #region Configure Resolution and Framerate

            // retrieve media type and configure it if required
            _capGraphBuilder.FindInterface(PinCategory.Capture, 
                MediaMajorTypes.Video, _sourceFilter, 
                typeof(IAMStreamConfig).GUID, out _videoStreamConfigObj);
            
            if (_videoStreamConfigObj != null)
            {
                var videoStreamConfig = (IAMStreamConfig)_videoStreamConfigObj;
                // A device whose capabilities weren't read at enumeration, such as one picked by
                // ChangeDevice, whose AsInternalVideoDeviceInfo passes none, has them read here. A
                // failure is ignored, but UpdateFrameSize then returns false and camera creation
                // fails.
                if (DeviceInfo.Capabilities == null || DeviceInfo.Capabilities.Count == 0)
                {
                    // Query device capabilities if we failed to do earlier in order to process errors here instead of when displaying
                    // the device capabilities.
                    try
                    {
                        List<VideoCapabilities> caps = VideoCOMHelper.FromStreamConfig(videoStreamConfig);
                        DeviceInfo.SetCapabilities(caps);
                    }
                    catch (Exception)
                    {
                        // We failed to fetch camera capabilities, ignore
                    }
                }
                // Get current capture settings
                videoStreamConfig.GetFormat(out _mediaType);
                VideoInfoHeader videoInfo = (VideoInfoHeader)Marshal.PtrToStructure(_mediaType.FormatPtr, typeof(VideoInfoHeader));

                bool frameRateIsSupported = UpdateFrameSize();
                if (!frameRateIsSupported)
                {
                    // Resolution and/or frame rate is probably not supported by the camera, manually triggering an exception
                    throw new MediaException((int)ErrorCodes.VideoCaptureResolutionIsNotSupported, "The selected resolution and frame rate is not supported for the selected video capturing device.");
                }

                if (this._frameSize != null)
                {
                    videoInfo.BmiHeader.Width = this._frameSize.Width;
                    videoInfo.BmiHeader.Height = this._frameSize.Height;
                    videoInfo.BmiHeader.BitCount = 24; // Fix RGB24
                }

                // AverageTimePerFrame is in 100-nanosecond units: 15 fps gives 10000000 / 15 =
                // 666666.
                videoInfo.AverageTimePerFrame = 10000000 / CameraFrameRate;

                Marshal.StructureToPtr(videoInfo, _mediaType.FormatPtr, false);

                // Try Set capture format
                videoStreamConfig.SetFormat(_mediaType);
            }
            
            #endregion

            // With no sync source the filters don't schedule samples against a reference clock, so
            // frames pass on as they arrive.
            _sourceFilter.SetSyncSource(null);
            _grabberFilter.SetSyncSource(null);

            _capGraphBuilder.RenderStream(PinCategory.Capture,
                            MediaMajorTypes.Video,
                            _sourceFilter,
                            null, _grabberFilter);
            
            // The negotiated size can differ from the requested one, so the grabber is reset with
            // the connected width and height; a return of 0 means the grabber's pin is connected.
            if (_sampleGrabber.GetConnectedMediaType(_mediaType) == 0)
            {
                VideoInfoHeader videoInfo = (VideoInfoHeader)Marshal.PtrToStructure(_mediaType.FormatPtr, typeof(VideoInfoHeader));
                _grabber.Reset(videoInfo.BmiHeader.Width, videoInfo.BmiHeader.Height);
            }


            _mediaType.Dispose();

            // get media control
            _control = (IMediaControl) _graphObj;
            Initialized = true;
            _needReinit = false;
            LogManager.LogWithCode(_logger, LogCode.CreateCameraStop);
        }

        #endregion

        #region Public Method

        /// <summary>
        /// The method changes the device using the identification number.
        /// </summary>
        /// <param name="deviceID"></param>
        public void ChangeDevice(int deviceID)
        {
            // Negative IDs and IDs missing from a fresh enumeration are ignored. The lookup
            // re-enumerates every device and opens each to read its capabilities. IDs follow
            // enumeration order, so an ID from an older enumeration can name another device if
            // devices were added or removed since. The camera restarts only if it was capturing.
            if (deviceID < 0)
            {
                return;
            }
            List<VideoDeviceInfo> devInfos = GetDevices();
            bool devFound = false;
            foreach (var dev in devInfos)
            {
                if (dev.DeviceID == deviceID)
                {
                    DeviceInfo = dev.AsInternalVideoDeviceInfo();
                    _needReinit = true;
                    devFound = true;
                    break;
                }
            }

            // Restart camera is running
            if (!devFound)
            {
                return;
            }

            Restart();
        }

        #endregion

        #region Dispose Methods

        /// <summary>
        /// Dispose - Cleanup before object is destroyed.
        /// </summary>
        /// <param name="disposing">Is calling from Dispose rather than the destructor</param>
        private void Dispose(bool disposing)
        {
            try
            {
                // The handler is removed first so no Unpluged event follows. Stop releases a
                // running graph, and DisposeCOMObjects covers one built but never started. Any
                // exception is swallowed, so Dispose(bool) never throws.
                PnPDeviceWatcher.Instance.OnCameraChanged -= WebCameraFactory_OnCameraDisconnected;

                LogManager.LogWithCode(_logger, LogCode.CameraDestroy);

                // Stop camera
                Stop();

                // Destroy FPS Counter
                _fpsCounter.Dispose();

                if (_grabber != null)
                {
                    _grabber.NewFrame -= Grabber_NewFrame;
                }

                DisposeCOMObjects();
                LogManager.LogWithCode(_logger, LogCode.CameraDestroyStop);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Dispose - Cleanup
        /// </summary>
        public void Dispose()
        {
            // Call dispose helper and suppress garbage collection for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This function disposes COM objects, that were created before camera starts.
        /// </summary>
        private void DisposeCOMObjects()
        {
            // Interface fields are cleared first, and only the *Obj fields are released, once
            // each, since the interfaces are casts of those same objects. A second call finds null
            // fields and releases nothing.
            LogManager.LogWithCode(_logger, LogCode.COMObjectDestroy);
            
            _capGraphBuilder = null;
            _graph = null;
            _sourceFilter = null;
            _grabberFilter = null;
            _sampleGrabber = null;
            _control = null;

            // Release references
            DisposeObject(_graphObj);
            DisposeObject(_sourceObj);
            DisposeObject(_sampleObj);
            DisposeObject(_capGraphBuilderObj);
            DisposeObject(_videoStreamConfigObj);
            _graphObj = null;
            _sourceObj = null;
            _sampleObj = null;
            _capGraphBuilderObj = null;
            _videoStreamConfigObj = null;
        }

        /// <summary>
        /// Dispose helper for COM objects
        /// </summary>
        /// <param name="obj">The object to dispose</param>
        private void DisposeObject(object obj)
        {
            // Errors from ReleaseComObject, such as an argument that isn't a COM object, are
            // ignored.
            try
            {
                if (obj != null)
                {
                    Marshal.ReleaseComObject(obj);
                    obj = null;
                }
            }
            catch
            {
                //Ignore
            }
        }

        #endregion

        /// <summary>
        /// VideoCaptureDevice - Destructor
        /// </summary>
        ~VideoCaptureDevice()
        {
            // Call dispose helper.
            Dispose(false);
        }
    }
}
