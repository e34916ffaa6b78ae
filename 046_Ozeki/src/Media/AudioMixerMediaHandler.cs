using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Class to mix multiple incoming audio streams into one output stream
    /// </summary>
    public class AudioMixerMediaHandler : AudioHandler
    {
        private readonly AudioFormat _mediaFormat;
        private readonly TimeMapper _timeMapper;
        private readonly AudioMixer _audioMixer;

        /// <summary>
        /// Default constructor for AudioMixerMediaHandler
        /// </summary>
        public AudioMixerMediaHandler()
            : this(new WaveFormat(), 20)
        {
        }

        /// <summary>
        /// Constructor for AudioMixerMediaHandler
        /// </summary>
        /// <param name="waveFormat"></param>
        public AudioMixerMediaHandler(WaveFormat waveFormat)
            : this(waveFormat, 20)
        {
        }

        /// <summary>
        /// Constructor for AudioMixerMediaHandler
        /// </summary>
        /// <param name="waveFormat"></param>
        /// <param name="converter"></param>
        public AudioMixerMediaHandler(WaveFormat waveFormat, AudioConverterType converter)
            : this(waveFormat, 20)
        {
            ConverterType = converter;
        }
       
        /// <summary>
        /// Formats are keyed by the sender's hash code, so two senders with equal hash codes count
        /// as a single source.
        /// </summary>
        readonly ConcurrentDictionary<int, AudioFormat> _formatBySenderHashCode = new ConcurrentDictionary<int, AudioFormat>();

        /// <summary>
        /// Constructor for AudioMixerMediaHandler
        /// </summary>
        /// <param name="waveFormat"></param>
        /// <param name="packetizationTime"></param>
        public AudioMixerMediaHandler(WaveFormat waveFormat, int packetizationTime)
            : base(new List<AudioFormat>
                 {
                     WaveFormatEx.AsVoIPMediaFormat(waveFormat,20)
                 })
        {
            // The output always uses the mixer's own format, whatever the constructor's waveFormat
            // was.
            _mediaFormat = WaveFormatEx.AsVoIPMediaFormat(AudioMixer.Format, packetizationTime);
            // Mixed packets get timestamps from this mapper at a 1000 Hz clock, so they advance in
            // milliseconds.
            _timeMapper = new TimeMapper(1000, 0u);
            _audioMixer = new AudioMixer(packetizationTime, MediaBufferType.JitterBuffer);
            _audioMixer.DataMixed += mixer_DataMixed;
        }

        /// <summary>
        /// Method to set up connection with audio sender 
        /// </summary>
        /// <param name="sender"></param>
        protected override void SenderConnected(IAudioSender sender)
        {
            // TryAdd keeps the first format if the same sender connects twice.
            _formatBySenderHashCode.TryAdd(sender.GetHashCode(), sender.GetAudioFormat());
            // The receive format is updated before the mixer gets the source, so the new format is
            // in place before any data for it is mixed.
            updateReceiveFormat();

            _audioMixer.AddSource(sender.GetHashCode());
        }

        /// <summary>
        /// Method to disconnect sender to the handlers
        /// </summary>
        /// <param name="sender"></param>
        protected override void SenderDisconnected(IAudioSender sender)
        {
            // The mixer source is removed first, so no more data is mixed for a sender whose
            // format is already gone.
            _audioMixer.RemoveSource(sender.GetHashCode());
            AudioFormat removed;
            _formatBySenderHashCode.TryRemove(sender.GetHashCode(), out removed);

            updateReceiveFormat();
        }

        /// <summary>
        /// Method to update receive format with coming audio stream
        /// </summary>
        private void updateReceiveFormat()
        {
            // With two or more senders everyone has to deliver the mixer format, because
            // OnDataReceived drops any other format.
            if (_formatBySenderHashCode.Count > 1)
            {
                SetReceiveFormats(WaveFormatEx.AsVoIPMediaFormat(AudioMixer.Format, 20));
            }
            else
            {
                // With exactly one sender, its own format is accepted for pass-through. With none,
                // the receive formats stay as they were.
                foreach (AudioFormat audioFormat in _formatBySenderHashCode.Values)
                {
                    SetReceiveFormats(audioFormat);
                    return;
                }
            }
        }

        /// <summary>
        /// Method to handle incoming data event, which needs to be mixed, convert format to Wave
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        public override void OnDataReceived(object sender, AudioData data)
        {	//Actual audio mixing method
            var audioSender = sender as IAudioSender;

            if (audioSender == null)
            {
                return;
            }
			// With at most one buffered source the data is forwarded unmixed, keeping its original
			// format and timestamp.
			if (_audioMixer.BufferCount <= 1)
			{	//Pass though mode
				SendData(data);
				return;
			}
            //Convert VoIP audio format to WaveFormat
            var wf = WaveFormatEx.AsWaveFormat(data.Format);   

            // Data that does not match the mixer format is dropped, not converted.
            if (!wf.Equals(AudioMixer.Format))
            {
                return;
            }

            _audioMixer.EnqueueData(audioSender.GetHashCode(), wf, data.Data);
        }

        /// <summary>
        /// Method to handle data after mixing, needs to sent
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void mixer_DataMixed(object sender, GenericEventArgs<byte[]> e)
        {
            // Each mixed packet moves the clock forward by one packetization time, for example 20
            // ms per packet.
            _timeMapper.IncrementExternalTime(_mediaFormat.PacketizationTime);
            var output = new AudioData(_mediaFormat,
                                       e.Item,
                                       _timeMapper.SystemTime);
            SendData(output);
        }

        /// <summary>
        /// Method to get current audio format
        /// </summary>
        /// <returns></returns>
        public override AudioFormat GetAudioFormat()
        {
            return _mediaFormat;
        }

        /// <summary>
        /// Method to release resources related to the audio mixer
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing first stops a late mix callback from sending data through a
                // handler that is being disposed.
                _audioMixer.DataMixed -= mixer_DataMixed;
                _audioMixer.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
