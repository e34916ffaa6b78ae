/*
 * Passes each microphone request unchanged to the static WaveInFactory, so every selector instance
 * shares that single factory table and its one native initialization.
 */
using Ozeki.Common;
using System.Collections.Generic;
using Ozeki.Media;

namespace Ozeki.Media
{
    class WaveInFactorySelector : IWaveInFactorySelector
    {
        public IWaveIn CreateDevice(AudioDeviceInfo deviceInfo, WaveFormat format)
        {
            return WaveInFactory.CreateDevice(deviceInfo, format);
        }

        public AudioDeviceInfo GetDefaultDeviceInfo()
        {
            return WaveInFactory.GetDefaultDeviceInfo();
        }


        public List<AudioDeviceInfo> GetDevices()
        {
            return WaveInFactory.GetDevices();
        }
    }
}
