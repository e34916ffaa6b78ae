using System.Collections.Generic;

using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Represents an audio quality enhancement unit.
    /// </summary>
    public class AudioQualityEnhancer : AudioHandler
    {
        /// <summary>
        /// Mono copy of the input format; both the echo filter and the preprocessor are built from
        /// it, and processed output is tagged with it.
        /// </summary>
        private AudioFormat _audioFormat;
        private EchoFilter _echoFilter;
        private SpeexPreprocessor _processor;

        /// <summary>
        /// Read and written under _sync by the echo path; AEC is enabled by default in the
        /// constructor.
        /// </summary>
        private bool _aecEnabled;
        /// <summary>
        /// Shadow copies of the filter and preprocessor settings, kept so Refresh can reapply them
        /// to the new native objects.
        /// </summary>
        private int _echoDelay;
        private bool _aGC;
        private int _aGCMaxgain;
        private int _aGCSpeed;
        private object _sync = new object();
        private bool _disposing;
        private bool _refreshing;
        private NoiseReductionLevel _noiseReductionLevel;
        private ILog _logger;
        private MediaConnector _connector;
        private SpeakerSender _speakerSender;
        private GenericAudioReceiver _remoteEcho;

        /// <summary>
        /// Gets or sets if the acoustic echo cancellation (AEC) is enabled or disabled.
        /// </summary>
        public bool AcousticEchoCancellation
        {
            get
            {
                return _aecEnabled;
            }
            set
            {
                _aecEnabled = value;
                // Logs with the same code as AutoGainControl, so the two toggles cannot be told
                // apart in the log.
                LogManager.LogWithCode(_logger, 56016, value);
            }
        }
        /// <summary>
        /// Gets or sets the echo delay of the Acoustic Echo Cancellation.
        /// </summary>
        public int EchoDelay
        {
            get
            {
                return _echoFilter.EchoDelay;
            }
            set
            {
                _echoFilter.EchoDelay = value;
                _echoDelay = value;
                LogManager.LogWithCode(_logger, 56018, value);
            }
        }

        /// <summary>
        /// Gets or sets if the Automatic Gain Control (AGC) is enabled or disabled.
        /// </summary>
        public bool AutoGainControl
        {
            get
            {
                return _processor.AGC;
            }
            set
            {
                _processor.AGC = value;
                _aGC = value;
                LogManager.LogWithCode(_logger, 56016, value);
            }
        }
        /// <summary>
        /// Gets or sets the maximum gain level of the Automatic Gain Control.
        /// </summary>
        public int MaxGain
        {
            get
            {
                return _processor.AGCMaxGain;
            }
            set
            {
                _processor.AGCMaxGain = value;
                _aGCMaxgain = value;
                LogManager.LogWithCode(_logger, 56021, value);
            }
        }
        /// <summary>
        /// Gets or sets the gain acquisition speed of the Automatic Gain Control.
        /// </summary>
        public int GainSpeed
        {
            get
            {
                return _processor.AGCSpeed;
            }
            set
            {
                _processor.AGCSpeed = value;
                _aGCSpeed = value;
                LogManager.LogWithCode(_logger, 56020, value);
            }
        }

        /// <summary>
        /// Gets or sets the noise reduction level used in the noise reduction.
        /// </summary>
        public NoiseReductionLevel NoiseReductionLevel
        {
            get
            {
                return _processor.GetNoiseReductionLevel();
            }
            set
            {
                _processor.SetNoiseReductionLevel(value);
                _noiseReductionLevel = value;
                LogManager.LogWithCode(_logger, 56022, value);
            }
        }

        /// <summary>
        /// Sets the reference speaker handler for the echo cancellation.
        /// </summary>
        /// <param name="handler">The handler</param>
        public void SetEchoSource(Speaker handler)
        {
            // Routes the speaker's played audio into _remoteEcho, whose DataReceived feeds the
            // echo filter as the far-end reference.
            _connector.Connect(_speakerSender, _remoteEcho);
            _speakerSender.SetSpeaker(handler);
            lock (_sync)
            {
                var handlerIdentifier = (handler == null ? "null" : handler.GetHashCode().ToString());
                LogManager.LogWithCode(_logger, 56017, handlerIdentifier);
            }
        }
        /// <summary>
        /// Remote samples are fed only while AEC is on and the unit is started, so the reference
        /// buffer stays empty when no local processing happens.
        /// </summary>
        private void EchoSource_DataSent(object sender, AudioData audioData)
        {
            lock (_sync)
            {
                if (!_aecEnabled)
                {
                    return;
                }
                if (!_started || _disposing)
                {
                    return;
                }

                _echoFilter.AddRemoteSamples(audioData.Data, 0, audioData.Data.Length);
            }
        }

        /// <summary>
        /// Gets the audio format of the local audio recorder.
        /// </summary>
        /// <returns>Returns the audio format of the device.</returns>
        public override AudioFormat GetAudioFormat()
        {
            if (_audioFormat != null)
            {
                return _audioFormat;
            }
            // A default format is returned only when the parameterless constructor was used and no
            // format was set.
            return new AudioFormat();
        }

        /// <summary>
        /// While false, incoming audio is passed through untouched and remote echo samples are
        /// dropped.
        /// </summary>
        private bool _started = false;

        /// <summary>
        /// Starts the record.
        /// </summary>
        public void Start()
        {
            _started = true;
        }

        /// <summary>
        /// Stops the record.
        /// </summary>
        public void Stop()
        {
            _started = false;
        }

        /// <summary>
        /// Processes the incoming audio data and forwards the result.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="data">The incoming data to handle/forward.</param>
        public override void OnDataReceived(object sender, AudioData data)
        {
            lock (_sync)
            {
                // Not started: forward the original frame unchanged rather than dropping it.
                if (!_started)
                {
                    SendData(data);
                    return;
                }

                // During Refresh or Dispose the native objects may be replaced or freed, so the
                // frame is dropped.
                if (_refreshing || _disposing)
                {
                    return;
                }

                byte[] processBuffer = null;

                // Echo cancellation runs first so the preprocessor works on the echo-free signal;
                // if AEC is off the raw frame goes to the preprocessor.
                if (_aecEnabled)
                {
                    _echoFilter.AddLocalSamples(data.Data, 0, data.Data.Length);
                    processBuffer = _echoFilter.Filter();
                }

                try
                {
                    if (_disposing)
                    {
                        return;
                    }

                    var buffer = processBuffer ?? data.Data;

                    // Preprocessor errors are swallowed; the AEC output, or the original frame, is
                    // then sent instead.
                    var preprocessorResult = _processor.Filter(buffer);
                    if (preprocessorResult != null)
                    {
                        processBuffer = preprocessorResult;
                    }
                }
                catch
                {
                }

                // Null only when AEC is off and the preprocessor returned nothing, so the input is
                // forwarded as is.
                if (processBuffer == null)
                {
                    SendData(data);
                    return;
                }

                SendData(new AudioData(_audioFormat, processBuffer, data.Timestamp));
            }
        }

        /// <summary>
        /// Refreshes the audio quality enhancer.
        /// </summary>
        public void Refresh()
        {
            // Stops processing and rebuilds the echo filter and preprocessor, then reapplies the
            // cached settings; the unit stays stopped until Start is called again.
            NativeExceptions.Try(() =>
            {
              lock (_sync)
              {
                _refreshing = true;
                _started = false;

                _echoFilter.Dispose();
                _processor.Dispose();

                // Frame size in 16-bit samples: a frame of 320 bytes gives 160 samples.
                var framesize = _audioFormat.GetByteSize() / 2;
                _processor = new SpeexPreprocessor(framesize, _audioFormat.AsWaveFormat());
                _echoFilter = new EchoFilter(_audioFormat.AsWaveFormat(), framesize, 700, 250, _audioFormat.AsWaveFormat());

                // Settings must be reapplied after construction, since new native objects start
                // with their own defaults.
                _processor.SetNoiseReductionLevel(_noiseReductionLevel);
                _processor.AGC = _aGC;
                _processor.AGCSpeed = _aGCSpeed;
                _processor.AGCMaxGain = _aGCMaxgain;
                _echoFilter.EchoDelay = _echoDelay;

                _refreshing = false;
              }
            });
        }

        /// <summary>
        /// Initializes an instance of the <b>AudioQualityEnhancer</b> class.
        /// </summary>
        /// <param name="inputFormat">The audio format of the device.</param>
        public AudioQualityEnhancer(AudioFormat inputFormat) : base((List<AudioFormat>)null)
        {
            _connector = new MediaConnector();
            // Channel count is forced to 1 whatever the input has.
            _audioFormat = new AudioFormat(inputFormat.SampleRate, 1, inputFormat.BitRate);

            _speakerSender = new SpeakerSender();
            _remoteEcho = new GenericAudioReceiver(_audioFormat);

            SetReceiveFormats(new[] { _audioFormat });
            var frameSize = _audioFormat.GetByteSize() / 2;

            _processor = new SpeexPreprocessor(frameSize, _audioFormat.AsWaveFormat());
            _echoFilter = new EchoFilter(_audioFormat.AsWaveFormat(), frameSize, 700, 250, _audioFormat.AsWaveFormat());

            // Caches the native defaults so Refresh restores them if no setter is ever called.
            _noiseReductionLevel = _processor.GetNoiseReductionLevel();
            _aGC = _processor.AGC;
            _aGCSpeed = _processor.AGCSpeed;
            _aGCMaxgain = _processor.AGCMaxGain;
            _echoDelay = _echoFilter.EchoDelay;
            _aecEnabled = true;
            _refreshing = false;
            _sync = new object();

            _logger = LogManager.GetLogger(string.Format("Media.AudioQualityEnhancer.{0}", GetHashCode()));
            
            LogManager.LogWithCode(_logger, 56000);
            _remoteEcho.DataReceived += EchoSource_DataSent;
        }
        /// <summary>
        /// Initializes an instance of the <b>AudioQualityEnhancer</b> class.
        /// </summary>
        public AudioQualityEnhancer() : base((List<AudioFormat>)null) { }

        /// <summary>
        /// Disposes all unmanaged resources.
        /// </summary>
        /// <param name="disposing">Specifies whether the method is called from Dispose().</param>
        protected override void Dispose(bool disposing)
        {
            if (_logger != null)
            {
                LogManager.LogWithCode(_logger, 56001);
            }

            if(_connector != null)
            {
                _connector.Dispose();
            }

            // Set before the native objects are freed so a concurrent OnDataReceived skips
            // processing.
            lock (_sync)
            {
            _disposing = true;

            if (_echoFilter != null)
            {
                _echoFilter.Dispose();
            }
            }

            if( _speakerSender != null)
            {
                _speakerSender.Dispose();
            }

            if(_remoteEcho != null)
            {
                _remoteEcho.Dispose();
            }

            lock (_sync)
            {
            try
            {
                if (_processor != null)
                {
                    _processor.Dispose();
                }
            }
            catch
            {
            }
            }
            base.Dispose(disposing);
            if (_logger != null)
            {
                LogManager.LogWithCode(_logger, 56002);
            }
        }
    }
}
