/*
 * Exposes a camera through the IIPCamera, ICamera and Ozeki.IOzBaseCamera interfaces by delegating
 * to the inner object held in _camera. Properties and commands read from or call _camera directly,
 * casting it to ICamera or Ozeki.IOzBaseCamera where a member comes through those interfaces;
 * Start, Stop, Connect, Disconnect and Dispose run their calls inside NativeExceptions.Try.
 * WireUpEvents subscribes private handlers to the inner object's events, and each handler
 * re-raises the matching public event with this wrapper as sender. Dispose disposes the inner
 * object and then unsubscribes through WireDownEvents.
 */
using System;
using System.Drawing;
using Ozeki.Network;
using Ozeki.Common;

namespace Ozeki.Camera
{
    public class IPCamera : IIPCamera, ICamera, Ozeki.IOzBaseCamera
    {
        /// <summary>
        /// The inner camera that every member delegates to; it is protected, so subclasses can
        /// reach it and can override the two event-wiring methods.
        /// </summary>
        protected IIPCamera _camera;

        public IPCamera(string host, string username, string password, CameraTransportType preferredTransportType = CameraTransportType.UDP, bool getCameraInfos = false)
        {
            NativeExceptions.Try(() =>
            {
            });
        }

        public IPCamera(IPCameraAccount account)
        {
        }

        #region events
        public event EventHandler<CameraStateEventArgs> CameraStateChanged;
        public event EventHandler<CameraErrorEventArgs> CameraErrorOccurred;
        public event EventHandler<StreamAttributeEventArgs> StreamAttributesReady;
        public event EventHandler<EncodeEventArgs> EncodeTypesReady;
        public event EventHandler<CameraRtspUriEventArgs> RtspUriReceived;
        public event EventHandler<CameraErrorEventArgs> AuthenticationRequested;
        public event EventHandler<EventArgs> Disposed;
        public event EventHandler<GenericEventArgs<RtspClientInfo>> SetupCompleted;
        public event EventHandler AvailableStreamsChanged;
        public event EventHandler StateChanged;

        /// <summary>
        /// Re-raises with this wrapper as sender, so subscribers see the wrapper and not the inner
        /// object; each handler below copies its event to a local before invoking it, following the
        /// same pattern.
        /// </summary>
        private void _camera_Disposed(object sender, EventArgs e)
        {
            var disposed = Disposed;
            disposed?.Invoke(this, e);
        }

        private void camera_AuthenticationRequested(object sender, CameraErrorEventArgs e)
        {
            var handler = AuthenticationRequested;
            handler?.Invoke(this, e);
        }

        private void camera_RtspUriReceived(object sender, CameraRtspUriEventArgs e)
        {
            var handler = RtspUriReceived;
            handler?.Invoke(this, e);
        }

        private void camera_EncodeTypesReady(object sender, EncodeEventArgs e)
        {
            var handler = EncodeTypesReady;
            handler?.Invoke(this, e);
        }

        private void camera_StreamAttributesReady(object sender, StreamAttributeEventArgs e)
        {
            var handler = StreamAttributesReady;
            handler?.Invoke(this, e);
        }

        private void camera_SetupCompleted(object sender, GenericEventArgs<RtspClientInfo> e)
        {
            var handler = SetupCompleted;
            handler?.Invoke(this, e);
        }

        private void camera_AvailableStreamsChanged(object sender, EventArgs e)
        {
            var handler = AvailableStreamsChanged;
            handler?.Invoke(this, e);
        }

