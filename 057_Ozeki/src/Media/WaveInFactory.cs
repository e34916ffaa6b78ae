/*
 * Routes microphone requests to the factory registered for ALSA. The static constructor installs
 * that factory before first use and takes one PortAudioInterop.Init reference. Each public lookup
 * asks for the ALSA entry and returns null if none is registered. RegisterFactory keeps the first
 * factory for each API, so a second registration for the same key returns false and is ignored.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using Ozeki.Media;

namespace Ozeki.Media
{
    static class WaveInFactory
    {
        static ConcurrentDictionary<AudioApi, IWaveInFactory> factories;

        static WaveInFactory()
        {
            factories = new ConcurrentDictionary<AudioApi, IWaveInFactory>();
            RegisterFactory(AudioApi.Alsa, new PortAudioInFactory());
            // Runs once per type rather than once per device, adding one reference to the shared
            // counter.
            PortAudioInterop.Init();
        }

        public static IWaveIn CreateDevice(AudioDeviceInfo deviceInfo, WaveFormat format)
        {
            IWaveInFactory implementation = GetFactory(AudioApi.Alsa);
            if (implementation == null) return null;
            return implementation.CreateDevice(deviceInfo, format);
        }

        public static List<AudioDeviceInfo> GetDevices()
        {
            IWaveInFactory implementation = GetFactory(AudioApi.Alsa);
            if (implementation == null) return null;
            return implementation.GetDevices();
        }


        public static AudioDeviceInfo GetDefaultDeviceInfo()
        {
            IWaveInFactory implementation = GetFactory(AudioApi.Alsa);
            if (implementation == null) return null;
            return implementation.GetDefaultDeviceInfo();
        }
        
        public static bool RegisterFactory(AudioApi audioApi, IWaveInFactory factory)
        {
            return factories.TryAdd(audioApi, factory);
        }

        static IWaveInFactory GetFactory(AudioApi audioApi)
        {
            IWaveInFactory factory;
            factories.TryGetValue(audioApi, out factory);
            return factory;
        }

    }
}
