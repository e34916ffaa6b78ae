/*
 * Classifies the answering party of a call as a human or an answering machine from 20 ms frames of
 * 8 kHz, 16-bit mono audio. Each frame goes two ways: through a MediaConnector to a SpeechToText
 * instance, whose SpeechDetected callback sets a speech flag, and to a voice activity detector.
 * Together these drive millisecond counters that are guarded by _sync. Start must be called to
 * reset the counters and accept frames. The first verdict raises DetectionCompleted and stops the
 * detector, so a new run needs Start again.
 */
using System;

namespace Ozeki.Media
{
    /// <summary>
    /// An Answer Machine Detector is capable of detecting answering machines and voicemails.
    /// </summary>
    public class AnswerMachineDetector : AudioReceiver, IMedia
    {
        /// <summary>
        /// Limits in milliseconds. The parameterless constructor uses greeting 3000, pause 600,
        /// delay 700 and timeout 4000.
        /// </summary>
        private int _maxGreetingTime;
        private int _maxDelayTime;
        private int _maxPauseTime;
        private int _timeout;
        /// <summary>
        /// Per-run counters in milliseconds, each advanced by PACKETIZATION_TIME per frame and
        /// zeroed by Start.
        /// </summary>
        private int _time;
        private int _greetingTime;
        private int _delayTime;
        private int _pauseTime;
        private int _currentVoiceTime;
        private bool _isGreetingDetected;
        /// <summary>
        /// Set once the delay counter reaches _maxDelayTime. Only after that do silent frames add
        /// to _pauseTime, and the flag also holds back the timeout verdict.
        /// </summary>
        private bool _isPauseTimerEnabled;
        /// <summary>
        /// Set by the speech-to-text callback. Until it is true, VAD speech frames do not count
        /// toward _currentVoiceTime.
        /// </summary>
        private bool _speechDetected;
        /// <summary>
        /// Guards the counters and _isStarted across OnDataReceived, Start and Stop.
        /// </summary>
        private object _sync;

        private VADDetector _vadDetector;
        private Common.ILog _logger;
        private bool _isStarted;
        private SpeechToText _stt;
        private MediaConnector _connector;
        private GenericAudioSender _audioSender;
        /// <summary>
        /// Frame length in ms. At 8000 Hz 16-bit mono, 20 ms is 160 samples or 320 bytes, the only
        /// size OnDataReceived accepts.
        /// </summary>
        private static readonly int PACKETIZATION_TIME = 20;

        /// <summary>
        /// Occurs when detection is completed
        /// </summary>
        public event EventHandler<VoIPEventArgs<AnswerMachineDetectionResult>> DetectionCompleted;

        public AnswerMachineDetector(ISpeechToText sttEngine = null)
            : this(3000, 600, 700, 4000, sttEngine)
        { }

        /// <summary>
        /// Initializes a new instance of <see cref="Ozeki.Media.AnswerMachineDetector"/>.
        /// </summary>
        /// <param name="maxGreetingTime">Maximum time in ms the whole message.</param>
        /// <param name="maxPauseTime">Maximum time of delay before hanging up</param>
        /// <param name="maxDelayTime">Minimum time of delay before hanging up.</param>
        /// <param name="timeout">Timeout of the detection, in ms</param>
        /// <param name="sttEngine">SpeechToText engine</param>
        public AnswerMachineDetector(int maxGreetingTime, int maxPauseTime, int maxDelayTime, int timeout, ISpeechToText sttEngine = null)
        {
            _sync = new object();

            _maxGreetingTime = maxGreetingTime;
            _maxDelayTime = maxDelayTime;
            _maxPauseTime = maxPauseTime;
            _timeout = timeout;

            _vadDetector = new VADDetector();

            _audioSender = new GenericAudioSender();
            // The speech-to-text instance receives the copy of each frame sent by _audioSender. An
            // engine passed in replaces its default engine.
            _stt = SpeechToText.CreateInstance(new[] { "a", "e", "i", "o", "u" }, WordDetectionMode.NotForWordsOnly);
            if (sttEngine != null)
            {
                _stt.ChangeSTTEngine(sttEngine);
            }

            _stt.SpeechDetected += stt_SpeechDetected;
            _connector = new MediaConnector();
            _connector.Connect(_audioSender, _stt);

            // Accepts only 8 kHz mono 16-bit audio in 20 ms packets, which matches the 320-byte
            // frame check.
            SetReceiveFormats(new AudioFormat(8000, 1, 16, PACKETIZATION_TIME));
            _logger = Common.LogManager.GetLogger(string.Format("Media.AnswerMachineDetector.{0}", ID));
            Common.LogManager.LogWithCode(_logger, 56000);
        }

        private void stt_SpeechDetected(object sender, EventArgs e)
        {
            Common.LogManager.LogWithCode(_logger, 56014, "Voice detected.");
            _speechDetected = true;
        }

