// Stand-in for the absent media SDK: sound card contracts (capture/playback devices, their
// factories and selectors, device descriptions) and the PCM array converters.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ozeki.Common;

namespace Ozeki.Media
{
    public enum AudioApi { Default, Alsa, WinMM, Wasapi, DirectSound }

    public enum DeviceType { Microphone, Speaker, Camera }

    public enum CaptureState { Stopped, Running }

    public enum PlaybackState { Stopped, Playing, Paused }

    /// <summary>A sound card's description as the sound library reports it.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PortAudioDeviceInfo
    {
        public int structVersion;
        [MarshalAs(UnmanagedType.LPStr)]
        public string name;
        public int hostApi;
        public int maxInputChannels;
        public int maxOutputChannels;
        public double defaultLowInputLatency;
        public double defaultLowOutputLatency;
        public double defaultHighInputLatency;
        public double defaultHighOutputLatency;
        public double defaultSampleRate;
    }

    public class AudioDeviceInfo
    {
        public AudioDeviceInfo(DeviceType type, string deviceId, string productName)
        {
            Type = type;
            DeviceID = deviceId;
            ProductName = productName;
        }

        public DeviceType Type { get; private set; }
        public string DeviceID { get; private set; }
        public string ProductName { get; private set; }
        public AudioApi AudioApi { get; set; }
        public PortAudioDeviceInfo LowLevelDeviceInfo { get; set; }

        public override string ToString() => ProductName;
    }

    /// <summary>Playback settings a caller may pass with a speaker.</summary>
    public class WaveformParams
    {
    }

    public class WaveInDataEventArgs : EventArgs
    {
        public WaveInDataEventArgs(byte[] buffer, int bytes)
        {
            Buffer = buffer;
            BytesRecorded = bytes;
        }

        public byte[] Buffer { get; private set; }
        public int BytesRecorded { get; private set; }
    }

    public interface IWaveIn : IDisposable
    {
        WaveFormat WaveFormat { get; }
        CaptureState State { get; }
        AudioDeviceInfo DeviceInfo { get; }
        event EventHandler<WaveInDataEventArgs> DataAvailable;
        void Start();
        void Stop();
        bool ChangeFormat(WaveFormat waveFormat);
    }

    public interface IWaveOut : IDisposable
    {
        WaveFormat WaveFormat { get; }
        PlaybackState PlaybackState { get; }
        AudioDeviceInfo DeviceInfo { get; }
        void Start();
        void Stop();
        void Write(byte[] data);
        bool ChangeFormat(WaveFormat waveFormat);
    }

    public interface IWaveInFactory
    {
        List<AudioDeviceInfo> GetDevices();
        AudioDeviceInfo GetDefaultDeviceInfo();
        IWaveIn CreateDevice(AudioDeviceInfo deviceInfo, WaveFormat format);
    }

    public interface IWaveOutFactory
    {
        List<AudioDeviceInfo> GetDevices();
        AudioDeviceInfo GetDefaultDeviceInfo();
        IWaveOut CreateDevice(AudioDeviceInfo deviceInfo, WaveFormat format, WaveformParams waveformParams, out AudioConverterType converter);
    }

    public interface IWaveInFactorySelector
    {
        IWaveIn CreateDevice(AudioDeviceInfo deviceInfo, WaveFormat format);
        AudioDeviceInfo GetDefaultDeviceInfo();
        List<AudioDeviceInfo> GetDevices();
    }

    public interface IWaveOutFactorySelector
    {
        IWaveOut CreateDevice(AudioDeviceInfo deviceInfo, AudioApi audio, WaveFormat format, WaveformParams waveformParams, out AudioConverterType converter);
        AudioDeviceInfo GetDefaultDeviceInfo(AudioApi audioApi);
        List<AudioDeviceInfo> GetDevices(AudioApi audioApi);
    }
}

namespace Ozeki.Common
{
    /// <summary>16-bit little-endian PCM between byte and sample arrays.</summary>
    public static class Converters
    {
        public static short[] ToShortArray(byte[] data)
        {
            var samples = new short[data.Length / 2];
            Buffer.BlockCopy(data, 0, samples, 0, samples.Length * 2);
            return samples;
        }

        public static byte[] ToByteArray(short[] samples)
        {
            var data = new byte[samples.Length * 2];
            Buffer.BlockCopy(samples, 0, data, 0, data.Length);
            return data;
        }
    }
}
