using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;

namespace Ozeki.Media
{
  /// <summary>
  /// Audio handler object. 
  /// It enables to send and receive audio data, incoming from (outgoing to) HEAD and connected client(s).
  /// Using the handler class is necessary to build communication tools.
  /// </summary>
  public abstract class AudioHandler : DisposableClass, IAudioSender, IAudioReceiver
  {
    /// <summary>
    /// Contains all formats which can be received as source by a receiver.
    /// </summary>
    public List<AudioFormat> ReceiveFormats { get; private set; }

    /// <summary>
    /// Sets converter type for a receiver head.
    /// </summary>
    public AudioConverterType ConverterType { get; set; }
    
    /// <summary>
    /// Makes a new AudioHandler with default audio format.
    /// </summary>
    /// <param name="formats">Supported formats of parent AudioHandler. If it's null, default format list will be used.</param>
    protected AudioHandler(List<AudioFormat>? formats = null)
    {
      if (formats == null)
      {
        // With no list the handler accepts only the default AudioFormat.
        SetReceiveFormats(new AudioFormat());
      }
      else
      {
        SetReceiveFormats(formats.ToArray());
      }
    }

    /// <summary>
    /// Set the send formats based on the given formats. The sender may select from the formats.
    /// </summary>
    /// <param name="formats"></param>
    public virtual void SetPreferredSendFormats(List<AudioFormat> formats)
    {
    }

    /// <summary>
    /// Handles the incoming network package.
    /// </summary>
    public abstract void OnDataReceived(object sender, AudioData data);

    /// <summary>
    /// Handle the negotiated sending format.
    /// </summary>
    public abstract AudioFormat GetAudioFormat();

    /// <summary>
    /// The interface members are implemented explicitly and routed to protected virtual hooks that
    /// do nothing unless overridden.
    /// </summary>
    void IAudioSender.ReceiverConnected(IAudioReceiver receiver)
    {
      ReceiverConnected(receiver);
    }
    void IAudioSender.ReceiverDisconnected(IAudioReceiver receiver)
    {
      ReceiverDisconnected(receiver);
    }

    void IAudioReceiver.SenderConnected(IAudioSender sender)
    {
      SenderConnected(sender);
    }

    void IAudioReceiver.SenderDisconnected(IAudioSender sender)
    {
      SenderDisconnected(sender);
    }

    /// <summary>
    /// Local handler sends a message.
    /// </summary>
    /// <param name="data">Audio data.</param>
    protected void SendData(AudioData data)
    {
      // Handlers run on the calling thread; with no subscribers nothing happens.
      MediaDataSent?.Invoke(this, data);
    }

    protected void SetReceiveFormats(params AudioFormat[] formats)
    {
      // ReceiveFormatsChanged fires in the constructor, before any subscriber can be attached.
      ReceiveFormats = formats.ToList();
      ReceiveFormatsChanged?.Invoke(this, EventArgs.Empty);
    }

    protected virtual void SenderConnected(IAudioSender sender)
    { }

    protected virtual void SenderDisconnected(IAudioSender sender)
    { }

    protected virtual void ReceiverConnected(IAudioReceiver receiver)
    { }
    protected virtual void ReceiverDisconnected(IAudioReceiver receiver)
    { }

    public event EventHandler<AudioData>? MediaDataSent;
    public event EventHandler? ReceiveFormatsChanged;
  }
}
