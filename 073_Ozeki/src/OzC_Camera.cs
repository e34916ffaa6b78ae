/*
 * Wraps a camera device (ICamera) as a connectable, serializable item; subclasses supply the
 * device through CreateCamera and opt into filters, overlay, rotate/flip, snapshots and vision
 * through virtual hooks and flags. Connecting subscribes to the device's StateChanged event and
 * reports connected either at once, when the device already runs, or later from the state handler;
 * disconnecting reverses this and stops the device. Video can pass through a chain of filter
 * stages linked by MediaConnector objects, starting from the device's video channel. Snapshots are
 * taken on a timer or on request, saved as JPEG files under SnapshotDir, recorded in the shared
 * OzCameraSnapshot_Manager collection and, for periodic automatic captures, forwarded as messages.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Timers;
using Ozeki.Camera;
using Ozeki.Media;

using Timer=System.Timers.Timer;


namespace Ozeki;

/// <summary>
/// OzC_Camera handles connection to an IP camera, USB camera or similar kind of device.
/// </summary>
[OzA_NiceTypeName("Camera", ShortName = "Camera")]
[OzA_Icon("Camera_TypeIcon.svg")]
[OzA_Description(
    "Connect to different kind of camera feeds for example USB, IP or MJPEG cameras.")]
[DataContract(Name = "OzC_Camera", Namespace = "Ozeki")]
[KnownType("GetKnownTypes")]
public class OzC_Camera : OzC_Video, IOzCameraConnection {

    #region Variables

    // Device
    protected new ICamera _camera;
    /// <summary>
    /// Filters[i] is the receiver of Connectors[i]; Connectors[0] feeds it from the device's video
    /// channel and each later connector feeds it from the previous filter, which is the layout
    /// DisconnectFilters walks.
    /// </summary>
    protected List<IVideoReceiver> Filters;
    protected List<MediaConnector> Connectors;
    /// <summary>
    /// Number of connectors in use; DisconnectFilters unlinks only indexes below it, from the last
    /// down to 0.
    /// </summary>
    protected int ConnectorCount;
    /// <summary>
    /// End of the filter chain; ConnectFilters resets it to the device's raw video channel and
    /// GetFilteredVideoChannel returns it.
    /// </summary>
    protected IVideoSender LastVideoSender;

    #endregion

    public ICamera Camera => _camera;
    public virtual IVideoSender VideoChannel => Camera?.VideoChannel;
    public virtual IAudioSender AudioChannel => Camera?.AudioChannel;

    public override string CreateName(Type t) {
        return OzManagedItem_NameMaker.CreateNameByType(t, this);
    }

    /// <summary>
    /// Subclasses return their device here; the base returns null, leaving the item without a
    /// camera, and the null checks in connect, disconnect and state code allow for that.
    /// </summary>
    protected virtual ICamera CreateCamera() {
        return null;
    }

    /// <summary>
    /// Without reinit an existing device is kept; with reinit the old one is stopped before it is
    /// replaced. Nothing happens while Config is null, for example when the stored config is not an
    /// OzConf_BaseCamera.
    /// </summary>
    protected void CreateCameraDevice(bool reinit = false) {
        if (!reinit && _camera != null) return;
        if (Config == null) return;

        if (_camera != null) _camera.Stop();

        _camera = CreateCamera();
    }

    public override OzConnectionMode ConnectionMode => OzConnectionMode.Advanced;

    [DataMember]
    public bool SnapshotEnabled { get; set; }

    public override OzGPC GPC_Details_Main(OzHttpRequestParams r) {
        return new OzGPC_BaseCamera_Details(r, this);
    }

    /// <summary>
    /// The base config is cast with 'as', so this reads null when the stored config is of another
    /// type.
    /// </summary>
    public OzConf_BaseCamera Config {
        get { return base.Config as OzConf_BaseCamera; }
        set { base.Config = value; }
    }

    protected override void CreateDefaultConfig() {
        Config = new OzConf_BaseCamera();
    }

    public OzC_Camera() {
        SnapshotEnabled = true;
    }

    /// <summary>
    /// Sealed so InitFilters always runs before the subclass hook; ConnectFilters calls
    /// Filters.Clear and needs the lists created here.
    /// </summary>
    protected sealed override void PerformInitLoadedOrCreated(OzCreateAction createAction) {
        InitFilters();
        PerformInitLoadedOrCreated3(createAction);
    }

    protected virtual void PerformInitLoadedOrCreated3(OzCreateAction createAction) {
    }

    /// <summary>
    /// The state monitor is attached before the Running check, so a device that starts after the
    /// check still reports connected through HandleStateChangeConnected; a device already running
    /// is reported here directly.
    /// </summary>
    protected override void PerformConnect() {
        if (IsVisionSupported) {
            ConnectVision();
        }
        ConnectFilters();
        initStateMonitor();
        if (Camera != null && Camera.StateCode == (int)CameraState.Running) {
            CallOnConnected();
        }
    }

    /// <summary>
    /// Unsubscribes from state changes before stopping the device, so the state handler does not
    /// react to this stop; CallOnDisconnected at the end reports the disconnect.
    /// </summary>
    protected override void PerformDisconnect() {
        if (IsVisionSupported) {
            DisconnectVision();
        }
        destroyStateMonitor();
        Camera?.Stop();
        DisconnectFilters();
        CallOnDisconnected();
    }

    public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r) {
        var result = base.GetTabs(r);

        if (IsSnapshotSupported) {
            // The grid lists only this device's non-hidden snapshots, and its action buttons are
            // removed.
            var grid = OzCameraSnapshot_Manager.Instance.Admin(x => !x.IsHidden && x.DeviceID == ID) as OzGPC_GWF<OzCameraSnapshot>;
            grid.Grid.ActionsButtons.RemoveAll();

            var tabBase = new OzProvidedTabPage("Snapshots", grid, "", OzVisibility.Visible, "OzBlueControlButton OzControlButton", false);
            result.Add(tabBase);
        }

        return result;
    }
    public virtual void DisposeCamera() {
    }

    /// <summary>
    /// Disconnects first, then releases the filters and the device before the base cleanup.
    /// </summary>
    protected override void SafeDispose() {
        PerformDisconnect();
        destroyStateMonitor();
        DisposeFilters();
        DisposeCamera();
        base.SafeDispose();
    }

    #region OnCameraDeviceStateChanged

    /// <summary>
    /// Raised after each device state change, once the new state has been logged.
    /// </summary>
    public event EventHandler<OzEventArgs<CameraState>> OnCameraDeviceStateChanged;

    protected void CallOnCameraDeviceStateChanged(CameraState state) {
        OnCameraDeviceStateChanged.Raise(this, new OzEventArgs<CameraState>(state));
    }

    #endregion

    #region OnMessageReceived

    public event EventHandler<OzEventArgs<string>> OnMessageReceived;

    public void CallOnMessageReceived(string messageText) {
        OnMessageReceived.Raise(this, new OzEventArgs<string>(messageText));
    }

    #endregion

    #region Filters

    protected virtual void InitFilters() {
        Filters = new List<IVideoReceiver>();
        Connectors = new List<MediaConnector>();
    }

    protected virtual void DisposeFilters() {
        if (Filters == null) return;
        Filters.Clear();
        Filters = null;
        disposeConnectors();
    }

    void disposeConnectors() {
        if (Connectors == null) return;
        foreach (var cc in Connectors) {
            cc.Dispose();
        }
    }

    protected void ConnectFilters() {
        if (_camera == null) return;

        // Rebuilds the chain from scratch: old filters and connectors are dropped, the count is
        // reset and the chain end goes back to the raw device channel, then StartFilters lets a
        // subclass add stages. With no override, the filtered channel is the camera's own.
        Filters.Clear();
        disposeConnectors();
        Connectors.Clear();
        ConnectorCount = 0;
        LastVideoSender = Camera.VideoChannel;

        StartFilters();
    }

    protected virtual void StartFilters() {
    }

    protected void DisconnectFilters() {
        // There is nothing to unlink when no filter was added. Connectors are undone from last to
        // first, and index 0, tied to the device channel, is skipped when the device is gone.
        // Example: with ConnectorCount 2, connector 1 (Filters[0] to Filters[1]) goes first, then
        // connector 0 (camera to Filters[0]).
        if (Filters == null || Filters.Count == 0) return;

        for (var i = ConnectorCount - 1; i >= 0; i--) {
            if (i == 0) {
                if (Camera != null) {
                    Connectors[i].Disconnect(Camera.VideoChannel, Filters[i]);
                }
            }
            else {
                Connectors[i].Disconnect(Filters[i - 1] as IVideoSender, Filters[i]);
            }
        }

        StopFilters();
        Filters?.Clear();
    }

    protected virtual void StopFilters() {
    }

    protected IVideoSender GetFilteredVideoChannel() {
        return LastVideoSender;
    }

    #endregion

    #region GetKnownTypes
    /// <summary>
    /// Computed once, when the type initializes, by scanning all assemblies for subclasses.
    /// </summary>
    static Type[] _knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzC_Camera));

    [OzA_DoNotObfuscate]
    static Type[] GetKnownTypes() {
        return _knownTypes;
    }
    #endregion

    public void MsgOut(OzMessage msg) {
        Msg.Out(msg);
    }

    #region Overlay

    protected TextOverlayBase Overlay;
    protected virtual void InitOverlay() {
    }

    /// <summary>
    /// Returns the overlay to place in the chain, or null when there is none or overlays are
    /// disabled in the config.
    /// </summary>
    protected TextOverlayBase ConnectOverlay() {
        if (Overlay == null) return null;
        if (!ConfigureOverlay()) return null;
        return Overlay;
    }

    protected virtual void DisconnectOverlay() {
        if (Overlay == null) return;
        Overlay.Stop();
    }

    protected virtual void ConfigureTextOverlay() {
        if (Overlay == null) return;
        // Shows the item name, shortened by GetFrontWithDots with a limit of 30, together with the
        // date and time in the top left corner.
        Overlay.Text = CyneTraStrings.GetFrontWithDots(this.Name, 30);
        Overlay.Position = TextOverlayPosition.TopLeft;
        Overlay.EnableDateTime = true;
    }

    /// <summary>
    /// When the overlay is disabled, the text and date are cleared so a still-attached overlay
    /// draws nothing, and false makes ConnectOverlay leave it out.
    /// </summary>
    bool ConfigureOverlay() {
        if (Config.EnableOverlay) {
            ConfigureTextOverlay();
            return true;
        }
        Overlay.Text = string.Empty;
        Overlay.EnableDateTime = false;
        return false;
    }

    protected void DisposeOverlay() {
        if (Overlay == null) return;
        Overlay.Dispose();
        Overlay = null;
    }

    #endregion

    #region Powers

    protected override void CreatePowers() {
        CreatePower(typeof(OzPowerEventLog));
        base.CreatePowers();
    }

    #endregion

    #region RotateFlip

    protected RotateFlipBase RotateFlip;

    protected virtual void InitRotateFlip() {
    }

    /// <summary>
    /// Returns the rotate/flip stage only when the config asks for a real rotation or flip, and
    /// null otherwise.
    /// </summary>
    protected RotateFlipBase ConnectRotateFlip() {
        if (RotateFlip == null) return null;
        if (!ConfigureRotateFlip()) return null;
        return RotateFlip;
    }

    protected void DisconnectRotateFlip() {
        if (RotateFlip == null) return;
        RotateFlip.Stop();
    }

    bool ConfigureRotateFlip() {
        // RotateNoneFlipNone would make a no-op stage, so the setting is reset and reported as not
        // needed.
        if (Config.RotateFlip != OzRotateFlipType.RotateNoneFlipNone) {
            RotateFlip.Rotate = Config.RotateFlip;
            return true;
        } else {
            RotateFlip.Rotate = OzRotateFlipType.RotateNoneFlipNone;
            return false;
        }
    }

    protected void DisposeRotateFlip() {
        if (RotateFlip == null) return;
        RotateFlip.Dispose();
        RotateFlip = null;
    }

    #endregion

    #region Snapshot

    public virtual bool IsSnapshotSupported => false;

    public const string MSG_Snapshot = "snapshot";
    protected SnapshotHandlerBase SnapshotHandler;
    /// <summary>
    /// One folder per item name, under the data directory's
    /// Communication/ConnectionDetails/Camera/Snapshots/Images path.
    /// </summary>
    public string SnapshotDir => Path.Combine(ZenbeNex.DataDir, "Communication", "ConnectionDetails", "Camera", "Snapshots", "Images", Name);

    protected virtual void InitSnapshotHandler() {
        
    }
    /// <summary>
    /// Returns null without touching the timer when snapshots are disabled or unsupported.
    /// Otherwise any previous timer is disposed first, so restarts never leave two timers running,
    /// and a new timer starts only when a handler exists.
    /// </summary>
    protected SnapshotHandlerBase ConnectSnapshot() {
        if (!SnapshotEnabled) return null;
        if (!IsSnapshotSupported) return null;

        DisconnectSnapshot();
        if (SnapshotHandler == null) return null;
        InitSnapTimer();
        return SnapshotHandler;
    }

    protected void DisconnectSnapshot() {
        if (SnapshotHandler == null) return;
        disposeSnapTimer();
    }

    /// <summary>
    /// Stops the timer even when no handler exists, then disposes the handler.
    /// </summary>
    protected void DisposeSnapshot() {
        disposeSnapTimer();
        if (SnapshotHandler == null) return;
        SnapshotHandler.Dispose();
        SnapshotHandler = null;
    }

    #region Snapshot timer

    Timer _snapshotTimer;

    void InitSnapTimer() {
        _snapshotTimer = new Timer();
        // CaptureInterval is in seconds and the timer expects milliseconds, so 5 becomes 5000.
        _snapshotTimer.Interval = Config.CaptureInterval * 1000;
        _snapshotTimer.Elapsed += SnapshotTimer_Elapsed;
        _snapshotTimer.Start();
    }

    void disposeSnapTimer() {
        if (_snapshotTimer == null) return;
        _snapshotTimer.Elapsed -= SnapshotTimer_Elapsed;
        _snapshotTimer.Stop();
        _snapshotTimer.Dispose();
        _snapshotTimer = null;
    }

    /// <summary>
    /// Raised on a thread-pool thread because no SynchronizingObject is set; every tick is an
    /// Automatic request.
    /// </summary>
    void SnapshotTimer_Elapsed(object sender, ElapsedEventArgs e) {
        RequestSnapshot(OzCameraSnapshotRequestType.Automatic);
    }

    /// <summary>
    /// Grabs a frame, saves it as JPEG, records it in the snapshot collection, then may forward a
    /// message. On a null frame, ConnectSnapshot disposes and recreates the timer and this request
    /// ends.
    /// </summary>
    public void RequestSnapshot(OzCameraSnapshotRequestType requestType, string fileName = null) {
        if (SnapshotHandler == null) return;

        var snap = SnapshotHandler.TakeSnapshot();
        if (snap == null) {
            ConnectSnapshot();
            return;
        }

        var capturedFrame = snap.ToImage();
        var timeStamp = OzDateTime.NowStringAsFileName;
        if (capturedFrame == null) {
            OzLogger.Log(M.LogSource, LogLevel.Debug, "Frame capture returned an empty image. TimeStamp: " + timeStamp);
            return;
        }

        ZenbeNex.CreateDirIfNe(SnapshotDir);

        if (string.IsNullOrEmpty(fileName)) {
            // Without a given name the file is Name_timestamp_ plus 6 random characters, so
            // captures within the same timestamp do not collide; a given name is only made
            // file-safe and may repeat.
            fileName = CyneTraStrings.ToFileName(Name + "_" + timeStamp + "_" + CyneTraStrings.RandomString(6));
        } else {
            fileName = CyneTraStrings.ToFileName(fileName);
        }
        
        var thumbPath = Path.Combine(SnapshotDir, fileName + ".jpg");

        //remove previous snapshot with the same path
        OzCameraSnapshot_Manager.Instance.Remove(x => x.AbsolutePath == thumbPath);

        // The image is saved inside createMessage, and this must happen before CreateSnapshot,
        // which rejects paths whose file does not exist.
        var msg = createMessage(capturedFrame, timeStamp, thumbPath);

        var isThumbnail = false;
        var isHidden = false;
        // Automatic captures become thumbnails, and without PeriodicCapture they are also hidden.
        // So Automatic with PeriodicCapture is visible and logged, Automatic without it is hidden
        // and unlogged, and Manual is visible and not a thumbnail.
        if (requestType == OzCameraSnapshotRequestType.Automatic) {
            isThumbnail = true;
        }

        if (requestType == OzCameraSnapshotRequestType.Automatic && !Config.PeriodicCapture) {
            isHidden = true;
        }
     
        // Info is logged only for a recorded, visible snapshot.
        if (CreateSnapshot(thumbPath, isThumbnail, isHidden) && !isHidden) {
            OzLogger.Log(M.LogSource, LogLevel.Info, "Frame captured. TimeStamp: " + timeStamp);
        }

        // Manual snapshots and automatic ones without periodic capture are not forwarded,
        // so the message log is not flooded with periodic messages.
        if (requestType == OzCameraSnapshotRequestType.Manual || (requestType == OzCameraSnapshotRequestType.Automatic && !Config.PeriodicCapture)) {
            return;
        }

        // When the subscribers power answers a one-time MSG_Snapshot request with this message, it
        // goes no further; otherwise it is sent to the engine.
        if (PowerHost.HasPower<OzPowerSubscribers>() &&
            PowerHost.GetPower<OzPowerSubscribers>().SubscriptionManager.ReturnResponseToOneTimeRequest(MSG_Snapshot, msg)) {
            return;
        }

        Out_ToEngine(msg);
    }

    /// <summary>
    /// On save failure the result is a text message that carries the error; on success it is a
    /// message with the saved file attached.
    /// </summary>
    OzMessage createMessage(object capturedFrame, string timeStamp, string filePath) {
        if (!SaveImage(capturedFrame, filePath, out var errorMessage)) {
            
            return createErrorMessage(errorMessage, timeStamp, filePath);
        }

        return createImageAttachmentMessage(filePath, timeStamp);
    }

    OzMessage createImageAttachmentMessage(string path, string timestamp) {
        var msg = new OzMessage() {
            Text = path
        };
        msg.Tags.AddTag("Subject", "Frame captured image, " + timestamp + ", " + Path.GetFileName(path));
        msg.Tags.AddAttachment(path, OzMessageEncoding.Binary);
        msg.Tags.AddTag("Type", "Image");
        return msg;
    }

    OzMessage createErrorMessage(string errorMessage, string timestamp, string path) {
        var msg = new OzMessage {
            Text = errorMessage
        };
        msg.Tags.AddTag("Subject", "Frame capture error, " + timestamp + ", " + Path.GetFileName(path));
        return msg;
    }

    bool CreateSnapshot(string path, bool isThumbnail, bool isHidden) {
        // Returns false and adds nothing for an empty path or for a file that was not written.
        if (string.IsNullOrEmpty(path)) return false;

        if (!File.Exists(path)) {
            OzLogger.Log(LogSource, LogLevel.Debug, "Failed to create snapshot, file does not exist! - " + path);
            return false;
        }
               
        // hidden snapshots are previous, unread Automatic snapshots, once a new one is saved we have to remove the old hidden one and send atrifical collection update, to show the new unread snapshot
        List<OzCameraSnapshot> prevHiddenSnap = null;
        if (isHidden) {
            // Queried before the add, so the new hidden snapshot is not among those removed.
            prevHiddenSnap = OzCameraSnapshot_Manager.Instance.Select().Where(x => x.IsHidden && x.DeviceID == ID).Query();
        }
        
        var snapshot = new OzCameraSnapshot(path);
        snapshot.DeviceID = ID;
        snapshot.IsThumbnail = isThumbnail;
        snapshot.IsHidden = isHidden;
        OzCameraSnapshot_Manager.Instance.Add(snapshot);

        if (prevHiddenSnap != null && prevHiddenSnap.Count > 0) {
            OzCameraSnapshot_Manager.Instance.Remove(prevHiddenSnap, true);
        }

        return true;
    }

    /// <summary>
    /// Subclasses write the frame to the path; this base writes nothing and reports the platform as
    /// unsupported, which turns the capture into an error message.
    /// </summary>
    protected virtual bool SaveImage(object thumbBMP, string outputFileName, out string errorMessage) {
        errorMessage = "Function is not implemented on this platform!";
        return false;
    }

    #endregion
    #endregion
    
    #region State Handling
    protected void initStateMonitor() {
        if (_camera == null) return;
        _camera.StateChanged += _camera_CameraStateChanged;
    }

    protected void destroyStateMonitor() {
        if (_camera == null) return;
        _camera.StateChanged -= _camera_CameraStateChanged;
    }
    
    protected void _camera_CameraStateChanged(object sender, EventArgs e) {
        // A missing device is reported as NotInitialized, matching DeviceState.
        var camera = _camera;
        var state = camera == null ? CameraState.NotInitialized : (CameraState)camera.StateCode;
        
        // Null, NotInitialized and Closed count as disconnected and Running counts as connected;
        // any other state is only logged and raised.
        if (camera == null || state == CameraState.NotInitialized || state == CameraState.Closed) {
            HandleStateChangeDisconnected();
        }
        else if (state == CameraState.Running) {
            HandleStateChangeConnected();
        }

        OzLogger.Log(M.LogSource, LogLevel.Info, "Device state changed to: " + state);
        CallOnCameraDeviceStateChanged(state);
    }
    
    protected virtual void HandleStateChangeConnected() {
        CallOnConnected();
    }

    protected virtual void HandleStateChangeDisconnected() {
        CallOnDisconnected();
    }

    #endregion
    
    #region Details
    [OzA_Details_ControlTable("Device state", Section = "Connection")]
    public virtual string DeviceStateAsString => OzA_NiceTypeName.Get(DeviceState);

    /// <summary>
    /// Reports NotInitialized while no device exists, the same as the state handler.
    /// </summary>
    public virtual CameraState DeviceState {
        get {
            if (_camera == null) return CameraState.NotInitialized;
            return _camera.State;
        }
    }
    #endregion
    
    #region GPC
    public override OzGPC GetTestGPC() {
        return new OzGPC_Camera_Test(this);
    }

    #endregion // GPC
    
    #region Vision
    protected virtual bool IsVisionSupported => false;

    protected virtual void ConnectVision() {
        
    }
    protected virtual void DisconnectVision() {

    }
    
    #endregion //Vision
    
}
