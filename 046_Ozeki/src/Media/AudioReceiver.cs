using Ozeki.Media;

namespace Ozeki.Media
{
  /// <summary>
  /// Abstract class for implementing audio receiver classes.
  /// </summary>
  public abstract class AudioReceiver : AbstractMediaReceiver<AudioData, AudioFormat>, IAudioReceiver
  {
    /// <summary>
    /// Constructor for AudioReceiver.
    /// </summary>
    protected AudioReceiver()
    {
      // DMO is the default converter type until a subclass or caller sets another.
      ConverterType = AudioConverterType.DMO;
    }

    /// <summary>
    /// Sets converter type for a receiver head.
    /// </summary>
    public AudioConverterType ConverterType { get; set; }

    /// <summary>
    /// The explicit members forward to protected hooks, which are empty by default.
    /// </summary>
    void IAudioReceiver.SenderConnected(IAudioSender sender)
    {
      SenderConnected(sender);
    }

    void IAudioReceiver.SenderDisconnected(IAudioSender sender)
    {
      SenderDisconnected(sender);
    }

    protected virtual void SenderConnected(IAudioSender sender)
    { }

    protected virtual void SenderDisconnected(IAudioSender sender)
    { }
  }
}
