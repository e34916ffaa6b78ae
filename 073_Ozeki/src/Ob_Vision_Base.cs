using Ozeki.Common;
using Ozeki.Media;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Interface to handle vision detections by objects that hold camera.
    /// </summary>
    public interface IOzVision
    {
        OzItemManager<OzDetectionLog_Vision> DetectedImages { get; }
    }

    /// <summary>
    /// Camera rotation type to rotate camera frame
    /// </summary>
    public enum OzCameraRotateType : byte
    {
        /// <summary>
        /// Camera will not rotate, default value
        /// </summary>
        [OzA_NiceTypeName("No rotation")]
        NoRotate = 0,

        /// <summary>
        /// Camera rotates 90 degrees clockwise
        /// </summary>
        [OzA_NiceTypeName("90-degree clockwise")]
        Rotate90 = 1,

        /// <summary>
        /// Camera rotates 180 degrees clockwise
        /// </summary>
        [OzA_NiceTypeName("180-degree clockwise")]
        Rotate180 = 2,

        /// <summary>
        /// Camera rotates 270 degrees clockwise
        /// </summary>
        [OzA_NiceTypeName("270-degree clockwise")]
        Rotate270 = 3,
    }

    /// <summary>
    /// Vision managed object with configuration gui, inherited by vision detectors
    /// </summary>
    [DataContract(Name = "OzVisionBase", Namespace = "Ozeki")]
    [KnownType("GetKnownTypes")]
    public class OzVisionBase : OzUSBCamera_Config
    {
        /// <summary>
        /// Path where the original and detected frames saved each time detection made.
        /// </summary>
        public string FilterDir { get; private set; }

        /// <summary>
        /// Path where the original and detected frames by this filter saved each time detection made.
        /// </summary>
        protected string FilterSpecificDir { get; set; }

        /// <summary>
        /// Returns if the vision will raise events.
        /// </summary>
        public virtual bool CanRaiseEvent { get { return false; } }

        /// <summary>
        /// Time delay in seconds between sending messages on detections to avoid spam
        /// </summary>
        [OzA_Form("DelayBetweenSending", Label = "Sensing delay", TabPage = "Vision", GroupBox = "Detection", Description = "Choose time period between detections.", After = "sec", Popup ="To avoid duplicate detections, it is recommended to set a delay between detections.", InitParameters = new object [] {1,Int32.MaxValue })]
        [DataMember]
        public virtual int DelayBetweenSensing { get { return _sensingDelay; } set { _sensingDelay = value; SetSensingDelay(_sensingDelay); } }

        /// <summary>
        /// If checked, detected frames are saved as snapshot images
        /// </summary>
        [OzA_Form("SaveDetectedSnapshots", Label = "", LabelPosition=OzA.LabelPosition.After, TabPage = "Vision", GroupBox = "Detection", After = "Save detected snapshots", Description = "You can save detected frames as snapshot images")]
        [DataMember]
        public bool SaveDetectedSnapshots { get; set; }

        /// <summary>
        /// Play sound on detection enabled or disabled
        /// </summary>
        [OzA_Form("PlaySound", Label = "", LabelPosition = OzA.LabelPosition.After, TabPage = "Vision", GroupBox = "Play sound", After = "Play sound on succesful detection", Description = "In case of detection, you can hear a beep from a chosen audio device")]
        [DataMember]
        public virtual bool PlaySound { get; set; }
        
        /// <summary>
        /// Send message toggle
        /// </summary>
        [OzA_Form("SendAlertMessage", Label = "", LabelPosition = OzA.LabelPosition.After, TabPage = "General", GroupBox = "Alert message", After = "Send alert message", Order = 20)]
        [DataMember]
        public bool SendAlertMessage { get; set; }

        [DataMember]
        private string _toConnectionID;

        private OzC _toConnectionCache;

        /// <summary>
        /// Connection to send alert message to in case of person detection
        /// </summary>
        [OzA_Form("ToConnection", Label = "To connection", TabPage = "General", GroupBox = "Alert message", Type = typeof(OzGPC_ComboBox_Connection_Filtered), InitParameters = new object[] { 99999, false }, Order = 22)]
        public OzC ToConnection
        {
            get
            {
                // Resolved lazily from the saved ID because only the ID is serialized.
                return _toConnectionCache ?? (_toConnectionCache = OzConnectionManager.Instance[_toConnectionID]);
            }

            set
            {
                _toConnectionCache = value;

                // Throws on null; clearing the connection this way is not supported.
                _toConnectionID = value.ID;
            }
        }

        /// <summary>
        /// Address to send alert message to in case of person detection
        /// </summary>
        [OzA_Form("ToAddress", Label = "To address", TabPage = "General", GroupBox = "Alert message", CSSStyle = "width: 230px;", Order = 24)]
        [DataMember]
        public string ToAddress { get; set; }
        /// <summary>
        /// Text of the message to sent to desired destination provided in connection parameters.
        /// </summary>
        [OzA_Form("Message", Label = "Message", TabPage = "General", GroupBox = "Alert message", Type = typeof(OzGPC_TextArea), Order = 26, LabelPosition = OzA.LabelPosition.After)]
        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Include snapshot as attachment of the sent alert message
        /// </summary>
        [OzA_Form("IncludeSnapshot", Label = "", LabelPosition = OzA.LabelPosition.After, TabPage = "General", GroupBox = "Alert message", Order = 28, After = "Include snapshot as attachment", Popup = "In this case, the snapshot is saved automatically.")]
        [DataMember]
        public bool IncludeSnapshot { get; set; }

        private static Type[] _knownTypes = null;

        /// <summary>
        /// Derived types are collected once so the serializer can recognise every vision subclass.
        /// </summary>
        static OzVisionBase()
        {
            loadKnownTypes();
        }

        private static void loadKnownTypes()
        {
            _knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzVisionBase));
        }

        /// <summary>
        /// Called by name through KnownType, so it must keep this name.
        /// </summary>
        [OzA_DoNotObfuscate]
        private static Type[] GetKnownTypes()
        {
            return _knownTypes;
        }

        /// <summary>
        /// Media connector of the vision
        /// </summary>
        protected MediaConnector Connector { get; set; }

        /// <summary>
        /// Camera frame capture component of the vision
        /// </summary>
        protected FrameCaptureBase FrameCapture { get; set; }

        /// <summary>
        /// Constructs new vision with default settings
        /// </summary>
        public OzVisionBase()
        {
            // Defaults for new items; a deserialized item keeps its saved values.
            _sensingDelay = 5;
            SaveDetectedSnapshots = true;
        }

        /// <summary>
        /// Initialize class, load configration from file if exists
        /// </summary>
        protected sealed override void InitLoadedOrCreated2(OzCreateAction createAction)
        {
            Init();
        }

        private int _sensingDelay;

        protected virtual void DoInit()
        {
        }

        private const string TabPage_General = "General";
        private const string GroupBox_AlertMessage = "Alert message";

        private void Init()
        {
            // One folder per vision item, keyed by its ID.
            FilterDir = Path.Combine(ZenbeNex.DataDir, "Communication", "ConnectionDetails", "Camera", "Vision", ID);
            Connector = new MediaConnector();
            InitFrameCapture();
            InitBeepPlayer();
            DoInit();
        }

        /// <summary>
        /// Initializes frame capture component of the vision. Invoked after configuration load.
        /// </summary>
        protected virtual void InitFrameCapture()
        {
        }

        /// <summary>
        /// Initializes beep player. Invoked after configuration load.
        /// </summary>
        /// <returns>true if succeded</returns>
        protected virtual bool InitBeepPlayer()
        {
            return false;
        }

        private void sendAlertMessageIfSet(OzC c, OzCVDetectionArgsBase args, string niceName, DateTime dateTime, string snapshotPath)
        {
            if (!SendAlertMessage)
            {
                return;
            }
            // Checks the saved ID rather than ToConnection, so an ID that no longer resolves still
            // goes on to send.
            if (string.IsNullOrWhiteSpace(_toConnectionID) || string.IsNullOrWhiteSpace(ToAddress))
            {
                return;
            }
            OzMessage msg = createMessage(args);
            // Invariant culture keeps the subject format the same regardless of server locale.
            string timeString = dateTime.ToString(CultureInfo.InvariantCulture);
            // The attachment is added only if the file really exists, so a failed save falls back
            // to a text-only alert.
            if (IncludeSnapshot && !string.IsNullOrEmpty(snapshotPath) && System.IO.File.Exists(snapshotPath))
            {
                msg.Tags.AddTag("Subject", niceName + " detected image, " + timeString + ", " + System.IO.Path.GetFileName(snapshotPath));
                msg.AttachmentAdd(snapshotPath, "Snapshot", "image/jpeg");
                c.Msg.Out(msg);
            }
            else
            {
                msg.Tags.AddTag("Subject", niceName + " detected, " + timeString);
                c.Msg.Out(msg);
            }
        }

        private OzMessage createMessage(OzCVDetectionArgsBase args)
        {
            string content = GetMessageContent(args);
            OzMessage msg = new OzMessage()
            {
                ToConnection = _toConnectionID,
                ToAddress = ToAddress,
                Text = content
            };
            msg.Tags.AddTag("HtmlBody", content);
            return msg;
        }

        /// <summary>
        /// Gets the text content of the sent email.
        /// </summary>
        /// <param name="args">detection event argument</param>
        /// <returns>email content</returns>
        protected virtual string GetMessageContent(OzCVDetectionArgsBase args)
        {
            return Message;
        }

        /// <summary>
        /// Add more camera to the list, which will be sensed
        /// </summary>
        /// <param name="camera">camera to sense</param>
        public void AttachToCamera(OzC_Camera camera)
        {
            CameraList.Add(camera);
            StartFiltering(camera);
        }

        private List<OzC_Camera> _cameraList = null;
        protected List<OzC_Camera> CameraList
        {
            get
            {
                return _cameraList ?? (_cameraList = new List<OzC_Camera>());
            }
        }

        /// <summary>
        /// Removes camera from camera list, which will not be sensed anymore
        /// </summary>
        /// <param name="camera">camera to remove</param>
        public void DetachFromCamera(OzC_Camera camera)
        {
            CameraList.Remove(camera);
            StopFiltering(camera);
        }

        /// <summary>
        /// Start sensing a camera
        /// </summary>
        /// <param name="camera">camera to sense</param>
        protected virtual void StartFiltering(OzC_Camera camera)
        {
        }

        /// <summary>
        /// Stop sensing a camera
        /// </summary>
        /// <param name="camera">camera to sense</param>
        protected virtual void StopFiltering(OzC_Camera camera)
        {
        }

        /// <summary>
        /// Sets the delay between detections to avoid spam. Called when delay setting is selected.
        /// </summary>
        /// <param name="sensingDelay">new sensing delay value v seconds</param>
        protected virtual void SetSensingDelay(int sensingDelay)
        {
        }

        /// <summary>
        /// Subscribes to event to receive feedback when device is disposed
        /// </summary>
        /// <param name="camera">camera to subscribe</param>
        protected void WireUpCameraEvent(OzC_Camera camera)
        {
            camera.OnCameraDeviceStateChanged += Camera_OnCameraDeviceStateChanged;
        }

        /// <summary>
        /// Unsubscribes to event
        /// </summary>
        /// <param name="camera">camera to unsubscribe</param>
        protected void WireDownCameraEvent(OzC_Camera camera)
        {
            camera.OnCameraDeviceStateChanged -= Camera_OnCameraDeviceStateChanged;
        }

        private void Camera_OnCameraDeviceStateChanged(object sender, OzEventArgs<Ozeki.Camera.CameraState> e)
        {
            Ozeki.Camera.ICamera cam = sender as Ozeki.Camera.ICamera;
            if (cam == null)
            {
                return;
            }
            // Only a disposed camera stops filtering; other state changes are ignored.
            if (cam.State == Ozeki.Camera.CameraState.Disposed) //Stop filtering when camera was disposed
            {
                StopFiltering(sender as OzC_Camera);
            }
        }

        /// <summary>
        /// Proceses detections. Called by derived classes when a detection is made.
        /// </summary>
        /// <param name="vision">vision instance</param>
        /// <param name="e">detection event argument</param>
        /// <param name="message">detection message</param>
        protected void ProcessDetected(IOzVision vision, OzCVDetectionArgsBase e, string message)
        {
            if (vision == null)
            {
                return;
            }
            OzC_Camera cam = vision as OzC_Camera;
            if (cam == null)
            {
                return;
            }

            if (CanRaiseEvent)
            {
                cam.CallOnMessageReceived(message);
            }
            OzLogger.Log(cam.M.LogSource, LogLevel.Debug, message);

            if (PlaySound)
            {
                PlayBeep();
            }
            string niceName = OzA_NiceTypeName.GetName(GetType());
            string fullPath = String.Empty;
            DateTime dateTime = OzDateTime.Now;
            OzImage saveImage = e.DetectedFrame;
            // A snapshot is saved when attachments are wanted even if saving snapshots is off.
            if (SaveDetectedSnapshots || IncludeSnapshot)
            {
                if (saveImage != null)
                {
                    // Example name: "detected_Face_2024-01-02_03-04-05.123.jpg"; FFF drops
                    // trailing zero fractions.
                    fullPath = Path.Combine(FilterSpecificDir, "detected_" + niceName + "_" + dateTime.ToString("yyyy-MM-dd_HH-mm-ss.FFF") + ".jpg");
                    try
                    {
                        saveImage.Save(fullPath, OzImageFormat.Jpeg);
                    }
                    catch (Exception exc)
                    {
                        OzLoggerAdvanced.LogException(exc, "An error occured ");
                    }
                    
                }
            }
            OzDetectionLog_Vision detectLog = new OzDetectionLog_Vision();
            detectLog.DetectionString = message;

            // The log enters DetectedImages only when a file was written, but the provider cache
            // below gets it either way.
            if (SaveDetectedSnapshots || IncludeSnapshot)
            {
                if (System.IO.File.Exists(fullPath))
                {
                    detectLog.AbsolutePath = fullPath;
                    vision.DetectedImages.Add(detectLog);
                }
            }
            IOzDetectionLogProvider_C provider = vision as IOzDetectionLogProvider_C;
            if (provider != null)
            {
                provider.DetectionLogCache.Add(detectLog);
            }
            sendAlertMessageIfSet(cam, e, niceName, dateTime, fullPath);
            // The detected frame is disposed here, so callers must not use e.DetectedFrame
            // afterwards.
            if (saveImage != null)
            {
                saveImage.Dispose();
                saveImage = null;
            }
        }

        /// <summary>
        /// Plays sound on detection
        /// </summary>
        protected virtual void PlayBeep()
        {
        }

        /// <summary>
        /// Releases the connector, the frame capture and the camera list
        /// </summary>
        protected override void SafeDispose()
        {
            // Each reference is cleared after release so a repeated call skips it.
            if (Connector != null)
            {
                Connector.Dispose();
                Connector = null;
            }
            if (FrameCapture != null)
            {
                FrameCapture.Dispose();
                FrameCapture = null;
            }
            if (_cameraList != null)
            {
                _cameraList.Clear();
                _cameraList = null;
            }
            base.SafeDispose();
        }
    }
}
