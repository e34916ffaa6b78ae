/*
 * Base for media senders: a subclass publishes each outgoing packet by calling SendMediaData,
 * which raises MediaDataSent with that packet. SetPreferredSendFormats does nothing unless it is
 * overridden.
 */
using System;
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.Media
{
  /// <summary>
  /// Idea only.
  /// </summary>
  /// <typeparam name="TData"></typeparam>
  /// <typeparam name="TFormat"></typeparam>
  public abstract class AbstractMediaSender<TData, TFormat> : DisposableClass, IMediaSender<TData, TFormat> where TData : EventArgs
  {
    protected AbstractMediaSender()
    { }

    public virtual void SetPreferredSendFormats(List<TFormat> formats)
    {
    }

    /// <summary>
    /// Sender sends data.
    /// </summary>
    protected virtual void SendMediaData(TData data)
    {
      // Nothing happens when no handler is subscribed.
      MediaDataSent?.Invoke(this, data);
    }

    public event EventHandler<TData>? MediaDataSent;
  }
}
