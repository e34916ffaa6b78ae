namespace Ozeki.Media
{
  /// <summary>
  /// Abstract audio sender class. Internal use only.
  /// </summary>
  public abstract class AudioSender : AbstractMediaSender<AudioData, AudioFormat>, IAudioSender
  {
    protected AudioSender()
    { }

    /// <summary>
    /// Handle the negotiated sending format.
    /// </summary>
    public abstract AudioFormat GetAudioFormat();

    /// <summary>
    /// The explicit members forward to protected hooks, which are empty by default.
    /// </summary>
    void IAudioSender.ReceiverConnected(IAudioReceiver receiver)
    {
      ReceiverConnected(receiver);
    }

    void IAudioSender.ReceiverDisconnected(IAudioReceiver receiver)
    {
      ReceiverDisconnected(receiver);
    }

    protected virtual void ReceiverConnected(IAudioReceiver receiver)
    { }

    protected virtual void ReceiverDisconnected(IAudioReceiver receiver)
    { }
  }
}