        /// <summary>
        /// Runs once per incoming frame. It counts time, checks for voice, then applies the
        /// greeting, pause and timeout rules in that order, and gives at most one verdict.
        /// </summary>
        protected override void OnDataReceived(object sender, AudioData data)
        {
            // Frames of any other size are dropped before the lock and add no time.
            if (data.Data == null || data.Data.Length != 320) return;
            
            lock (_sync)
            {

                if (!_isStarted) return;

                // Every accepted frame goes to the speech-to-text path, even after a greeting has
                // been found.
                _audioSender.Send(data);

                _time += PACKETIZATION_TIME;

                Common.VADStatus result = _vadDetector.DetectVoice(data.Data);

                // Voice time needs both the VAD result and the speech-to-text flag. VAD speech
                // that arrives before the first SpeechDetected adds nothing.
                if (result == Common.VADStatus.Speech && _speechDetected)
                {
                    Common.LogManager.LogWithCode(_logger, 56014, "Voice detected.");
                    _currentVoiceTime += PACKETIZATION_TIME;
                }

                // The greeting is marked once voice time passes 120 ms, which happens on the
                // seventh counted speech frame (140 ms). The flag then stays set until Start.
                if (_currentVoiceTime > 120) // 6 frames, 6 * 20
                {
                    if (!_isGreetingDetected)
                    {
                        Common.LogManager.LogWithCode(_logger, 56013, "Greeting detected.");
                    }

                    _isGreetingDetected = true;
                }

                // From the greeting frame on, greeting and delay time grow by 20 ms on every
                // frame, speech or not.
                if (_isGreetingDetected)
                {
                    _greetingTime += PACKETIZATION_TIME;
                    _delayTime += PACKETIZATION_TIME;

                    // Any VAD speech frame, flagged or not, resets the pause count, so only
                    // unbroken silence can reach _maxPauseTime.
                    if (result == Common.VADStatus.Speech)
                    {
                        _pauseTime = 0;
                        Common.LogManager.LogWithCode(_logger, 56014, "Delay time reseted.");
                    }
                    else
                    {
                        if (_isPauseTimerEnabled)
                        {
                            _pauseTime += PACKETIZATION_TIME;
                            Common.LogManager.LogWithCode(_logger, 56014, "Delay time increased by " + PACKETIZATION_TIME.ToString() + ", " + _pauseTime.ToString());
                        }
                    }

                    // Delay counter starts only if we have already recognized some voice and a minimum time is elapsed
                    if (_delayTime >= _maxDelayTime)
                    {
                        // Silence is counted before this check, so pause counting begins on the
                        // next frame. With defaults that is 35 frames after the greeting (700 ms).
                        if (!_isPauseTimerEnabled)
                        {
                            Common.LogManager.LogWithCode(_logger, 56013, "Delay time is greater than maxDelaytime. Delay counter started.");
                        }

                        _isPauseTimerEnabled = true;
                    }

                    // Total recording time is exceeded then 
                    if (_greetingTime > _maxGreetingTime)
                    {
                        // This rule is checked before the pause rule, so if both limits are passed
                        // on the same frame the result is AnswerMachineDetected. With defaults it
                        // fires on the 151st frame after the greeting (3020 ms).
                        Common.LogManager.LogWithCode(_logger, 56015, "Detection completed. Greeting time is greater than the maxGreetingTime value.");
                        OnDetectionCompleted(AnswerMachineDetectionResult.AnswerMachineDetected);
                        return;
                    }

                    // After the speech is detected, a maximum time for a pause time before the hung up is set
                    if (_pauseTime > _maxPauseTime)
                    {
                        // With the default 600 ms this needs 31 silent frames in a row (620 > 600)
                        // after the pause counter is enabled.
                        Common.LogManager.LogWithCode(_logger, 56015, "Detection completed. Speech detected, Pause time is greater than maxPauseTime.");
                        OnDetectionCompleted(AnswerMachineDetectionResult.HumanDetected);
                        return;
                    }
                }

                // Timeout
                if (_time > _timeout)
                {
                    // Once the pause counter runs, the timeout is ignored and detection waits for
                    // the greeting or pause rule.
                    if (_isPauseTimerEnabled)
                    {
                        return;
                    }

                    Common.LogManager.LogWithCode(_logger, 56015, "Detection completed. Timeout value reached.");
                    OnDetectionCompleted(AnswerMachineDetectionResult.AnswerMachineDetected);
                }
            }
        }

        /// <summary>
        /// Deletes this instance
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(_connector != null)
            {
                _connector.Dispose();
            }
            if(_stt != null)
            { 
                // The handler is detached before disposal so the speech-to-text instance holds no
                // reference back to this detector.
                _stt.SpeechDetected -= stt_SpeechDetected;
                _stt.Dispose();
            }
            if(_audioSender != null)
            {
                _audioSender.Dispose();
            }
            base.Dispose(disposing);
            Common.LogManager.LogWithCode(_logger, 56002);
        }

        /// <summary>
        /// Resets all counters and enable receiving data
        /// </summary>
        public void Start()
        {
            // Zeroes every counter and flag so each run starts fresh. Frames that arrive before
            // this call are ignored.
            lock (_sync)
            {
                _isStarted = true;
                _time = 0;
                _isGreetingDetected = false;
                _currentVoiceTime = 0;
                _greetingTime = 0;
                _delayTime = 0;
                _pauseTime = 0;
                _speechDetected = false;

                _isPauseTimerEnabled = false;
                Common.LogManager.LogWithCode(_logger, 56010);
            }
        }

        /// <summary>
        /// Disable receiving data
        /// </summary>   
        public void Stop()
        {
            // Frames that arrive later are dropped at the _isStarted check. Counters keep their
            // values until Start.
            lock (_sync)
            {
                _isStarted = false;
                Common.LogManager.LogWithCode(_logger, 56011);
            }
        }

        /// <summary>
        /// Raises the DetectionCompleted event with the provided result and stop this amd detector
        /// </summary>
        /// <param name="result">Result of the detection</param>
        private void OnDetectionCompleted(AnswerMachineDetectionResult result)
        {
            // This runs inside OnDataReceived's lock. Handlers are called before Stop, so the
            // detector ends up stopped even if a handler calls Start.
            Common.LogManager.LogWithCode(_logger, 56012, result);
            EventHandler<VoIPEventArgs<AnswerMachineDetectionResult>> handler = DetectionCompleted;
            if (handler != null) handler(this, new VoIPEventArgs<AnswerMachineDetectionResult>(result));
            Stop();
        }
    }
}
