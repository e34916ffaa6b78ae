/*
 * Records a call's audio to an mp3 or wav file and reports the result, in one of two modes that
 * OnStarted chooses. When the context is a PBX context with a call, the call's audio runs through
 * a receiver, an enhancer and a voice detector into the recorder, and the recording ends on
 * duration, inactivity or a finish digit. Otherwise a session found by CallId feeds both parties
 * into the recorder until that session ends. StartRecording and EndRecording share the recorder,
 * the timers and _recordInitialized under _sync, so whichever timer, DTMF or state event comes
 * first ends the recording exactly once. NotifyRecordFinished then completes the command.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Net;
using Ozeki.OzML.Notifications;
using Ozeki.OzML.RecordWrapper;
using Ozeki.PBX;
using Ozeki.VoIP;
using Timer=System.Timers.Timer;

namespace Ozeki.OzML.Commands
{
    /// <summary>
    /// Record command.
    /// </summary>
    [OzA_NiceTypeName("Record")]
    [OzA_Api_CommandResponseType(typeof(OzApi_CommandResultStandard))]
    [OzA_Description("The Record command records the voice of the current call. " +
                     "It is also capable of recording a chosen call based on the provided call ID.", Description1000 = "<br><b>Note: </b>CallId is only considered in case of third party call control. " +
                                                                                                                       "Duration, Inactivity and FinishDigits are only considered in case of API extension control.")]
    [OzA_Example(Title = "Simple example of extension control",
                 Description = "Records the current call in wav format. The recording can be stopped by " +
                               "pressing 1 or 2. When the record is completed a <a href=\"http://www.phonesystem.example/voip-notifications-http-api.html#RecordCompleted2\" target=\"_blank\">RecordCompleted notification</a> " +
                               "is sent to http://yourapp.com/record_finished.php.", ExampleCode = simpleExampleEC)]
    [OzA_Example(Title = "Detailed example of extension control",
                 Description = "First the speak engine says this: 'Your call will be recorded. " +
                               "You can stop recording by pressing 1.'. Then it records the call in wav format. " +
                               "The recording can be stopped by pressing 1. When the record is completed a " +
                               "<a href=\"http://www.phonesystem.example/voip-notifications-http-api.html#RecordCompleted2\" target=\"_blank\">RecordCompleted notification</a> " +
                               "is sent to http://yourapp.com/record_finished.php. The call hangs up in 1 minute.", ExampleCode = detailedExampleEC)]
    [OzA_Example(Title = "Simple example of third party call control",
                 Description = "Records the call with call ID 6eg3ft in wav format. "+
                               "When the record is completed a " +
                               "<a href=\"http://www.phonesystem.example/voip-notifications-http-api.html#RecordCompleted\" target=\"_blank\">RecordCompleted notification</a> " +
                               "is sent to http://yourapp.com/record_finished.php.", ExampleCode = simpleExampleTPCC)]
    [OzA_Example(Title = "Detailed example of third party call control",
                 Description = "First the speak engine says this: 'Your call will be recorded.'. " +
                               "Then it records the call in wav format."+
                               "When the record is completed a " +
                               "<a href = \"http://www.phonesystem.example/voip-notifications-http-api.html#RecordCompleted\" target=\"_blank\">RecordCompleted notification</a> " +
                               "is sent to http://yourapp.com/record_finished.php.", ExampleCode = detailedExampleTPCC)]
    class OzApi_Command_Record : OzApi_Command_Abstract
    {
        // Folder name under DataDir/PBX for extension-mode recordings when RecordPath is empty.
        // Because this is a public static field, changing it affects every later Record command.
        public static string RecordsDir = "HttpRecordings";
        // Lock object guarding _recordInitialized and the recording objects, because timers, DTMF
        // and session events may call EndRecording from other threads.
        private object _sync;
        // True from a finished StartRecording until the next EndRecording. It turns a second
        // start, and every end after the first, into a no-op.
        private bool _recordInitialized;
        // GUID file name without its extension; GetRecordFile sets it only when it generates a
        // name.
        private string _fileName;
        // Full path of the file being written; the completion notification reports it when
        // recording actually ran.
        private string _recordFile;
        // Single-shot timer that ends an extension-mode recording after Duration seconds. It
        // counts from StartRecording, including any wait for the first voice.
        private Timer _durationTimer;
        // Single-shot timer, created only when Inactivity is above zero, that ends the recording
        // after Inactivity seconds with no detected voice.
        private Timer _vadTimer;
        // Time from the recorder start to the end; the notification reports it truncated to whole
        // seconds.
        private TimeSpan _recordDuration;
        private DateTime _startTime;
        private MediaConnector _connector;
        // 8000 Hz, mono, 16-bit format, set in the constructor and shared by the enhancer and both
        // recorder types.
        private AudioFormat _recordFormat;
        private PhoneCallAudioReceiver _audioReceiver;
        private AudioQualityEnhancer _audioEnhancer;
        private VADFilter _vadFilter;
        // Used only to find the other leg of the call, which supplies the notification's second
        // extension ID.
        private ICallManager _callManager;
        // Session located by CallId in third party call control mode; OnStarted sets it.
        private ISession _session;
        private IStreamRecorder _recorder;
        private IPBXCall _call;

        private const string simpleExampleEC = "<?xml version=\"1.0\"?>\r\n" +
                                               "<Response>\r\n" +
                                               "    <Record FinishedUrl=\"http://yourapp.com/record_finished.php\" FinishDigits=\"12\" Format=\"wav\"></Record>\r\n" +
                                               "</Response>";

        private const string detailedExampleEC = "<?xml version=\"1.0\"?>\r\n" +
                                                 "<Response>\r\n" +
                                                 "    <Speak>Your call will be recorded. You can stop recording by pressing 1. You have 1 minutes to talk.</Speak>\r\n" +
                                                 "    <Record FinishedUrl=\"http://yourapp.com/record_finished.php\" FinishDigits=\"1\" Format=\"wav\"></Record>\r\n" +
                                                 "    <Delay>60</Delay>\r\n" +
                                                 "    <Hangup></Hangup>\r\n" +
                                                 "</Response>";

        private const string simpleExampleTPCC = "<?xml version=\"1.0\"?>\r\n" +
                                                 "<Response>\r\n" +
                                                 "    <Record FinishedUrl=\"http://yourapp.com/record_finished.php\" Format=\"wav\" CallId=\"6eg3ft\"></Record>\r\n" +
                                                 "</Response>";

        private const string detailedExampleTPCC =
            "<?xml version=\"1.0\"?>\r\n" +
            "<Response>\r\n" +
            "    <Speak CallId=\"6eg3ft\" Party=\"all\">Your call will be recorded.</Speak>\r\n" +
            "    <Record CallId=\"6eg3ft\" FinishedUrl=\"http://yourapp.com/record_finished.php\" Format=\"wav\"></Record>\r\n" +
            "</Response>";

        private const string usedInNotifyEC = "Record command is used in OzML responses to this notification: " +
                                              "GoTo, RecordCompleted, DtmfEntered, SMSDeliveryReport, IncomingSMS, IncomingCall, CallConnected.";

        private const string usedInNotifyTPCC = "Record command is used in OzML responses to this notification: " +
                                                "CallChanged, RecordCompleted.";

        private const string Note = "CallId is only considered in case of third party call control. " +
                                    "Duration, Inactivity and FinishDigits are only considered in case of API extension control.";

        /// <summary>
        /// Call ID.
        /// </summary>
        [OzA_Api_Param("CallId", "ID of the call to record audio from. " +
                                 "If this command is in a response to a call notification, this parameter will be the ID of that call and can be omitted.", "345fad34", false, false)]
        public string CallId { get; set; }

        /// <summary>
        /// Record format.
        /// </summary>
        [OzA_Api_Param("Format", "Record format supports mp3 or wav audio format, default is mp3.", "mp3", false, false)]
        public string Format { get; set; }

        /// <summary>
        /// URL requested when the record is finished.
        /// </summary>
        [OzA_Api_Param("FinishedUrl", "This URL will be requested if the record finished.", "http://yourapp.com/record_finished.php", false, false)]
        public string FinishedUrl { get; set; }

        /// <summary>
        /// Duration of the record in seconds.
        /// </summary>
        [OzA_Api_Param("Duration", "Duration until the recording will run at the most, expressed in seconds. " +
                                    "(unless voice activity detector or call party will hang up first)", "60", false, false)]
        public int Duration
        {
            // In extension mode OnStarted replaces values below 1 with 3600, so an omitted or zero
            // Duration means one hour.
            get;
            set;
        }

        /// <summary>
        /// Inactivity of the participants in seconds.
        /// </summary>
        [OzA_Api_Param("Inactivity", "When voice is not detected for this amount of seconds, the record command will be finished.", "5", false, false)]
        public int Inactivity { get; set; }



        /// <summary>
        /// Causes the record command to finish if one of the digits is entered
        /// </summary>
        [OzA_Api_Param("FinishDigits", "When one of these digits are pressed, the record command will be interrupted.", "1234567890*#", false, false)]
        public string FinishDigits { get; set; }

        /// <summary>
        /// Location of the record file. 
        /// </summary>
        [OzA_Api_Param("RecordPath", "If the record path is specified, the audio file will be saved in the specified location.", "D:/recordings", false, false)]
        public string RecordPath { get; set; }

        // Ends any recording still in progress. When none is running, the _recordInitialized check
        // makes this do nothing and sends no notification.
        protected override void OnCleanUp()
        {
            EndRecording();
        }

        #region Implementation of OzApi_Command

        public override string Name
        {
            get { return "Record"; }
        }

        public override string Description
        {
            get { return "Records the conversation in a call. When the call finished, " +
                         "a request will be sent to the specified URL. It also capable of recording the voice of the current call."; }
        }

        public override bool RequestSupported
        {
            get { return true; }
        }

        public override bool ResponseSupported
        {
            get { return true; }
        }

        public override bool NeedCall
        {
            get { return false; }
        }

        public override List<OzApi_ResponseCodes> Responses
        {
            get
            {
                return new List<OzApi_ResponseCodes> { OzApi_ResponseCodes.Recording_started_successfully };
            }
        }

        public override OzApi_CommandCategory Category
        {
            get
            {
                return OzApi_CommandCategory.ThirdPartyCallControl;
            }
        }

        // Picks the teardown that matches how StartRecording wired the recorder. It uses the same
        // PBX-context-with-call test as StartRecording and NotifyRecordFinished.
        private void EndRecording()
        {
            if (InnerCommandContext is OzApi_ContextPbx context && context.Call != null)
            {
                EndRecordingIfApiExtension();
            }
            else
            {
                EndRecordingIfSession();
            }
        }

        private void EndRecordingIfSession()
        {
            lock (_sync)
            {
                if (!_recordInitialized)
                    return;

                // Read before Stop, so the flag records whether the recorder was running when the
                // recording ended.
                bool recordSuccess = _recorder.Running;
                // Measured from _startTime, which is set when the recorder starts. For example, a
                // start at 10:00:00 and an end at 10:00:42.6 give 42.6 s, which is reported as 42.
                _recordDuration = DateTime.Now.Subtract(_startTime);
                _recorder.Stop();
                // StartRecording connected both parties to the same handler, so both links are
                // removed before Dispose.
                _session.DisconnectAudioReceiver(CallParty.Local, _recorder.GetInnerHandler());
                _session.DisconnectAudioReceiver(CallParty.Remote, _recorder.GetInnerHandler());
                _recorder.Dispose();
                // Cleared before notifying, so an end request from another event returns at once.
                _recordInitialized = false;
                NotifyRecordFinished(recordSuccess);
            }
        }

        private void EndRecordingIfApiExtension()
        {
            lock (_sync)
            {
                if (!_recordInitialized)
                    return;

                // Captured before Stop. With Inactivity set and no voice ever detected, the
                // recorder never started, so this is false and the notification carries no file.
                bool recordSuccess = _recorder.Running;
                _durationTimer.Stop();
                _durationTimer.Dispose();
                // _vadTimer exists only when Inactivity was above zero.
                if (_vadTimer != null)
                {
                    _vadTimer.Stop();
                    _vadTimer.Dispose();
                }

                _recordDuration = DateTime.Now.Subtract(_startTime);

                // Removes the DTMF handler that was added when recording started, so finish digits
                // no longer reach this command.
                _call.DtmfReceived -= CallOnDtmfReceived;
                _recorder.Stop();
                // Detached from the call before the pipeline is taken apart, so no more audio is
                // pushed into it.
                _audioReceiver.Detach();

                // Connections are removed in the reverse of the order StartRecording made them,
                // then each media object is disposed.
                _connector.Disconnect(_audioEnhancer, _recorder.GetInnerHandler());
                _connector.Disconnect(_audioEnhancer, _vadFilter);
                _connector.Disconnect(_audioReceiver, _audioEnhancer);

                _audioEnhancer.Dispose();
                _recorder.Dispose();
                _connector.Dispose();
                _audioReceiver.Dispose();

                _recordInitialized = false;
                NotifyRecordFinished(recordSuccess);
            }
        }

        public override OzApi_CommandResultStandard OnStarted(OzApi_Context contextInput)
        {
            // An empty Format defaults to mp3, and lowercasing accepts any casing, so "WAV"
            // becomes "wav". Anything else, such as "ogg", fails here before any call or session
            // is touched.
            if (string.IsNullOrEmpty(Format))
            {
                Format = "mp3";
            }

            Format = Format.ToLowerInvariant();
            if (Format != "wav" && Format != "mp3")
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Missing_or_invalid_parameter, string.Format("Missing or invalid parameter '{0}' for command '{1}'", "Format", Name));

            var context = contextInput as OzApi_ContextPbx;
            // Extension mode is a PBX context carrying a call. Storing it in InnerCommandContext
            // is what later sends GetRecordFile, StartRecording, EndRecording and
            // NotifyRecordFinished down their extension branches.
            if (context != null && context.Call != null)
            {
                InnerCommandContext = context;
                // Values below 1 become one hour, so the duration timer always gets a positive
                // interval.
                if (Duration < 1)
                {
                    Duration = 3600;
                }

                _call = context.Call;
                // A call that is not in a call state is completed at once without recording, and
                // the method still returns Execution_succesfully.
                if (_call.CallState.IsInCall())
                {
                    StartRecording();
                }
                else
                {
                    OnCompleted(false);
                }
            }
            else
            {
                // Third party call control: the session is looked up by CallId, and a failed
                // lookup's result is returned unchanged.
                var findSessionResult = ThirdPartyCallControlHelper.FindSession(context, CallId, Name, out _session);
                if (findSessionResult.Code != (int)OzApi_ResponseCodes.Execution_succesfully)
                {
                    return findSessionResult;
                }

                if (_session.SessionState.IsInCall())
                {
                    OzLogger.Log(contextInput.User.LogSource, LogLevel.Info, contextInput + " - Recording started");

                    StartRecording();
                }
                else
                {
                    OnCompleted(false);
                }
            }

            // The command returns as soon as recording has been set up. Completion comes later,
            // through NotifyRecordFinished or OnCompleted.
            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Execution_succesfully);
        }

        // Chooses the output path. In extension mode RecordPath may name a file or a directory; in
        // session mode recordings always go to DataDir/PBX/Recordings. Missing directories are
        // created.
        private string GetRecordFile()
        {
            string path;
            if (InnerCommandContext is OzApi_ContextPbx context && context.Call != null)
            {
                // A file path is the record file itself (the voicemail scripts pass one); a
                // directory gets a new file in it.
                if (!string.IsNullOrEmpty(RecordPath) && !System.IO.Directory.Exists(RecordPath))
                {
                    // For example, RecordPath "D:/rec/msg.wav" creates "D:/rec" if it is missing
                    // and is returned unchanged, so Format does not affect its extension.
                    string dir = System.IO.Directory.GetParent(RecordPath).FullName;
                    if (!System.IO.Directory.Exists(dir))
                    {
                        System.IO.Directory.CreateDirectory(dir);
                    }
                    return RecordPath;
                }

                // An empty RecordPath falls back to DataDir/PBX/RecordsDir. A non-empty RecordPath
                // reaching this line is an existing directory.
                path = string.IsNullOrEmpty(RecordPath) ? System.IO.Path.Combine(ZenbeNex.DataDir, "PBX", RecordsDir) : RecordPath;
            }
            else
            {
                path = System.IO.Path.Combine(ZenbeNex.DataDir, "PBX", "Recordings");
            }

            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }

            string fileName;
            // A name is 32 hex digits (GUID "N" format) plus the Format extension, for example
            // ending in ".mp3".
            do
            {
                _fileName = Guid.NewGuid().ToString("N");
                fileName = System.IO.Path.Combine(path, _fileName + "." + Format);
            } while (System.IO.File.Exists(fileName)); //In case the GUID already exists

            return fileName;
        }

        public override string GetExampleRequestHeader()
        {
            return "https://127.0.0.1:9508/?command=Record&CallId=345fad34&Format=mp3&FinishedUrl=http%3a%2f%2fyourapp.com%2frecord_finished.php";
        }

        // Uses the same mode test as EndRecording to choose how completion is reported.
        private void NotifyRecordFinished(bool recordSuccess)
        {
            if (InnerCommandContext is OzApi_ContextPbx context && context.Call != null)
            {
                NotifyRecordFinishedIfApiExtension(recordSuccess);
            }
            else
            {
                NotifyRecordFinishedIfSession(recordSuccess);
            }
        }

        // Session mode sends nothing to FinishedUrl; it only completes the command.
        private void NotifyRecordFinishedIfSession(bool recordSuccess)
        {
            OnCompleted(false);
        }

        private void NotifyRecordFinishedIfApiExtension(bool recordSuccess)
        {
            var call = _call;
            string extensionId = call.Owner.ExtensionID;
            // The other leg's owner supplies the second extension ID. With no other call, that ID
            // stays empty.
            var otherCall = _callManager.SessionContainer.GetOtherCall(call);
            var otherExtensionId = "";
            if (otherCall != null)
            {
                otherExtensionId = otherCall.Owner.ExtensionID;
            }

            // A recording whose recorder never ran reports an empty file path.
            string fileUrl = recordSuccess ? _recordFile ?? "" : "";
            // Duration is truncated to whole seconds, so 42.6 s becomes 42.
            var notification = new RecordCompletedNotification(recordSuccess, fileUrl, (int)_recordDuration.TotalSeconds, extensionId, otherExtensionId);
            // The reply from FinishedUrl is parsed as OzML, so its commands are processed before
            // this command completes.
            ParseOzML(SendNotification(notification, FinishedUrl));
            OnCompleted(false);
        }

        // Creates the recorder for the chosen Format and wires it to the audio source. The
        // _recordInitialized check makes a repeat call return without creating a second file.
        private void StartRecording()
        {
            lock (_sync)
            {
                if (_recordInitialized)
                    return;

                // The file is chosen first because both recorder types are constructed with its
                // path.
                _recordFile = GetRecordFile();

                if (Format == "wav")
                {
                    _recorder = new WavRecorder(_recordFile, _recordFormat);
                }
                else
                {
                    _recorder = new MP3Recorder(_recordFile, _recordFormat);
                }

                if (InnerCommandContext is OzApi_ContextPbx context && context.Call != null)
                {
                    // The voice detector uses an activation level of -20. The enhancer keeps auto
                    // gain but skips echo cancellation and noise reduction, so the recorded audio
                    // is only level-adjusted.
                    _vadFilter.ActivationLevel = -20;
                    _audioEnhancer.AcousticEchoCancellation = false;
                    _audioEnhancer.AutoGainControl = true;
                    _audioEnhancer.NoiseReductionLevel = NoiseReductionLevel.NoNoiseReduction;
                    // The enhancer's output goes to both the voice detector and the recorder, so
                    // the detector judges the same audio that is recorded.
                    _connector.Connect(_audioReceiver, _audioEnhancer);
                    _connector.Connect(_audioEnhancer, _vadFilter);
                    _connector.Connect(_audioEnhancer, _recorder.GetInnerHandler());
                    // Attached after the pipeline is connected, so audio from the call already has
                    // a path to the recorder.
                    _audioReceiver.AttachToCall((IOzPhoneCall)_call);

                    _durationTimer = new Timer();
                    // Converts seconds to milliseconds, so 3600 gives 3,600,000. With AutoReset
                    // false the timer fires only once.
                    _durationTimer.Interval = Duration * 1000;
                    _durationTimer.AutoReset = false;
                    _durationTimer.Elapsed += DurationTimerOnElapsed;
                    _durationTimer.Start();

                    // With Inactivity set, the recorder start, DTMF handling, the start time and
                    // the inactivity timer all wait for the first detected voice in VoiceDetected.
                    if (Inactivity > 0)
                    {
                        _vadTimer = new Timer();
                        _vadTimer.Interval = Inactivity * 1000;
                        _vadTimer.AutoReset = false;
                        _vadTimer.Elapsed += VadTimerOnElapsed;
                        _vadFilter.VoiceDetected += VoiceDetected;
                    }
                    else
                    {
                        // Without Inactivity the recorder starts immediately, and finish digits
                        // are honoured from this point.
                        _recorder.Start();
                        _call.DtmfReceived += CallOnDtmfReceived;
                        _startTime = DateTime.Now;
                    }
                }
                else
                {
                    // Session mode feeds local and remote audio into the one recorder handler, so
                    // the file holds both parties.
                    _session.ConnectAudioReceiver(CallParty.Local, _recorder.GetInnerHandler());
                    _session.ConnectAudioReceiver(CallParty.Remote, _recorder.GetInnerHandler());
                    _recorder.Start();
                    _startTime = DateTime.Now;

                    // In session mode the recording ends only when this handler sees the session
                    // end.
                    _session.SessionStateChanged += SessionOnSessionStateChanged;
                }

                _recordInitialized = true;
            }
        }

        private void SessionOnSessionStateChanged(object sender, SessionStateChangeEventArgs e)
        {
            if (e.SessionState.IsSessionEnded())
            {
                EndRecording();
            }
        }

        // The first detected voice starts the recorder, the inactivity timer and DTMF handling.
        // Later voice sets Interval again, which restarts a running System.Timers.Timer, so with
        // Inactivity 5 the recording ends 5 s after the last detected voice.
        private void VoiceDetected(object sender, EventArgs e)
        {
            if (!_recorder.Running)
            {
                _recorder.Start();
                _vadTimer.Start();
                _call.DtmfReceived += CallOnDtmfReceived;
                _startTime = DateTime.Now;
            }
            else
            {
                _vadTimer.Interval = Inactivity * 1000;
            }
        }

        private void CallOnDtmfReceived(object sender, Ozeki.Media.VoIPEventArgs<DtmfInfo> e)
        {
            // The DTMF named event is converted to its digit text, and any character in
            // FinishDigits ends the recording. With FinishDigits "12", pressing 2 ends it; an
            // empty FinishDigits never ends it.
            string digit = DtmfNamedEventConverter.DtmfNamedEventsToString(e.Item.Signal.Signal);
            if (!string.IsNullOrEmpty(FinishDigits) && FinishDigits.Contains(digit))
            {
                EndRecording();
            }
        }

        // Fires once, Duration seconds after StartRecording, including any time spent waiting for
        // the first voice.
        private void DurationTimerOnElapsed(object sender, ElapsedEventArgs e)
        {
            EndRecording();

        }

        // Fires once Inactivity seconds pass with no voice after recording began.
        private void VadTimerOnElapsed(object sender, ElapsedEventArgs e)
        {
            EndRecording();
        }
        #endregion
        // Creates the lock and the shared 8000 Hz mono 16-bit format. When CallId is empty, it
        // also creates the media pipeline objects and the call manager that extension mode uses.
        public OzApi_Command_Record()
        {
            _recordFormat = new AudioFormat(8000, 1, 16);
            _sync = new object();
            if (string.IsNullOrEmpty(CallId))
            {
                _connector = new MediaConnector();
                _audioReceiver = new PhoneCallAudioReceiver();
                _audioEnhancer = new AudioQualityEnhancer(_recordFormat);
                _vadFilter = new VADFilter();
                _callManager = OzPbxCallManager.Instance;
            }
            
        }
    }
}
