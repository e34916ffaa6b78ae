// Stand-in for the absent media SDK: the sender/receiver, codec, buffer and timer contracts of the
// media graph.
using System;
using System.Collections.Generic;

namespace Ozeki.Media
{
    public interface IMediaSender<TData, TFormat> : IDisposable where TData : EventArgs
    {
        event EventHandler<TData> MediaDataSent;
        void SetPreferredSendFormats(List<TFormat> formats);
    }

    public interface IMediaReceiver<TData, TFormat> : IDisposable where TData : EventArgs
    {
        List<TFormat> ReceiveFormats { get; }
        event EventHandler ReceiveFormatsChanged;
        void OnDataReceived(object sender, TData data);
    }

    public interface IAudioSender : IMediaSender<AudioData, AudioFormat>
    {
        AudioFormat GetAudioFormat();
        void ReceiverConnected(IAudioReceiver receiver);
        void ReceiverDisconnected(IAudioReceiver receiver);
    }

    public interface IAudioReceiver : IMediaReceiver<AudioData, AudioFormat>
    {
        AudioConverterType ConverterType { get; set; }
        void SenderConnected(IAudioSender sender);
        void SenderDisconnected(IAudioSender sender);
    }

    public interface IVideoSender : IMediaSender<VideoData, VideoFormat>
    {
        void ReceiverConnected(IVideoReceiver receiver);
        void ReceiverDisconnected(IVideoReceiver receiver);
    }

    public interface IVideoReceiver : IMediaReceiver<VideoData, VideoFormat>
    {
        void SenderConnected(IVideoSender sender);
        void SenderDisconnected(IVideoSender sender);
    }

    public interface IMediaConnector : IDisposable
    {
    }

    public interface IAudioEncoder : IDisposable
    {
        AudioFormat GetInputFormat();
        AudioData Encode(AudioData data);
    }

    public interface IAudioDecoder : IDisposable
    {
        AudioFormat GetInputFormat();
        AudioFormat GetOutputFormat();
        AudioData Decode(AudioData data);
    }

    public interface IAudioDataConverter : IDisposable
    {
        WaveFormat InputFormat { get; }
        WaveFormat OutputFormat { get; }
        bool Disposed { get; }
        byte[] Convert(byte[] data);
    }

    public interface IMediaBuffer : IDisposable
    {
        void Put(byte[] data);
        byte[] Get();
        byte[] Get(int dataSize);
    }

    public enum MediaBufferType { JitterBuffer, PacketQueue, Stream }

    public interface IPacket
    {
    }
}

namespace Ozeki.Common
{
    public interface IMediaTimer : System.IDisposable
    {
        int Period { get; set; }
        event System.EventHandler Tick;
        void Start();
    }
}
