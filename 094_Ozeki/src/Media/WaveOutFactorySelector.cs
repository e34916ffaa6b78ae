/*
 * Exposes the static WaveOutFactory through the IWaveOutFactorySelector interface so callers can
 * hold an instance. Each method passes its arguments straight to the matching static method and
 * returns its result.
 */
using System.Collections.Generic;

namespace Ozeki.Media
{
    internal class WaveOutFactorySelector : IWaveOutFactorySelector
    {
        public IWaveOut CreateDevice(AudioDeviceInfo deviceInfo, AudioApi audio, WaveFormat format, WaveformParams waveformParams, out AudioConverterType converter)
        {
            return WaveOutFactory.CreateDevice(deviceInfo, audio, format, waveformParams, out converter);
        }

        public AudioDeviceInfo GetDefaultDeviceInfo(AudioApi audioApi)
        {
            return WaveOutFactory.GetDefaultDeviceInfo(audioApi);
        }

        public List<AudioDeviceInfo> GetDevices(AudioApi audioApi)
        {
            return WaveOutFactory.GetDevices(audioApi);
        }
    }
}
