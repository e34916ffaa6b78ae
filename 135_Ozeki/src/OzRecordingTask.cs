/*
 * Records one camera's video, plus its audio when present, into one MPEG-4 file for a fixed
 * interval. StartRecording connects the camera channels to a new recorder through the task's
 * MediaConnector and starts a timer. When the timer fires, StopRecording disconnects the channels
 * and calls Multiplex, and then OnTimerElapsed is raised. When the recorder reports
 * MultiplexFinished, it is disposed and OnMultiplexCompleted is raised. IsRecording keeps repeated
 * start or stop calls from acting twice.
 */
using Ozeki.Media;
using Ozeki.VoIP;
using System;
using System.Linq;

namespace Ozeki
{
    public class OzRecordingTask : OzManagedItem
    {
        #region Properties

        public OzC_CameraDevice CameraDevice { get; private set; }
        public string FilePath { get; private set; }
        public TimeSpan Interval { get; private set; }

        public DateTime StartTime { get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        /// This constructor leaves _connector null, so StartRecording returns without recording.
        /// </summary>
        public OzRecordingTask() { }

        public OzRecordingTask(OzC_CameraDevice camera, string filePath, TimeSpan interval)
            : base()
        {
            CameraDevice = camera;
            FilePath = filePath;
            Interval = interval;

            // The connector is created once per task and reused by every recording the task
            // starts.
            _connector = new MediaConnector();
        }
        #endregion

        #region Timer elements

        private System.Timers.Timer _recordingTimer;

        private void InitTimer()
        {
            _recordingTimer = new System.Timers.Timer();
            // The interval is converted to milliseconds, so a 5 minute TimeSpan gives 300000. The
            // timer is disposed by StopRecording on its first Elapsed, so it fires at most once
            // per recording.
            _recordingTimer.Interval = Interval.TotalMilliseconds;
            _recordingTimer.Elapsed += _recordingTimer_Elapsed;
            _recordingTimer.Start();
        }

        private void _recordingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stops and multiplexes the file before listeners hear that the interval ended. This
            // handler runs on a timer thread, not the caller's thread.
            StopRecording();

            CallOnTimerElapsed();
        }

        #endregion

        #region Events

        public event EventHandler<EventArgs> OnTimerElapsed;
        public event EventHandler<EventArgs> OnMultiplexCompleted;

        private void CallOnTimerElapsed()
        {
            OnTimerElapsed?.Raise(this, EventArgs.Empty);
        }

        private void CallOnMultiplexCompleted()
        {
            OnMultiplexCompleted?.Raise(this, EventArgs.Empty);
        }

        #endregion

        #region Recording elements

        private MediaConnector _connector;
        private Ozeki.Media.MPEG4Recorder _recorder;
        /// <summary>
        /// Set to true only after the recorder, connections and timer are all in place.
        /// </summary>
        public bool IsRecording = false;
        #endregion

        #region Recording methods
        //==========================================================================================
        //== Start a new recording.
        //==========================================================================================
        //== It creates a new MPEG4Recorder instance and connects it to the camera's
        //== video and audio channels with a MediaConnector object.
        //== It also sets up the timer to stop the recording after a given interval.
        //== After the recording is stopped and multiplexed, the recorder is disposed
        //== from the MultiplexFinished event.

        public void StartRecording()
        {
            if (IsRecording)
            {
                return;
            }

            // A video channel is required. Audio is optional and is connected only when present.
            if (_connector == null || CameraDevice.VideoChannel == null) { return; }

            _recorder = new MPEG4Recorder(FilePath);
            // Subscribed before recording starts, so the handler is in place whenever Multiplex
            // later finishes.
            _recorder.MultiplexFinished += _recorder_MultiplexFinished;

            _connector.Connect(CameraDevice.VideoChannel, _recorder.VideoRecorder);

            if (CameraDevice.AudioChannel != null)
            {
                _connector.Connect(CameraDevice.AudioChannel, _recorder.AudioRecorder);
            }

            InitTimer();

            StartTime = DateTime.Now;

            IsRecording = true;
        }

        /// <summary>
        /// If StartRecording has already replaced _recorder with a new one before the old file
        /// finished multiplexing, only the finished sender is unhooked and disposed, and the new
        /// recorder is left alone. Otherwise the current recorder is released through
        /// DisposeRecorder.
        /// </summary>
        private void _recorder_MultiplexFinished(object sender, VoIPEventArgs<bool> e)
        {
            var finished = sender as MPEG4Recorder;
            if (finished != null && finished != _recorder)
            {
                finished.MultiplexFinished -= _recorder_MultiplexFinished;
                finished.Dispose();
            }
            else
            {
                DisposeRecorder();
            }
            CallOnMultiplexCompleted();
        }

        public void StopRecording()
        {
            if (!IsRecording) { return; }

            // Cleared first, so a second call, such as a manual stop racing the timer, returns at
            // the check above.
            IsRecording = false;

            DisposeTimer();

            // The recorder is not disposed here. Disposal happens in _recorder_MultiplexFinished
            // after Multiplex completes.
            if (_connector == null || _recorder == null) { return; }

            _connector.Disconnect(CameraDevice.VideoChannel, _recorder.VideoRecorder);

            if (CameraDevice.AudioChannel != null)
            {
                _connector.Disconnect(CameraDevice.AudioChannel, _recorder.AudioRecorder);
            }

            _recorder.Multiplex();
        }
        #endregion

        #region Dispose elements

        private void DisposeTimer()
        {
            if (_recordingTimer == null) { return; }

            _recordingTimer.Elapsed -= _recordingTimer_Elapsed;
            _recordingTimer.Stop();
            _recordingTimer.Dispose();
            _recordingTimer = null;
        }

        private void DisposeRecorder()
        {
            if (_recorder == null) { return; }

            _recorder.MultiplexFinished -= _recorder_MultiplexFinished;
            _recorder.Dispose();
            _recorder = null;
        }

        private void DisposeConnector()
        {
            if (_connector == null) { return; }
            _connector.Dispose();
            _connector = null;
        }

        /// <summary>
        /// The timer is disposed first, so no Elapsed can start a stop during teardown. The
        /// recorder is disposed even if multiplexing has not reported finishing.
        /// </summary>
        protected override void SafeDispose()
        {
            DisposeTimer();
            DisposeConnector();
            DisposeRecorder();

            base.SafeDispose();
        }
        #endregion
    }
}
