/*
 * Base configuration for vision filters on USB cameras. It holds the detection, snapshot, sound
 * and alert-message settings and the flow shared by every derived vision. After load or creation,
 * Init sets the filter's data directory, creates a media connector and calls the derived hooks for
 * frame capture, beep player and specific setup. Attaching or detaching a camera updates the
 * camera list and calls the derived start or stop hook, and a camera that reports Disconnected is
 * stopped too. A derived vision calls ProcessDetected on each detection, which notifies the
 * camera, logs, beeps, saves a snapshot, records a detection log and optionally sends an alert.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Ozeki.RTSPCameraPackage;
using Ozeki.Media;

namespace Ozeki
{
    [DataContract(Name = "OzVisionBase", Namespace = "Ozeki")]
    [KnownType("GetKnownTypes")]
    public class OzVisionBase : OzUSBCamera_Config
    {
        #region Variables

        /// <summary>
        /// The static constructor fills this once with every type derived from this class. The
        /// KnownType attribute hands it to the data contract serializer, so derived visions can be
        /// serialized where this type is expected.
        /// </summary>
        private static Type[] _knownTypes;

        private int _sensingDelay;

        private List<OzC_Camera> _cameraList;

        /// <summary>
        /// Only the connection ID is serialized; the connection object is looked up lazily and
        /// cached in the field below.
        /// </summary>
        [DataMember]
        private string _toConnectionID;
        private OzC _toConnectionCache;

        private const string TabPage_General = "General";
        private const string GroupBox_AlertMessage = "Alert message";

        #endregion


        #region Props

        public string FilterDir { get; private set; }

        // In the derived class
        // With respect to the directory structure
        // Set the name of the vision
        protected string FilterSpecificDir { get; set; }

        /// <summary>
        /// False here, so ProcessDetected passes nothing to the camera's message event unless a
        /// derived vision overrides this.
        /// </summary>
        public virtual bool CanRaiseEvent
        {
            get { return false; }
        }


        /// <summary>
        /// Every set, including one made during deserialization, forwards the value to
        /// SetSensingDelay so derived visions can pass it on. The constructor's default is written
        /// to the field directly and does not go through this hook.
        /// </summary>
        [DataMember]
        [OzA_Form("DelayBetweenSending", Label = "Sensing delay", TabPage = "Vision", InitParameters = new object[] { 1, int.MaxValue }, GroupBox = "Detection", Description = "Choose time period between detections.", After = "sec", Popup = "To avoid duplicate detections, it is recommended to set a delay between detections.")]
        public virtual int DelayBetweenSensing 
        { 
            get { return _sensingDelay;  }
            set 
            {
                _sensingDelay = value;
                SetSensingDelay(_sensingDelay);
            }
        }

        [DataMember]
        [OzA_Form("SaveDetectedSnapshots", Label = "", LabelPosition = OzA.LabelPosition.After, TabPage = "Vision", GroupBox = "Detection", After = "Save detected snapshots", Description = "You can save detected frames as snapshot images")]
        public bool SaveDetectedSnapshots { get; set; }

        [DataMember]
        [OzA_Form("PlaySound", Label = "", LabelPosition = OzA.LabelPosition.After, TabPage = "Vision", GroupBox = "Play sound", After = "Play sound on succesful detection", Description = "In case of detection, you can hear a beep from a chosen audio device")]
        public virtual bool PlaySound { get; set; }

        protected MediaConnector Connector { get; set; }
        protected FrameCaptureBase FrameCapture { get; set; }

        #region Send alert message after detection
        [DataMember]
        [OzA_Form("SendAlertMessage", Label = "", LabelPosition = OzA.LabelPosition.After, TabPage = TabPage_General, GroupBox = GroupBox_AlertMessage, Order = 20, After = "Send alert message")]
        public bool SendAlertMessage { get; set; }
        [OzA_Form("ToConnection", Label = "To connection", TabPage = TabPage_General, GroupBox = GroupBox_AlertMessage, Order = 22, Type = typeof(OzGPC_ComboBox_Connection_Filtered), InitParameters = new object[] { 99999, false })]
        public OzC ToConnection
        {
            // Looked up by ID in the connection manager on first read and then cached. A null
            // result is not cached, so the lookup repeats on each read until a connection is
            // found.
            get { return _toConnectionCache ?? (_toConnectionCache = OzConnectionManager.Instance[_toConnectionID]); }
            set
            {
                _toConnectionCache = value;
                _toConnectionID = value.ID;
            }
        }
        [DataMember]
        [OzA_Form("ToAddress", Label = "To address", TabPage = TabPage_General, GroupBox = GroupBox_AlertMessage, Order = 24, CSSStyle = "width: 230px;")]
        public string ToAddress { get; set; }
        [DataMember]
        [OzA_Form("Message", Label = "Message", LabelPosition = OzA.LabelPosition.After, TabPage = TabPage_General, GroupBox = GroupBox_AlertMessage, Order = 26, Type = typeof(OzGPC_TextArea))]
        public string Message { get; set; }
        [DataMember]
        [OzA_Form("IncludeSnapshot", Label = "", LabelPosition = OzA.LabelPosition.After, TabPage = TabPage_General, GroupBox = GroupBox_AlertMessage, Order = 28, After = "Include snapshot as attachment", Popup = "In this case, the snapshot is saved automatically.")]
        public bool IncludeSnapshot { get; set; }
        #endregion

        #endregion

        // Obfuscator moves each to ones
        // KnownType attribute should be changed
        // Call it before these ones like reflections
        [OzA_DoNotObfuscate]
        static Type[] GetKnownTypes()
        {
            return _knownTypes;
        }
        // Stores the derived types of OzVisionBase
        static OzVisionBase()
        {
            // Runs before the type is first used, including a call to GetKnownTypes, so the list
            // is ready when a serializer asks for it.
            loadKnownTypes();
        }
        private static void loadKnownTypes()
        {
            _knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzVisionBase), false);
        }


        /// <summary>
        /// New visions start with a 5 second sensing delay and with snapshot saving on.
        /// </summary>
        public OzVisionBase()
            : base()
        {
            _sensingDelay = 5;
            SaveDetectedSnapshots = true;
        }

        /// <summary>
        /// Sealed so every derived vision goes through Init; derived setup belongs in DoInit,
        /// InitFrameCapture and InitBeepPlayer.
        /// </summary>
        protected sealed override void InitLoadedOrCreated2(OzCreateAction createAction)
        {
            this.Init();
        }

        protected virtual void SetSensingDelay(int sensingDelay) { }

        /// <summary>
        /// The connector is created before the hooks run, so InitFrameCapture and DoInit can use
        /// it; frame capture and the beep player are set up before DoInit.
        /// </summary>
        private void Init()
        {
            // Each vision gets its own folder under the data directory, named by its ID.
            this.FilterDir = Path.Combine(ZenbeNex.DataDir, "Communication", "ConnectionDetails", "Camera", "Vision", this.ID);
            Connector = new MediaConnector();

            // To be able to detect the object with frames
            // It is located in the derived visions
            this.InitFrameCapture();

            // Only if the derived vision can play a beep
            this.InitBeepPlayer();

            // Construct concrete vision
            this.DoInit();
        }

        protected virtual void DoInit()
        {

        }

        protected virtual void InitFrameCapture()
        {
            // Can be empty
        }

        protected virtual bool InitBeepPlayer()
        {
            return false;
        }

        protected virtual void PlayBeep()
        {
            // Can be empty
        }


        // Get the list of connected cameras
        protected List<OzC_Camera> CameraList
        {
            get
            {
                // Created on first read, and created again if read after SafeDispose has cleared
                // it.
                return _cameraList ?? (_cameraList = new List<OzC_Camera>());
            }
        }


        #region Camera Attach - Detach

        /// <summary>
        /// The camera is added even if it is already listed, so attaching twice lists it twice;
        /// DetachFromCamera removes one entry per call.
        /// </summary>
        public void AttachToCamera(OzC_Camera camera)
        {
            CameraList.Add(camera);
            this.StartFiltering(camera);
        }

        public void DetachFromCamera(OzC_Camera camera)
        {
            CameraList.Remove(camera);
            this.StopFiltering(camera);
        }

        #region Derived vision

        // Derived visions should call these ones
        protected virtual void StartFiltering(OzC_Camera camera)
        {
            // Empty
            // These ones can be implemented in the derived class
        }

        protected virtual void StopFiltering(OzC_Camera camera)
        {
            // Empty
            // These ones can be implemented in the derived class
        } 

        #endregion

        #region Events wire - unwire

        protected void WireUpCameraEvent(OzC_Camera camera)
        {
            camera.OnCameraDeviceStateChanged += Camera_OnCameraDeviceStateChanged;
        }
        protected void WireDownCameraEvent(OzC_Camera camera)
        {
            camera.OnCameraDeviceStateChanged -= Camera_OnCameraDeviceStateChanged;
        }

        /// <summary>
        /// The sender is read as a camera device for its state, and as a camera configuration to
        /// pass to StopFiltering; if it is not a camera configuration, StopFiltering receives null.
        /// Only Disconnected acts, and nothing here restarts filtering when the camera reconnects.
        /// </summary>
        private void Camera_OnCameraDeviceStateChanged(object sender, OzEventArgs<Ozeki.Camera.CameraState> e)
        {
            Ozeki.Camera.ICamera _cameraDevice = sender as Ozeki.Camera.ICamera;

            if (_cameraDevice == null)
            {
                return;
            }

            if (_cameraDevice.State == Ozeki.Camera.CameraState.Disconnected)
            {
                this.StopFiltering(sender as OzC_Camera);
            }
        } 

        #endregion

        #endregion


        #region Message after successful detection

        // Derived visions should call these ones
        protected void ProcessDetected(IOzVision vision, OzCVDetectionArgsBase e, string message)
        {
            // Targeted camera
            if (vision == null)
            {
                return;
            }

            // Only camera configurations are handled; a null or other vision returns before
            // anything is logged or saved.
            OzC_Camera oc_vision = vision as OzC_Camera;

            if (oc_vision == null)
            {
                return;
            }

            // Can call this event
            if (this.CanRaiseEvent)
            {
                // Call event
                oc_vision.CallOnMessageReceived(message);
            }

            // Log the message
            OzLogger.Log(oc_vision.M.LogSource, LogLevel.Debug, message);

            // Play a beep
            if (this.PlaySound)
            {
                PlayBeep();
            }


            // Save the snapshot
            string type_nicename = OzA_NiceTypeName.GetName(this.GetType());

            // Stays empty when no snapshot is saved; File.Exists returns false for it, so both the
            // log entry and the alert treat it as having no snapshot.
            string fullpath = String.Empty;
            DateTime now = OzDateTime.Now;

            OzImage current = e.DetectedFrame;
            // IncludeSnapshot alone also saves the file, because the alert attachment is read from
            // disk.
            if (this.SaveDetectedSnapshots || this.IncludeSnapshot)
            {
                if (current != null)
                {
                    // Fullpath: 'FilterSpecificDir'/detected_'NiceName'_'yyyy-MM-dd_HH-mm-ss.FFF'.jpg
                    fullpath = Path.Combine(FilterSpecificDir, string.Format("detected_{0}_{1}.jpg", type_nicename, now.ToString("yyyy-MM-dd_HH-mm-ss.FFF")));
                    // A failed save is logged and processing goes on. If no file was written, the
                    // existence checks below keep the path off the log entry and send the alert
                    // without an attachment.
                    try
                    {
                        current.Save(fullpath, OzImageFormat.Jpeg);
                    }
                    catch (Exception e1)
                    {
                        OzLoggerAdvanced.LogException(e1, "An error occured ");
                    }
                } 
            }


            // Log into ConsoleGUI
            OzDetectionLog_Vision log = new OzDetectionLog_Vision();
            // The log entry is always created. It gets a path and joins the vision's detected
            // image list only when the snapshot file exists, but it goes to the detection log
            // cache either way if the vision provides one.
            log.DetectionString = message;
            
            if (this.SaveDetectedSnapshots || this.IncludeSnapshot)
            {
                if (File.Exists(fullpath))
                {
                    log.AbsolutePath = fullpath;
                    vision.DetectedImages.Add(log);
                }
            }


            IOzDetectionLogProvider_C provider_c = vision as IOzDetectionLogProvider_C;
            (provider_c)?.DetectionLogCache.Add(log);


            // Send message
            this.sendAlertMessageIfSet(oc_vision, e, type_nicename, now, fullpath);
            

            // Dispose image to save memory
            if (current != null)
            {
                // The detected frame from the event arguments is disposed after the save and the
                // alert, so callers should not use e.DetectedFrame after ProcessDetected returns.
                current.Dispose();
                current = null;
            }
        }

        /// <summary>
        /// Nothing is sent unless alerts are on and both a connection ID and a recipient address
        /// are set. With IncludeSnapshot and an existing file, the subject names the file and the
        /// image is attached; otherwise the subject holds only the type name and time.
        /// </summary>
        private void sendAlertMessageIfSet(OzC c, OzCVDetectionArgsBase args, string niceName, DateTime dateTime, string snapshotPath)
        {
            // Do not has to send it
            if (!this.SendAlertMessage)
            {
                return;
            }

            // No connection or no receiver
            if (string.IsNullOrWhiteSpace(_toConnectionID) || string.IsNullOrWhiteSpace(this.ToAddress))
            {
                return;
            }


            OzMessage message = createMessage(args);


            // Invariant culture keeps the time text the same whatever the machine's locale.
            string timestamp_string = dateTime.ToString(CultureInfo.InvariantCulture);


            // Include snapshot|IncludeSnapshot is set and the correct path is set
            if (this.IncludeSnapshot && !string.IsNullOrEmpty(snapshotPath) &&
                File.Exists(snapshotPath))
            {
                message.Tags.AddTag("Subject", niceName + " detected image, " + timestamp_string + ", " + Path.GetFileName(snapshotPath));
                message.AttachmentAdd(snapshotPath, "Snapshot", "image/jpeg");

                c.Msg.Out(message);

                return;
            }


            message.Tags.AddTag("Subject", niceName + " detected, " + timestamp_string);

            c.Msg.Out(message);
        }

        private OzMessage createMessage(OzCVDetectionArgsBase args)
        {
            // The content comes from GetMessageContent, which derived visions can override to
            // describe the detection; the base class returns the configured Message.
            string content = GetMessageContent(args);

            OzMessage message = new OzMessage()
            {
                ToConnection = _toConnectionID,
                ToAddress = this.ToAddress,
                Text = content
            };

            // For e-mail
            message.Tags.AddTag("HtmlBody", content);

            return message;
        }

        protected virtual string GetMessageContent(OzCVDetectionArgsBase args)
        {
            return this.Message;
        }

        #endregion

        /// <summary>
        /// Each member is set to null after release, so a second call skips what is already gone
        /// before disposing the base.
        /// </summary>
        protected override void SafeDispose()
        {
            // Connector
            if (Connector != null)
            {
                Connector.Dispose();
                Connector = null;
            }

            // FrameCapture
            if (FrameCapture != null)
            {
                FrameCapture.Dispose();
                FrameCapture = null;
            }

            // CameraList
            if (_cameraList != null)
            {
                _cameraList.Clear();
                _cameraList = null;
            }


            base.SafeDispose();
        }
    }
}
