using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;

namespace Ozeki.Media
{
  /// <summary>
  /// For internal use; abstract media packet receiver.
  /// </summary>
  public abstract class AbstractMediaReceiver<TData, TFormat> : DisposableClass, IMediaReceiver<TData, TFormat> where TData : EventArgs
  {
    /// <summary>
    /// Constructor for AbstractMediaReceiver.
    /// </summary>
    protected AbstractMediaReceiver()
    {
      // Starts empty; VideoFormatSelector skips receivers with no formats.
      ReceiveFormats = new List<TFormat>();
    }

    /// <summary>
    /// Gets or sets the supported formats of a receiver head
    /// </summary>
    public List<TFormat> ReceiveFormats { get; private set; }

    /// <summary>
    /// Receiver receives data. It has to handle exceptions.
    /// </summary>
    protected abstract void OnDataReceived(object sender, TData data);

    /// <summary>
    /// The interface call is routed to the protected override, so subclasses never have to
    /// implement the interface member themselves.
    /// </summary>
    void IMediaReceiver<TData, TFormat>.OnDataReceived(object sender, TData data)
    {
      OnDataReceived(sender, data);
    }

    protected void SetReceiveFormats(params TFormat[] formats)
    {
      // The list is replaced, never changed in place, and listeners are told only after it is in
      // place.
      ReceiveFormats = formats.ToList();
      ReceiveFormatsChanged?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler? ReceiveFormatsChanged;
  }
}
