/*
 * Lists and opens speakers through the native audio layer and fixes the playback format.
 * GetDevices reads the same native device records that the microphone factory reads, and keeps
 * those with a positive output latency and a name. CreateDevice ignores the requested format and
 * always opens a 44100 Hz, 16-bit mono PortAudioOut, and reports Speex as the converter to reach
 * that format.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ozeki.Common;
using System.Runtime.InteropServices;
using Ozeki.Media;

namespace Ozeki.Media
{
    public class PortAudioOutFactory : IWaveOutFactory
    {
        public List<AudioDeviceInfo> GetDevices()
        {
            var microphones = new List<AudioDeviceInfo>();
            int count = PortAudioInterop.GetDeviceCount();
            for (int k = 0; k < count; k++)
            {
                IntPtr ptr = PortAudioInterop.GetMicrophoneDevice(k);
                PortAudioDeviceInfo pm = (PortAudioDeviceInfo)Marshal.PtrToStructure(ptr, typeof(PortAudioDeviceInfo));
                // Unlike the input side, output channels are not checked and no native record is
                // attached to the result.
                if (pm.defaultLowOutputLatency > 0 && !string.IsNullOrEmpty(pm.name))
                {
                    microphones.Add(new AudioDeviceInfo(DeviceType.Speaker, k.ToString(), pm.name) { AudioApi = AudioApi.Alsa });
                }
            }
            return microphones;
        }

        public AudioDeviceInfo GetDefaultDeviceInfo()
        {
            IntPtr ptr;
            int number = PortAudioInterop.GetDefaultSpeaker(out ptr);
            if (ptr == IntPtr.Zero)
                return null;
            // Reads the same fixed 32 bytes as the input factory, and decodes them with no search
            // for a terminator.
            byte[] nameBytes = new byte[32];
            Marshal.Copy(ptr, nameBytes, 0, nameBytes.Length);
            string name = Encoding.Default.GetString(nameBytes);
            return new AudioDeviceInfo(DeviceType.Speaker, number.ToString(), name);
        }

        public IWaveOut CreateDevice(AudioDeviceInfo deviceInfo, WaveFormat format, WaveformParams waveformParams, out AudioConverterType converter)
        {
            format = new WaveFormat(44100, 16, 1);
            converter = AudioConverterType.Speex;
            return new PortAudioOut(deviceInfo, format);
        }
    }
}
