/*
 * Base class for a named, persisted recording job bound to one camera device, which records the
 * stream into files in slices of at most MaxFileSize. StartRecording creates an OzRecordingTask,
 * and each time that task's timer elapses the job creates another task with a fresh file. When a
 * task reports multiplexing completed, the job stores an OzVideoRecording for the file, optionally
 * sends it as a message, and drops the task from ActiveRecordings. Manager lifecycle events arrive
 * through HandleOnUpdated and the virtual CaseOf hooks, and camera events arrive through handlers
 * attached in the RecorderDevice setter; subclasses override these to decide when to start and
 * stop.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.IO;
using Ozeki.Camera;

namespace Ozeki
{
    [OzA_NiceTypeName("Recording job")]
    [OzA_Icon("Camera_TypeIcon.svg")]
    [OzA_Description(RecordingJob_Desc)]
    [OzA_FormHeader(DescriptionLabel = RecordingJob_Desc)]
    [DataContract(Name = "OzRecordingJob", Namespace = "Ozeki")]
    public class OzRecordingJob : OzManagedItemWithName, IOzUpdateNotification
    {
        private const string RecordingJob_Desc = @"Record live video streams coming from your cameras. 
            Select a recording job type depending on how you would like to start or stop the recording. 
            It supports multiple cameras as well.";

        private OzC_CameraDevice _recorderDevice;
        private bool _isRecording;
        /// <summary>
        /// Static, so StartRecording, StopRecording and the timer handler serialize across every
        /// recording job instance, not just this one.
        /// </summary>
        private static readonly object _sync = new object();

        // use this manager to manage the recordings of this job 
        public OzItemManager<OzRecordingTask> ActiveRecordings;

        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [DataMember]
        [OzA_Form("Name", Label = "Name", TabPage = "General", GroupBox = "Identification", Order = -1)]
        [OzA_List("Name", Order = -1)]
        public override string Name
        {
            get
            {
                return base.Name;
            }

            set
            {
                base.Name = value;
            }
        }

        [OzA_List("Type", Order = -1)]
        public virtual string RecordingType
        {
            get
            {
                return "Recording job";
            }
        }

        /// <summary>
        /// Persisted form of RecorderDevice. On load, the setter resolves the ID through
        /// OzConnectionManager and assigns RecorderDevice, which attaches the event handlers. A
        /// null or empty value leaves the current device unchanged; an ID that is not an
        /// OzC_CameraDevice sets the device to null through the as cast.
        /// </summary>
        [DataMember]
        public string RecorderDeviceID
        {
            get
            {
                if (RecorderDevice == null)
                {
                    return null;
                }

                return RecorderDevice.ID;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                RecorderDevice = OzConnectionManager.Instance[value] as OzC_CameraDevice;
            }
        }

        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Camera", Label = "Camera", Type = typeof(OzGPC_ConnectionTypeCombo), InitParameters = new object[] { "RecorderDevice", typeof(OzC_CameraDevice) },
            TabPage = "General", GroupBox = "Camera", Description = "Please select a recorder device.", Order = 0)]
        public OzC_CameraDevice RecorderDevice
        {
            get
            {
                return _recorderDevice;
            }
            set
            {
                // Handlers are detached from the old device first, so the job stops getting events
                // from a camera it no longer uses. Reassigning the same device detaches and
                // reattaches, leaving one subscription.
                if (_recorderDevice != null)
                {
                    _recorderDevice.OnCameraDeviceStateChanged -= Camera_OnCameraDeviceStateChanged;
                    _recorderDevice.OnMessageReceived -= Camera_OnMessageReceived;
                }

                _recorderDevice = value;

                if (_recorderDevice != null)
                {
                    _recorderDevice.OnCameraDeviceStateChanged += Camera_OnCameraDeviceStateChanged;
                    _recorderDevice.OnMessageReceived += Camera_OnMessageReceived;
                }
            }
        }

        [DataMember]
        [OzA_Form("Enabled", Label = "", LabelPosition = OzA.LabelPosition.After, After = "<b>Enable recording</b>", 
            Description = "You can enable or disable your recording job.", TabPage = "General", GroupBox = "Recording",
            Order = 1)]
        public bool Enabled { get; set; }

        [DataMember]
        [OzA_Form("MaxFileSize", Label = "Max length of a file", Description = "Please specify the max length of a video file.",
            Popup = "When a recording is too long, it will be split into smaller slices. You can set the maximum length of a slice.", 
            TabPage = "General", GroupBox = "Recording",
            Order = 2, CSSLabel = "align-self: center;")]
        public TimeSpan MaxFileSize { get; set; }

        [DataMember]
        public string SaveDirectory { get; set; }

        [DataMember]
        [OzA_Form("SendMessageAfterComplete", Label = "", LabelPosition = OzA.LabelPosition.After,
            Description = "When checked, a message will be sent after the recording of a slice is complete.", After = "<b>Send message when recording completes</b>",
            TabPage = "General", GroupBox = "Recording", Order = 1000)]
        public bool SendMessageAfterComplete { get; set; }

        [OzA_List("Enable", Type = typeof(OzGPC_RecordingJobSwitch))]
        public OzRecordingJob Enable { get { return this; } }

        [OzA_List("IsRecording", Label = "Recording in progress", Type = typeof(OzGPC_CheckboxIndication))]
        public bool IsRecording
        {
            get { return _isRecording; }
            set
            {
                _isRecording = value;
                // Raising the change lets the list's "Recording in progress" indicator follow
                // StartRecording and StopRecording.
                CallOnPropertyChanged(nameof(IsRecording));
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Added and Loaded share one hook. Every event type, handled or not, is then passed to the
        /// base, whose result is returned.
        /// </summary>
        protected override bool HandleOnUpdated(OzUpdateEventType type)
        {
            switch (type)
            {
                case OzUpdateEventType.Added:
                case OzUpdateEventType.Loaded:
                    CaseOfAddedOrLoaded();
                    break;

                case OzUpdateEventType.Updated:
                    CaseOfUpdated();
                    break;

                case OzUpdateEventType.Deleted:
                    CaseOfDeleted();
                    break;

                default:
                    break;
            }

            return base.HandleOnUpdated(type);
        }

        protected virtual void CaseOfAddedOrLoaded()
        {

        }

        protected virtual void CaseOfUpdated()
        {

        }

        /// <summary>
        /// StopRecording does nothing when the job is not recording, so deleting an idle job is
        /// harmless.
        /// </summary>
        protected virtual void CaseOfDeleted()
        {
            StopRecording();
        }

        #region managed item functions
        /// <summary>
        /// Defaults for a new job: enabled, 10-minute slices, files under the data directory's
        /// recordings folder, and a message after each slice. RecorderDevice stays null until
        /// chosen, so CanStartRecordingTask refuses to start before then.
        /// </summary>
        public OzRecordingJob()
        {
            Enabled = true;
            MaxFileSize = TimeSpan.FromMinutes(10);
            SaveDirectory = GetDefaultDirectory();
            SendMessageAfterComplete = true;
        }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);
            Init();
        }

        private string GetDefaultDirectory()
        {
            return Path.Combine(ZenbeNex.DataDir, "Communication", "ConnectionDetails", "Camera", "Recordings", "Files");
        }

        protected virtual void Init()
        {
            ActiveRecordings = new OzItemManager<OzRecordingTask>();
        }

        /// <summary>
        /// Detaching from the camera events stops the device from calling into a disposed job; the
        /// base disposal runs last.
        /// </summary>
        protected override void SafeDispose()
        {
            if (ActiveRecordings != null)
            {
                ActiveRecordings.Clear();
                ActiveRecordings = null;
            }

            if (_recorderDevice != null)
            {
                _recorderDevice.OnCameraDeviceStateChanged -= Camera_OnCameraDeviceStateChanged;
                _recorderDevice.OnMessageReceived -= Camera_OnMessageReceived;
            }

            base.SafeDispose();
        }
        #endregion managed item functions

        #region messaging
        /// <summary>
        /// Sends a finished slice through the app's outgoing messages, with the file attached plus
        /// a subject tag and a Video type tag. If the file is missing on disk, only an error is
        /// logged.
        /// </summary>
        private void SubmitMessage(OzVideoRecording recording)
        {
            var path = recording.AbsolutePath;
            if (!File.Exists(path))
            {
                Log(LogLevel.Error, "Cannot send message, file does not exist: " + path);
                return;
            }

            var message = new OzMessage();
            message.Text = "Recording created - " + recording.CreateDate.ToString();
            message.FromConnection = OzAppCameraRecorder.Instance.ID;
            message.Tags.AddTag("Subject", "Recording created.");
            message.Tags.AddAttachment(path, 0);
            message.Tags.AddTag("Type", "Video");

            OzAppCameraRecorder.Instance.Msg.Out(message);
        }
        #endregion messaging

        /// <summary>
        /// IsRecording is tested once without the lock as a fast path and again inside it, so two
        /// callers cannot both create a task. An empty SaveDirectory, a disabled job or a camera
        /// that is not streaming each log and return with IsRecording still false.
        /// </summary>
        protected void StartRecording()
        {
            if (IsRecording)
            {
                return;
            }

            lock (_sync)
            {
                if (IsRecording)
                {
                    return;
                }

                Log(LogLevel.Info, "Starting recording...");

                if (string.IsNullOrEmpty(SaveDirectory))
                {
                    Log(LogLevel.Error, "Cannot start recording, file path is null!");
                    return;
                }

                ZenbeNex.CreateDirIfNe(SaveDirectory);
                var fileName = Path.Combine(SaveDirectory, CreateFileName());

                if (!CanStartRecordingTask())
                {
                    return;
                }

                CreateRecordingTask();
                // Set only after the first task has started. A timer event from that task waits on
                // the lock and then sees IsRecording true.
                IsRecording = true;
                Log(LogLevel.Info, "Recording started.");
            }
        }

        /// <summary>
        /// Asks each active task to stop but leaves it in ActiveRecordings; each task is removed,
        /// and its file stored, when its multiplex completion arrives.
        /// </summary>
        protected void StopRecording()
        {
            if (IsRecording == false)
            {
                return;
            }

            lock (_sync)
            {
                if (IsRecording == false)
                {
                    return;
                }

                Log(LogLevel.Info, "Stopping recording...");

                if (ActiveRecordings != null)
                {
                    var tasks = ActiveRecordings.Select().Query();
                    foreach (var task in tasks)
                    {
                        task.StopRecording();
                    }
                }

                IsRecording = false;
                Log(LogLevel.Info, "Recording stopped.");
            }
        }

        #region recording task
        protected bool IsCameraConnected()
        {
            if (RecorderDevice == null || RecorderDevice.DeviceState != CameraState.streaming)
            {
                Log(LogLevel.Error, "Cannot start recording, camera is not streaming!");
                return false;
            }
            return true;
        }

        protected bool CanStartRecordingTask()
        {
            // Enabled is tested first, so a disabled job returns false without logging the camera
            // error.
            return Enabled && IsCameraConnected();
        }

        /// <summary>
        /// Each task gets its own file name and MaxFileSize as its slice length. Events are
        /// attached before the task starts, so none can fire unobserved, and the task is added to
        /// ActiveRecordings after it starts.
        /// </summary>
        private void CreateRecordingTask()
        {
            var fileName = Path.Combine(SaveDirectory, CreateFileName());
            var task = new OzRecordingTask(RecorderDevice, fileName, MaxFileSize);
            SubscribeRecordingEvents(task);
            task.StartRecording();

            ActiveRecordings.Add(task);
        }

        private void SubscribeRecordingEvents(OzRecordingTask task)
        {
            task.OnTimerElapsed += Task_OnTimerElapsed;
            task.OnMultiplexCompleted += Task_OnMultiplexCompleted;
        }

        private void UnsubscribeRecordingEvents(OzRecordingTask task)
        {
            task.OnTimerElapsed -= Task_OnTimerElapsed;
            task.OnMultiplexCompleted -= Task_OnMultiplexCompleted;
        }

        /// <summary>
        /// Raised by a running task's timer. A new task with a fresh file continues recording while
        /// the job records, is enabled and the camera streams; under the lock, so a slice never
        /// starts after StopRecording.
        /// </summary>
        private void Task_OnTimerElapsed(object sender, EventArgs e)
        {
            lock (_sync)
            {
                if (IsRecording && CanStartRecordingTask())
                {
                    CreateRecordingTask();
                }
            }
        }

        /// <summary>
        /// Detaches the job's handlers from the finished task, stores and possibly sends its file,
        /// then removes the task by ID. A sender that is not an OzRecordingTask is ignored.
        /// </summary>
        private void Task_OnMultiplexCompleted(object sender, EventArgs e)
        {
            var task = sender as OzRecordingTask;
            if (task == null)
            {
                return;
            }

            UnsubscribeRecordingEvents(task);
            AddRecordingFile(task);

            ActiveRecordings.Remove(task.ID, true);
        }

        /// <summary>
        /// The entry carries the file path, the task's start time and this job's ID, and its name
        /// is the file name without extension; the event-driven job overrides this to set
        /// visibility.
        /// </summary>
        protected virtual OzVideoRecording CreateRecordingItem(OzRecordingTask task)
        {
            return new OzVideoRecording() { AbsolutePath = task.FilePath, Name = Path.GetFileNameWithoutExtension(task.FilePath), RecordingJobID = ID, StartDate = task.StartTime };
        }

        private void AddRecordingFile(OzRecordingTask task)
        {
            var recording = CreateRecordingItem(task);
            OzVideoRecordingManager.Instance.Add(recording);
            if (SendMessageAfterComplete)
            {
                SubmitMessage(recording);
            }

        }
        #endregion recording task

        #region OzA_AttachRef
        protected virtual void Camera_OnCameraDeviceStateChanged(object sender, OzEventArgs<CameraState> e)
        {
            // Any state other than streaming stops recording; subclasses handle the streaming
            // state themselves.
            if (e.Item != CameraState.streaming)
            {
                Log(LogLevel.Warn, "Camera disconnected, recording will be stopped.");
                StopRecording();
            }
        }

        protected virtual void Camera_OnMessageReceived(object sender, OzEventArgs<string> e)
        {
        }
        #endregion OzA_AttachRef

        private string CreateFileName()
        {
            // A six-character random prefix, an underscore, the local time as yyyy-MM-dd_HH-mm-ss
            // and .mp4. The prefix makes a name clash between slices started in the same second
            // unlikely.
            return CyneTraStrings.RandomString(6) + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".mp4";
        }

        protected void Log(LogLevel loglevel, string logMessage)
        {
            OzLogger.Log(OzAppCameraRecorder.Instance.LogSource, loglevel, "(" + Name + ") " + logMessage);
        }
    }
}
