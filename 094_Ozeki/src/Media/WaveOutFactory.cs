/*
 * Picks and calls the audio output factory for a requested audio API from a process-wide registry.
 * The static constructor registers WASAPI and WaveFormat factories. Each public call looks up the
 * factory. When a factory other than WaveFormat returns null, the call repeats with WaveFormat, so
 * WaveFormat is the final fallback.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Ozeki.Media
{
    internal static class WaveOutFactory
    {
        private static ConcurrentDictionary<AudioApi, IWaveOutFactory> factories;

        static WaveOutFactory()
        {
            factories = new ConcurrentDictionary<AudioApi, IWaveOutFactory>();

            RegisterFactory(AudioApi.WASAPI, new WasapiOutFactory());
            RegisterFactory(AudioApi.WaveFormat, new WaveFormOutFactory());
        }

        public static IWaveOut CreateDevice(AudioDeviceInfo deviceInfo, AudioApi audio, WaveFormat format, WaveformParams waveformParams, out AudioConverterType converter)
        {
            // Set to None first so the out value is assigned even when no factory is registered.
            converter = AudioConverterType.None;
            // ASIO output is served by the WASAPI factory here, and then by WaveFormat if WASAPI
            // yields no device.
            if (audio == AudioApi.ASIO)
            {
                audio = AudioApi.WASAPI;
            }

            var factory = GetFactory(audio);
            if (factory == null)
                return null;

            var player = factory.CreateDevice(deviceInfo, format, waveformParams, out converter);
            if (player == null && audio != AudioApi.WaveFormat)
            {
                // The retry passes WaveFormat, which never retries again, so the recursion stops
                // after one step.
                return CreateDevice(deviceInfo, AudioApi.WaveFormat, format, waveformParams, out converter);
            }

            return player;
        }

        public static List<AudioDeviceInfo> GetDevices(AudioApi audioApi)
        {
            var factory = GetFactory(audioApi);
            if (factory == null)
                return null;

            var deviceinfos = factory.GetDevices();
            if (deviceinfos == null && audioApi != AudioApi.WaveFormat)
            {
                return GetDevices(AudioApi.WaveFormat);
            }

            return deviceinfos;
        }

        public static AudioDeviceInfo GetDefaultDeviceInfo(AudioApi audioApi)
        {
            var factory = GetFactory(audioApi);
            if (factory == null)
                return null;

            var deviceinfo = factory.GetDefaultDeviceInfo();
            if (deviceinfo == null && audioApi != AudioApi.WaveFormat)
            {
                return GetDefaultDeviceInfo(AudioApi.WaveFormat);
            }

            return deviceinfo;
        }

        /// <summary>
        /// Only the first factory per API is kept. A later registration, including one for a
        /// built-in API, returns false.
        /// </summary>
        public static bool RegisterFactory(AudioApi audioApi, IWaveOutFactory factory)
        {
            return factories.TryAdd(audioApi, factory);
        }

        private static IWaveOutFactory GetFactory(AudioApi audioApi)
        {
            factories.TryGetValue(audioApi, out IWaveOutFactory factory);
            return factory;
        }
    }
}
