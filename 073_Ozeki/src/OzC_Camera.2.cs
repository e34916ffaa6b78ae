/*
 * Base camera connection that wraps an ICamera supplied by overriding classes. Around it the class
 * manages a chain of video filters, optional overlay and rotate/flip stages, periodic and
 * on-demand snapshots, and device state tracking. PerformConnect first links vision, then resets
 * the filter chain to start at the camera's video channel, then hooks the camera's StateChanged
 * event, which maps device states to the connection's connected and disconnected events. Snapshots
 * come from a timer or RequestSnapshot through SnapshotHandler, are saved as JPEG files under
 * SnapshotDir, recorded in OzCameraSnapshot_Manager, and may be sent out as messages.
 * PerformInitLoadedOrCreated creates the filter lists before any subclass initialization, and
 * SafeDispose disconnects before releasing filters and the device.
 */
using Ozeki.Common;
using Ozeki.Media;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Timers;
using Ozeki.Camera;

namespace Ozeki
{
    [OzA_NiceTypeName("Camera", ShortName = "Camera")]
    [OzA_Icon("Camera_TypeIcon.svg")]
    [OzA_Description("Connect to different kind of camera feeds for example USB, IP or MJPEG cameras.")]
	[DataContract(Name = "OzC_Camera", Namespace = "Ozeki")]
	[KnownType("GetKnownTypes")]
	public class OzC_Camera : OzC_Video, IOzCameraConnection
    {
        /// <summary>
        /// The device instance, null until CreateCameraDevice obtains one from CreateCamera; most
        /// members treat null as an absent device and skip their work.
        /// </summary>
        protected ICamera _camera;
        /// <summary>
        /// Filters and Connectors form the chain that DisconnectFilters walks: connector 0 joins
        /// the camera's video channel to Filters[0], and connector i joins Filters[i-1] to
        /// Filters[i]. Both lists are created by InitFilters.
        /// </summary>
        protected List<IVideoReceiver> Filters;
        protected List<MediaConnector> Connectors;
        /// <summary>
        /// Number of connectors in the chain; DisconnectFilters indexes both lists from
        /// ConnectorCount - 1 down to 0, so it must not exceed either list's count.
        /// </summary>
        protected int ConnectorCount;
        /// <summary>
        /// Output end of the filter chain; ConnectFilters resets it to the camera's own video
        /// channel, so GetFilteredVideoChannel returns the raw channel when no stage has been
        /// added.
        /// </summary>
        protected IVideoSender LastVideoSender;

        /// <summary>
        /// Provides direct access to the camera device
        /// </summary>
        public ICamera Camera
        {
            get { return _camera; }
        }

        /// <summary>
        /// Both channel properties return null instead of throwing while no device exists.
        /// </summary>
        public virtual IVideoSender VideoChannel
        {
            get
            {
                if (Camera == null) return null;
                return Camera.VideoChannel;
            }
        }

        public virtual IAudioSender AudioChannel
        {
            get
            {
                if (Camera == null) return null;
                return Camera.AudioChannel;
            }
        }

        public override string CreateName(Type t)
        {
            return OzManagedItem_NameMaker.CreateNameByType(t, this);
        }

        /// <summary>
        /// The base returns null, so without an override CreateCameraDevice leaves _camera null and
        /// every connect-time step that checks _camera does nothing.
        /// </summary>
        protected virtual ICamera CreateCamera()
        {
            return null;
        }

        /// <summary>
        /// Without reinit an existing device is kept; with reinit the old device is stopped before
        /// CreateCamera replaces it. While Config is null nothing happens, even on reinit.
        /// </summary>
        protected void CreateCameraDevice(bool reinit = false)
        {
            if (!reinit && _camera != null) return;
            if (Config == null) return;

            if (_camera != null)
            {
                _camera.Stop();
            }

            _camera = CreateCamera();
        }

        /// <summary>
        /// value: to_from, from, to
        /// </summary>
        public override OzConnectionMode ConnectionMode
        {
            // Always reports From; the property has no setter.
            get { return OzConnectionMode.From; }
        }

        /// <summary>
        /// Defaults to true in the constructor; DataContractSerializer doesn't run constructors, so
        /// a deserialized instance takes its value from the stored data.
        /// </summary>
        [DataMember]
        public bool SnapshotEnabled { get; set; }

        public override OzGPC GPC_Details_Main(OzHttpRequestParams r)
        {
            return new OzGPC_BaseCamera_Details(r, this);
        }


