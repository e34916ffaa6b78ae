/*
 * Lists, picks and opens microphones through the native audio layer. A device is addressed by its
 * index in the native device list, which is kept as the string DeviceID, and the native device
 * record is attached as LowLevelDeviceInfo. CreateDevice reads that record to fit the requested
 * format to the hardware before it builds a PortAudioIn.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ozeki.Common;
using System.Runtime.InteropServices;
using Ozeki.Media;

namespace Ozeki.Media
{
    public class PortAudioInFactory : IWaveInFactory
    {
        public List<AudioDeviceInfo> GetDevices()
        {
            var microphones = new List<AudioDeviceInfo>();
            int count = PortAudioInterop.GetDeviceCount();
            // A count of -1 from a failed native call skips the loop, so the result is an empty
            // list.
            for (int k = 0; k < count; k++)
            {
                IntPtr ptr = PortAudioInterop.GetMicrophoneDevice(k);
                PortAudioDeviceInfo pm = (PortAudioDeviceInfo)Marshal.PtrToStructure(ptr, typeof(PortAudioDeviceInfo));
                // An entry is kept only if it has a positive low input latency, input channels
                // and a non-empty name.
                if (pm.defaultLowInputLatency > 0 && pm.maxInputChannels > 0 && !string.IsNullOrEmpty(pm.name))
                {
                    var device = new AudioDeviceInfo(DeviceType.Microphone, k.ToString(), pm.name);
                    device.LowLevelDeviceInfo = pm;
                    device.AudioApi = AudioApi.Alsa;
                    microphones.Add(device);
                }
            }
            return microphones;
        }

        public AudioDeviceInfo GetDefaultDeviceInfo()
        {
            IntPtr ptr;
            int number = PortAudioInterop.GetDefaultMicrophone(out ptr);
            // The device record is looked up by the returned number before the name pointer is
            // checked, and a null name pointer makes the method return null.
            IntPtr pdir = PortAudioInterop.GetMicrophoneDevice(number);
            if (ptr == IntPtr.Zero)
                return null;
            PortAudioDeviceInfo device = (PortAudioDeviceInfo)Marshal.PtrToStructure(pdir, typeof(PortAudioDeviceInfo));
            // The name is taken from a fixed 32 bytes and decoded as a whole, with no search for a
            // terminator.
            byte[] nameBytes = new byte[32];
            Marshal.Copy(ptr, nameBytes, 0, nameBytes.Length);
            string name = Encoding.Default.GetString(nameBytes);
            return new AudioDeviceInfo(DeviceType.Microphone, number.ToString(), name) { AudioApi = AudioApi.Alsa, LowLevelDeviceInfo = device };
        }

        public IWaveIn CreateDevice(AudioDeviceInfo deviceInfo, WaveFormat format)
        {
            int sampleRate = format.SampleRate;
            int numChannels = format.Channels;
            // A device default rate above 8000 Hz replaces the requested rate, so asking for 8000
            // on a device whose default is 44100 gives 44100.
            if (deviceInfo.LowLevelDeviceInfo.defaultSampleRate > 8000)
                sampleRate = (int)deviceInfo.LowLevelDeviceInfo.defaultSampleRate;
            // Channels are capped at the device maximum only when that maximum is positive, so
            // asking for 2 on a 1-channel device gives 1.
            if (numChannels > deviceInfo.LowLevelDeviceInfo.maxInputChannels && deviceInfo.LowLevelDeviceInfo.maxInputChannels > 0)
                numChannels = deviceInfo.LowLevelDeviceInfo.maxInputChannels;
            // The sample size is always 16 bits, which matches the shorts that PortAudioIn copies
            // in its callback.
            format = new WaveFormat(sampleRate, 16, numChannels);
            return new PortAudioIn(deviceInfo, format);
        }
    }
}
