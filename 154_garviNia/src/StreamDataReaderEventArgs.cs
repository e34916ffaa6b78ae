/*
 * Carries the text collected by StreamDataReader to its ReadFinished handlers.
 */
using System;

namespace garviNia
{
  public class StreamDataReaderEventArgs : EventArgs
  {
    public string Data { get; private set; }

    public StreamDataReaderEventArgs(string data)
    {
      Data = data;
    }
  }
}
