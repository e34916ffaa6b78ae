/*
 * Passes each speaker request unchanged to the static WaveOutFactory, where the audio API, the
 * fallback and the converter are chosen, so every selector instance shares that single factory
 * table.
 */
using Ozeki.Common;
using System.Collections.Generic;
using Ozeki.Media;

namespace Ozeki.Media
{
    class WaveOutFactorySelector : IWaveOutFactorySelector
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
