using Ozeki.Common;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Ozeki.Media;

namespace Ozeki.Media
{
    static class WaveOutFactory
    {
        static ConcurrentDictionary<AudioApi, IWaveOutFactory> factories;

        /// <summary>
        /// Registers the PortAudio output factory and takes one PortAudioInterop reference, which
        /// this class never releases.
        /// </summary>
        static WaveOutFactory()
        {
            factories = new ConcurrentDictionary<AudioApi, IWaveOutFactory>();
            RegisterFactory(AudioApi.Alsa, new PortAudioOutFactory());
            PortAudioInterop.Init();
        }

        /// <summary>
        /// Creates the audio device.
        /// </summary>
        /// <param name="deviceInfo">Information about the device, which will be created.</param>
        /// <param name="audio">Kind of api.</param>
        /// <param name="format">Format of audio.</param>
        /// <param name="waveformParams">Params if protocol is not enough.</param>
        /// <returns>Audio object</returns>
        public static IWaveOut CreateDevice(AudioDeviceInfo deviceInfo, AudioApi audio, WaveFormat format, WaveformParams waveformParams, out AudioConverterType converter)
        {
            // The requested API is overwritten with Alsa. The converter is preset so the out
            // parameter is assigned even when null is returned.
            audio = AudioApi.Alsa;
            converter = AudioConverterType.Speex;
            IWaveOutFactory implementation = GetFactory(audio);
            if (implementation == null) return null;
            return implementation.CreateDevice(deviceInfo, format, waveformParams, out converter);
        }

        /// <summary>
        /// Gets the AudioOut devices of the given type of audio.
        /// </summary>
        /// <param name="audioApi">The audio api.</param>
        public static List<AudioDeviceInfo> GetDevices(AudioApi audioApi)
        {
            IWaveOutFactory implementation = GetFactory(audioApi);
            if (implementation == null) return null;
            var info = implementation.GetDevices();
            // Unlike creation, device lookups use the API given. If a registered non-Alsa factory
            // returns null, the lookup retries with Alsa. The recursion stops because Alsa never
            // retries.
            if (info == null && audioApi != AudioApi.Alsa)
                return GetDevices(AudioApi.Alsa);
            return info;
        }

        /// <summary>
        /// Gets the default AudioOut device of the given type of audio.
        /// </summary>
        /// <param name="audioApi">The audio api.</param>
        public static AudioDeviceInfo GetDefaultDeviceInfo(AudioApi audioApi)
        {
            IWaveOutFactory implementation = GetFactory(audioApi);
            if (implementation == null) return null;
            var info = implementation.GetDefaultDeviceInfo();
            // Uses the same Alsa fallback as GetDevices. An unregistered API returns null without
            // any fallback.
            if (info == null && audioApi != AudioApi.Alsa)
                return GetDefaultDeviceInfo(AudioApi.Alsa);
            return info;
        }

        public static bool RegisterFactory(AudioApi audioApi, IWaveOutFactory factory)
        {
            // The first registration for an API wins, and later ones return false.
            return factories.TryAdd(audioApi, factory);
        }

        static IWaveOutFactory GetFactory(AudioApi audioApi)
        {
            IWaveOutFactory factory;
            factories.TryGetValue(audioApi, out factory);
            return factory;
        }

    }
}