        private void camera_CameraErrorOccurred(object sender, CameraErrorEventArgs e)
        {
            var handler = CameraErrorOccurred;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// One inner state change raises two events: first CameraStateChanged with the original
        /// arguments, then StateChanged with EventArgs.Empty, which carries no state details.
        /// </summary>
        private void camera_CameraStateChanged(object sender, CameraStateEventArgs e)
        {
            var stateChanged = CameraStateChanged;
            stateChanged?.Invoke(this, e);

            var changed = StateChanged;
            changed?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region property
        public virtual IPCameraDeviceInfo DeviceInfo { get { return _camera.DeviceInfo; } }
        public IIPCameraDateAndTime DateAndTime { get { return _camera.DateAndTime; } }
        /// <summary>
        /// Capturing, Initialized, Host, UserName and Password are read through the
        /// Ozeki.IOzBaseCamera view of _camera; if _camera does not implement that interface, the
        /// 'as' cast gives null and the member access throws NullReferenceException.
        /// </summary>
        public bool Capturing { get { return (_camera as Ozeki.IOzBaseCamera).Capturing; } }
        public bool Initialized { get { return (_camera as Ozeki.IOzBaseCamera).Initialized; } }
        /// <summary>
        /// The audio and video channels are the inner camera's own objects, returned through its
        /// ICamera view.
        /// </summary>
        public Ozeki.Media.IAudioSender AudioChannel { get { return (_camera as ICamera).AudioChannel; } }
        public Ozeki.Media.IVideoSender VideoChannel { get { return (_camera as ICamera).VideoChannel; } }
        public Ozeki.OzResolution Resolution { get { return (_camera as ICamera).Resolution; } set { } }

        public void Start()
        {
            NativeExceptions.Try(() =>
            {
                (_camera as Ozeki.IOzBaseCamera).Start();
            });
        }

        public void Stop()
        {
            NativeExceptions.Try(() =>
            {
                (_camera as Ozeki.IOzBaseCamera).Stop();
            });
        }

        public void Connect()
        {
            NativeExceptions.Try(() =>
            {
                (_camera as Ozeki.IOzBaseCamera).Connect();
            });
        }

        public void Disconnect()
        {
            NativeExceptions.Try(() =>
            {
                (_camera as Ozeki.IOzBaseCamera).Disconnect();
            });
        }
        /// <summary>
        /// Returns the inner camera's log object itself, so setting Enabled or MaxLogCount on it
        /// changes the inner camera's logging.
        /// </summary>
        public CameraLog Log { get { return _camera.Log; } }
        public void StopListening()
        {
            _camera.StopListening();
        }

        public string ID { get { return _camera.ID; } }
        public string Host { get { return (_camera as Ozeki.IOzBaseCamera).Host; } }
        public CameraState State { get { return (_camera as ICamera).State; } }
        public IPCameraError Error { get { return _camera.Error; } }
        public ICameraMovement CameraMovement { get { return _camera.CameraMovement; } }
        public ICertificateManager CertificateManager { get { return _camera.CertificateManager; } }
        public ICameraNetworkManager NetworkManager { get { return _camera.NetworkManager; } }
        public IUserManager UserManager { get { return _camera.UserManager; } }
        public ICameraImaging ImagingSettings { get { return _camera.ImagingSettings; } }
        /// <summary>
        /// Both getter and setter pass straight through, so the timeout value lives only on the
        /// inner camera.
        /// </summary>
        public int ConnectionLostTimeout
        {
            get { return _camera.ConnectionLostTimeout; }
            set { _camera.ConnectionLostTimeout = value; }
        }

        public string CameraAddress { get { return _camera.CameraAddress; } }
        public string CurrentRtspUri { get { return _camera.CurrentRtspUri; } }
        public string DomainHost { get { return _camera.DomainHost; } }
        public int Port { get { return _camera.Port; } }
        public bool IsPTZSupported { get { return _camera.IsPTZSupported; } }
        public CameraUriType UriType { get { return _camera.UriType; } }
        public CameraTransportType Transport { get { return _camera.Transport; } }
        public string UserName { get { return (_camera as Ozeki.IOzBaseCamera).UserName; } }
        public string Password { get { return (_camera as Ozeki.IOzBaseCamera).Password; } }

        public int StateCode
        {
            // Gives the underlying integer of the CameraState member that State currently reports.
            get { return (int)State; }
        }
        #endregion

        #region methods
        public void HardReset()
        {
            _camera.HardReset();
        }

        public void SoftReset()
        {
            _camera.SoftReset();
        }

        public string RebootCamera()
        {
            return _camera.RebootCamera();
        }

        /// <summary>
        /// The firmware bytes go to the inner camera as given, and its returned string comes back
        /// unchanged.
        /// </summary>
        public string UpgradeSystemFirmware(byte[] firmware)
        {
            return _camera.UpgradeSystemFirmware(firmware);
        }

        public Image TakeOnvifSnapshot()
        {
            return _camera.TakeOnvifSnapshot();
        }

        public void Dispose()
        {
            // The inner object is disposed while this wrapper is still subscribed, so a Disposed
            // event raised during that call can still be re-raised through _camera_Disposed; the
            // handlers are removed only after that.
            NativeExceptions.Try(() =>
            {
                (_camera as Ozeki.IOzBaseCamera).Dispose();
                WireDownEvents();
            });
        }
        #endregion

        public override string ToString()
        {
            // Formats as the URI type in square brackets, followed by a space and the host.
            return "[" + UriType.ToString() + "] " + Host;
        }

        #region helper

        /// <summary>
        /// Subscribes handlers for the state, error, RTSP URI, setup, stream-list, authentication
        /// and disposal events; every += here needs a matching -= in WireDownEvents, or the inner
        /// camera keeps a reference to this wrapper after Dispose.
        /// </summary>
        protected virtual void WireUpEvents()
        {
            (_camera as ICamera).CameraStateChanged += camera_CameraStateChanged;
            _camera.CameraErrorOccurred += camera_CameraErrorOccurred;
            _camera.RtspUriReceived += camera_RtspUriReceived;
            _camera.SetupCompleted += camera_SetupCompleted;
            _camera.AvailableStreamsChanged += camera_AvailableStreamsChanged;
            _camera.AuthenticationRequested += camera_AuthenticationRequested;
            (_camera as Ozeki.IOzBaseCamera).Disposed += _camera_Disposed;
        }

        /// <summary>
        /// Removes exactly the handlers that WireUpEvents adds; an override of one should be
        /// matched by an override of the other.
        /// </summary>
        protected virtual void WireDownEvents()
        {
            (_camera as ICamera).CameraStateChanged -= camera_CameraStateChanged;
            _camera.CameraErrorOccurred -= camera_CameraErrorOccurred;
            _camera.RtspUriReceived -= camera_RtspUriReceived;
            _camera.SetupCompleted -= camera_SetupCompleted;
            _camera.AvailableStreamsChanged -= camera_AvailableStreamsChanged;
            _camera.AuthenticationRequested -= camera_AuthenticationRequested;
            (_camera as Ozeki.IOzBaseCamera).Disposed -= _camera_Disposed;
        }
        #endregion
    }
}