        #region Config
        /// <summary>
        /// Narrows the base config to OzConf_BaseCamera; the getter yields null if the base config
        /// is of another type.
        /// </summary>
        public OzConf_BaseCamera Config
        {
            get { return base.Config as OzConf_BaseCamera; }
            set { base.Config = value; }
        }

        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_BaseCamera();
        }

        #endregion

        #region Tabs

        /// <summary>
        /// Adds a Snapshots tab only when IsSnapshotSupported. The tab shows the snapshot admin
        /// grid filtered to non-hidden snapshots whose DeviceID matches this camera, with its
        /// action buttons removed.
        /// </summary>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            List<OzProvidedTabPage> supported = base.GetTabs(r);

            if (IsSnapshotSupported)
            {

                var router = OzCameraSnapshot_Manager.Instance.Admin(x => !x.IsHidden && x.DeviceID == ID) as OzGPC_GWF<OzCameraSnapshot>;
                router.Grid.ActionsButtons.RemoveAll();
                OzProvidedTabPage page = new OzProvidedTabPage("Snapshots", router);
                supported.Add(page);
            }

            return supported;
        }

        #endregion

        #region Events

        #region OnCameraDeviceStateChanged

        /// <summary>
        ///     Provides notification when the device state changes
        ///     <para>Sender: OzC_Camera</para>
        /// </summary>
        public event EventHandler<OzEventArgs<CameraState>> OnCameraDeviceStateChanged;

        protected void CallOnCameraDeviceStateChanged(CameraState state)
        {
            OnCameraDeviceStateChanged.Raise(this, new OzEventArgs<CameraState>(state));
        }

        #endregion

        #region OnMessageReceived
        /// <summary>
        ///     Provides notification when an incoming message is received
        ///     <para>Sender: OzC_Camera</para>
        /// </summary>
        public event EventHandler<OzEventArgs<string>> OnMessageReceived;

        public void CallOnMessageReceived(string messageText)
        {
            OnMessageReceived.Raise(this, new OzEventArgs<string>(messageText));
        }

        #endregion

        #endregion


        #region Filters

        /// <summary>
        /// Called from PerformInitLoadedOrCreated before any subclass initialization, so
        /// ConnectFilters can clear the lists without null checks.
        /// </summary>
        protected virtual void InitFilters()
        {
            Filters = new List<IVideoReceiver>();
            Connectors = new List<MediaConnector>();
        }

        /// <summary>
        /// Disposes each connector but leaves the Connectors list itself in place; returns at once
        /// if Filters was already released.
        /// </summary>
        protected virtual void DisposeFilters()
        {
            if (Filters == null) return;
            Filters.Clear();
            Filters = null;

            disposeConnectors();
        }

        void disposeConnectors()
        {
            if (Connectors == null) return;
            foreach (MediaConnector connector in Connectors)
            {
                connector.Dispose();
            }
        }

        /// <summary>
        /// Resets the chain before rebuilding it: filters are cleared, old connectors are disposed
        /// and removed, the count is zeroed, and the output is set back to the camera channel.
        /// StartFilters is then called to add stages. With no device the method returns first, so
        /// the previous chain stays as it was.
        /// </summary>
        protected void ConnectFilters()
        {
            if (_camera == null) return;
            Filters.Clear();
            disposeConnectors();
            Connectors.Clear();
            ConnectorCount = 0;
            LastVideoSender = Camera.VideoChannel;


            StartFilters();
        }

        protected virtual void StartFilters()
        {
        }

        /// <summary>
        /// Tears the chain down from its last connector back to the first. Example with
        /// ConnectorCount 2: connector 1 detaches Filters[0] from Filters[1], then connector 0
        /// detaches the camera channel from Filters[0]. The camera link is skipped when no device
        /// exists.
        /// </summary>
        protected void DisconnectFilters()
        {
            if (Filters == null || Filters.Count == 0) return;

            for (int i = ConnectorCount - 1; i >= 0; i--)
            {
                if (i == 0)
                {
                    if (Camera != null)
                    {
                        Connectors[i].Disconnect((IVideoSender)Camera.VideoChannel, Filters[i]);
                    }
                }
                else
                {
                    Connectors[i].Disconnect((IVideoSender)Filters[i - 1], Filters[i]);
                }
            }

            // StopFilters runs after every link is detached, then the filter list is emptied;
            // Connectors and ConnectorCount are left for the next ConnectFilters to reset.
            StopFilters();

            if (Filters != null)
            {
                Filters.Clear();
            }
        }

        protected virtual void StopFilters()
        {
        }

        protected IVideoSender GetFilteredVideoChannel()
        {
            return LastVideoSender;
        }

        #endregion


        #region Connect / Disconnect

        /// <summary>
        /// Computed once, when the type is initialized, by scanning loaded assemblies for
        /// subclasses. The KnownType attribute calls GetKnownTypes so the data contract serializer
        /// accepts any of these derived cameras.
        /// </summary>
        static readonly Type[] _knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof (OzC_Camera), false);

		[OzA_DoNotObfuscate]
		static Type[] GetKnownTypes()
		{
			return _knownTypes;
		}

        /// <summary>
        /// The filter chain is rebuilt before the state handler is attached. Because the handler is
        /// attached only now, a device already in the Connected state is reported here by calling
        /// OnConnected directly.
        /// </summary>
        protected override void PerformConnect()
        {
            //connect vision module
            if (IsVisionSupported)
            {
                ConnectVision();
            }

            ConnectFilters();

            initStateMonitor();

            if (_camera != null && _camera.StateCode == (int)CameraState.Connected)
            {
                CallOnConnected();
            }
        }

        /// <summary>
        /// The state handler is detached before the device is stopped, so any state change raised
        /// by the stop doesn't reach _camera_CameraStateChanged. The explicit CallOnDisconnected at
        /// the end reports the disconnect.
        /// </summary>
        protected override void PerformDisconnect()
        {
            //disconnect vision
            if (IsVisionSupported)
            {
                DisconnectVision();
            }

            destroyStateMonitor();

            if (Camera != null)
            {
                Camera.Stop();
            }

            DisconnectFilters();

            CallOnDisconnected();
        }

        public virtual void DisposeCamera()
        {
        }

        /// <summary>
        /// Disconnects first so filters are detached while they still exist, then releases filters
        /// and the device. Detaching the state handler a second time is harmless for a C# event.
        /// </summary>
        protected override void SafeDispose()
        {
            PerformDisconnect();
            destroyStateMonitor();

            DisposeFilters();
            DisposeCamera();

            base.SafeDispose();
        }

        #endregion

        #region Message handling

        public void MsgOut(OzMessage msg)
        {
            Msg.Out(msg);
        }

        #endregion


        #region Overlay

        protected TextOverlayBase Overlay;

        protected virtual void InitOverlay()
        {
        }

        /// <summary>
        /// Returns the overlay stage, or null when no overlay object exists or overlays are
        /// disabled in Config.
        /// </summary>
        protected TextOverlayBase ConnectOverlay()
        {
            if (Overlay == null) return null;
            if (!ConfigureOverlay()) return null;

            return Overlay;
        }

        protected virtual void DisconnectOverlay()
        {
            if (Overlay == null) return;
            Overlay.Stop();
        }

        /// <summary>
        /// Overriding classes can replace the text; the base uses the camera name passed through
        /// CyneTraStrings.GetFrontWithDots with argument 30, placed top left, with date and time
        /// shown.
        /// </summary>
        protected virtual void ConfigureTextOverlay()
        {
            if (Overlay == null) return;

            Overlay.Text = CyneTraStrings.GetFrontWithDots(Name, 30);
            Overlay.Position = TextOverlayPosition.TopLeft;
            Overlay.EnableDateTime = true;
        }

        /// <summary>
        /// Dereferences Overlay and Config without checks; ConnectOverlay calls it only after
        /// checking Overlay. When overlays are disabled, the text and date are cleared and false is
        /// returned.
        /// </summary>
        bool ConfigureOverlay()
        {
            if (Config.EnableOverlay)
            {
                ConfigureTextOverlay();
                return true;
            }
            else
            {
                Overlay.Text = string.Empty;
                Overlay.EnableDateTime = false;
                return false;
            }
        }

        protected void DisposeOverlay()
        {
            if (Overlay == null) return;

            Overlay.Dispose();
            Overlay = null;
        }

        #endregion


        #region Rotate/Flip
        protected RotateFlipBase RotateFlip;

        protected virtual void InitRotateFlip()
        {
        }

        /// <summary>
        /// Returns the stage only when Config asks for a transform. RotateNoneFlipNone resets the
        /// stage's setting and makes the caller get null.
        /// </summary>
        protected RotateFlipBase ConnectRotateFlip()
        {
            if (RotateFlip == null) return null;
            if (!ConfigureRotateFlip()) return null;

            return RotateFlip;
        }

        protected void DisconnectRotateFlip()
        {
            if (RotateFlip == null) return;
            RotateFlip.Stop();
        }

        bool ConfigureRotateFlip()
        {
            if (Config.RotateFlip != OzRotateFlipType.RotateNoneFlipNone)
            {
                RotateFlip.Rotate = Config.RotateFlip;
                return true;
            }
            else
            {
                RotateFlip.Rotate = OzRotateFlipType.RotateNoneFlipNone;
                return false;
            }
        }

        protected void DisposeRotateFlip()
        {
            if (RotateFlip == null) return;

            RotateFlip.Dispose();
            RotateFlip = null;
        }
        #endregion


        #region Snapshot

        /// <summary>
        /// Message key under which RequestSnapshot answers one-time snapshot requests from
        /// subscribers.
        /// </summary>
        public const string MSG_Snapshot = "snapshot";

        /// <summary>
        /// The base returns false, which blocks ConnectSnapshot and hides the Snapshots tab unless
        /// an override returns true.
        /// </summary>
        public virtual bool IsSnapshotSupported
        {
            get { return false; }
        }

        protected SnapshotHandlerBase SnapshotHandler;

        protected virtual void InitSnapshotHandler()
        {
        }

        /// <summary>
        /// Per-camera folder under the data directory, ending in this camera's Name, so renaming
        /// the camera changes where new snapshots go.
        /// </summary>
        public string SnapshotDir
        {
            get
            {
                return Path.Combine(ZenbeNex.DataDir,
                    "Communication", "ConnectionDetails", "Camera", "Snapshots", "Images", Name);
            }
        }

        /// <summary>
        /// Starts periodic capture. It requires SnapshotEnabled and IsSnapshotSupported, stops any
        /// running timer, and starts a new one only when a SnapshotHandler exists. Calling it again
        /// restarts the timer rather than adding a second one.
        /// </summary>
        protected SnapshotHandlerBase ConnectSnapshot()
        {
            if (!SnapshotEnabled) return null;
            if (!IsSnapshotSupported) return null;

            DisconnectSnapshot();

            if (SnapshotHandler == null) return null;
            InitSnapTimer();

            return SnapshotHandler;
        }

        /// <summary>
        /// Only the timer is stopped; the handler is kept, so RequestSnapshot can still take manual
        /// snapshots.
        /// </summary>
        protected void DisconnectSnapshot()
        {
            if (SnapshotHandler == null) return;

            disposeSnapTimer();
        }

        /// <summary>
        /// The timer is stopped before the handler is disposed, so later ticks don't reach a
        /// disposed handler.
        /// </summary>
        protected void DisposeSnapshot()
        {
            disposeSnapTimer();

            if (SnapshotHandler == null) return;

            SnapshotHandler.Dispose();
            SnapshotHandler = null;
        }


        Timer _snapshotTimer;

        /// <summary>
        /// Interval is CaptureInterval seconds in milliseconds, e.g. 5 becomes 5000.
        /// System.Timers.Timer rejects an interval of zero or less. Elapsed runs on a thread-pool
        /// thread, so RequestSnapshot can run alongside other members.
        /// </summary>
        void InitSnapTimer()
        {
            _snapshotTimer = new Timer();
            _snapshotTimer.Interval = Config.CaptureInterval * 1000;
            _snapshotTimer.Elapsed += SnapshotTimer_Elapsed;
            _snapshotTimer.Start();
        }

        /// <summary>
        /// Unhooks the handler before stopping, so the disposed timer keeps no reference to this
        /// camera.
        /// </summary>
        void disposeSnapTimer()
        {
            if (_snapshotTimer == null) return;
            _snapshotTimer.Elapsed -= SnapshotTimer_Elapsed;
            _snapshotTimer.Stop();
            _snapshotTimer.Dispose();
            _snapshotTimer = null;
        }

        void SnapshotTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            RequestSnapshot(OzCameraSnapshotRequestType.Automatic);
        }

        /// <summary>
        /// Takes a frame, saves it as JPEG, records it in the snapshot manager and, for periodic
        /// captures, sends it out. If TakeSnapshot returns null, ConnectSnapshot is called, which
        /// restarts the timer, and no file is written.
        /// </summary>
        public void RequestSnapshot(OzCameraSnapshotRequestType requestType, string fileName = null)
        {
            if (SnapshotHandler == null) return;

            SnapshotBase snap = SnapshotHandler.TakeSnapshot();
            if (snap == null)
            {
                ConnectSnapshot();
                return;
            }

            object image = snap.ToImage();
            string timeStamp = OzDateTime.NowStringAsFileName;

            if (image == null)
            {
                OzLogger.Log(M.LogSource, LogLevel.Warn, "Frame capture returned an empty image. TimeStamp: " + timeStamp);
                return;
            }

            ZenbeNex.CreateDirIfNe(SnapshotDir);

            // Without a caller-supplied name the file is Name_timestamp_ plus six random
            // characters, so captures sharing a timestamp don't collide. Any name is passed
            // through ToFileName and gets a .jpg extension.
            if (String.IsNullOrEmpty(fileName))
            {
                fileName = CyneTraStrings.ToFileName(Name + "_" + timeStamp + "_" + CyneTraStrings.RandomString(6));
            }
            else
            {
                fileName = CyneTraStrings.ToFileName(fileName);
            }
            string filePath = Path.Combine(SnapshotDir, fileName + ".jpg");

            // An existing record for the same path is removed first, so reusing a file name
            // replaces the earlier entry rather than duplicating it.
            OzCameraSnapshot_Manager.Instance.Remove(x => x.AbsolutePath == filePath);

            // The image is saved inside createMessage, before CreateSnapshot checks that the file
            // exists.
            OzMessage msg = createMessage(image, timeStamp, filePath);

            bool isThumbnail = false;
            bool isHidden = false;

            // Flags per request type: Manual gives a visible, non-thumbnail record. Automatic with
            // PeriodicCapture gives a visible thumbnail. Automatic without PeriodicCapture gives a
            // hidden thumbnail, which the thumbnail icon still uses but the Snapshots tab filters
            // out.
            if (requestType == OzCameraSnapshotRequestType.Automatic)
            {
                isThumbnail = true;
            }

            if ((requestType == OzCameraSnapshotRequestType.Automatic && !Config.PeriodicCapture))
            {
                isHidden = true;
            }

            if (CreateSnapshot(filePath, isThumbnail, isHidden) && !isHidden)
            {
                OzLogger.Log(M.LogSource, LogLevel.Notice, "Frame captured. TimeStamp: " + timeStamp);
            }

            // Manual and non-periodic automatic captures stop here, while periodic automatic
            // captures continue. A waiting one-time subscriber request for MSG_Snapshot takes the
            // message; otherwise it goes to the engine.
            if (requestType == OzCameraSnapshotRequestType.Manual || (requestType == OzCameraSnapshotRequestType.Automatic && !Config.PeriodicCapture))
            {
                return;
            }

            if (PowerHost.HasPower<OzPowerSubscribers>()
                && PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.ReturnResponseToOneTimeRequest(MSG_Snapshot, msg))
            {
                return;
            }

            Out_ToEngine(msg);
        }

        /// <summary>
        /// SaveImage's result picks the message: on success an image attachment message, on failure
        /// an error message carrying the reason. The base SaveImage always fails, so without an
        /// override every capture yields an error message.
        /// </summary>
        OzMessage createMessage(object capturedFrame, string timeStamp, string filePath)
        {
            OzMessage msg;

            string errorMessage;
            if (!SaveImage(capturedFrame, filePath, out errorMessage))
            {
                msg = createErrorMessage(errorMessage, timeStamp, filePath);
            }
            else
            {
                msg = createImageAttachmentMessage(filePath, timeStamp);
            }

            return msg;
        }

        /// <summary>
        /// The text carries the file path, and the attachment points at the saved file, tagged as
        /// an image.
        /// </summary>
        OzMessage createImageAttachmentMessage(string path, string timestamp)
        {
            OzMessage msg = new OzMessage();
            msg.Text = path;
            msg.Tags.AddTag("Subject", "Frame captured image, " + timestamp + ", " + Path.GetFileName(path));

            msg.Tags.AddAttachment(path, 0);
            msg.Tags.AddTag("Type", "Image");

            return msg;
        }

        OzMessage createErrorMessage(string errorMessage, string timestamp, string path)
        {
            OzMessage msg = new OzMessage();
            msg.Text = errorMessage;
            msg.Tags.AddTag("Subject", "Frame capture error, " + timestamp + ", " + Path.GetFileName(path));

            return msg;
        }

        /// <summary>
        /// Returns false without adding a record if the path is empty or the file is missing. For
        /// hidden snapshots, the device's earlier hidden records are read before the new one is
        /// added and removed after, so the new record is never among those removed and hidden
        /// captures don't pile up.
        /// </summary>
        bool CreateSnapshot(string path, bool isThumbnail, bool isHidden)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            if (!File.Exists(path))
            {
                OzLogger.Log(LogSource, LogLevel.Warn, "Failed to create snapshot, file does not exist! - " + path);
                return false;
            }

            List<OzCameraSnapshot> oldHiddenSnapshot = null;
            if (isHidden)
            {
                oldHiddenSnapshot = OzCameraSnapshot_Manager.Instance.Select().Where(x => x.IsHidden && x.DeviceID == this.ID).Query();
            }

            OzCameraSnapshot snap = new OzCameraSnapshot(path);
            snap.DeviceID = this.ID;
            snap.IsThumbnail = isThumbnail;
            snap.IsHidden = isHidden;
            OzCameraSnapshot_Manager.Instance.Add(snap);

            if (oldHiddenSnapshot != null && oldHiddenSnapshot.Count > 0)
            {
                OzCameraSnapshot_Manager.Instance.Remove(oldHiddenSnapshot, true);
            }

            return true;
        }

        /// <summary>
        /// Overriding classes write the image to outputFileName; when they return false,
        /// errorMessage becomes the text of the error message.
        /// </summary>
        protected virtual bool SaveImage(object thumbBMP, string outputFileName, out string errorMessage)
        {
            errorMessage = "Function is not implemented on this platform!";
            return false;
        }

        #endregion


        #region State Management
        protected void initStateMonitor()
        {
            if (_camera == null) return;
            _camera.StateChanged += _camera_CameraStateChanged;
        }

        protected void destroyStateMonitor()
        {
            if (_camera == null) return;
            _camera.StateChanged -= _camera_CameraStateChanged;
        }

        /// <summary>
        /// Reads _camera once into a local so the null check and the state read use the same
        /// device. Unplugged and NotInitialized map to a disconnect and Connected to a connect.
        /// Every state, including other values, is logged and forwarded through
        /// OnCameraDeviceStateChanged.
        /// </summary>
        protected void _camera_CameraStateChanged(object sender, EventArgs e)
        {
            // A missing device is reported as unplugged, matching DeviceState.
            var camera = _camera;
            var cameraState = camera == null ? CameraState.Unplugged : (CameraState)camera.StateCode;

            if (camera == null || cameraState == CameraState.Unplugged || cameraState == CameraState.NotInitialized)
            {
                HandleStateChangeDisconnected();
            }
            else if (cameraState == CameraState.Connected)
            {
                HandleStateChangeConnected();
            }

            OzLogger.Log(M.LogSource, LogLevel.Notice, "Device state changed to: " + cameraState.ToString());
            CallOnCameraDeviceStateChanged(cameraState);
        }

        protected virtual void HandleStateChangeConnected()
        {
            CallOnConnected();
        }

        protected virtual void HandleStateChangeDisconnected()
        {
            CallOnDisconnected();
        }
        #endregion

        #region Test UI

        [OzA_Details_ControlTable("Device state", Section = "Connection")]
        public virtual string DeviceStateAsString
        {
            get { return OzA_NiceTypeName.Get(DeviceState); }
        }

        public virtual CameraState DeviceState
        {
            get
            {
                if (_camera == null) return CameraState.Unplugged;
                return _camera.State;
            }
        }

        public override OzGPC GetTestGPC()
        {
            return new OzGPC_Camera_Test(this);
        }

        #endregion

        #region Power

        /// <summary>
        /// Adds the event log power before the base creates its own powers.
        /// </summary>
        protected override void CreatePowers()
        {
            CreatePower(typeof(OzPowerEventLog));
            base.CreatePowers();
        }

        #endregion


        #region Vision

        /// <summary>
        /// The base returns false, so PerformConnect and PerformDisconnect skip the vision hooks
        /// unless an override returns true.
        /// </summary>
        protected virtual bool IsVisionSupported
        {
            get { return false; }
        }

        protected virtual void ConnectVision()
        {
            
        }

        protected virtual void DisconnectVision()
        {
            
        }

        #endregion

        public OzC_Camera()
        {
            SnapshotEnabled = true;
        }

        /// <summary>
        /// Sealed so that every subclass gets the filter lists before its own initialization runs
        /// in PerformInitLoadedOrCreated3.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            InitFilters();

            PerformInitLoadedOrCreated3(createAction);
        }

        protected virtual void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
        }
    }
}
