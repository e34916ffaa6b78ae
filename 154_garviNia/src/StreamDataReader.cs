/*
 * Reads a stream to its end asynchronously by chaining BeginRead callbacks, each filling one
 * 1024-byte buffer and appending its ASCII text. At the end of the stream, or on any error, it
 * raises ReadFinished with all text gathered so far.
 */
using System;
using System.IO;
using System.Text;

namespace garviNia
{
  public class StreamDataReader
  {
    private Stream _stream;
    private StringBuilder _dataBuilder;
    private const int BUFFER_SIZE = 1024;
    private byte[] _buffer;

    public StreamDataReader(Stream stream)
    {
      _stream = stream;
      _dataBuilder = new StringBuilder();
      _buffer = new byte[BUFFER_SIZE];
    }

    public void BeginRead()
    {
      // The single buffer is reused because the next read starts only after the previous chunk has
      // been appended.
      _stream.BeginRead(_buffer, 0, BUFFER_SIZE, StreamReadCallBack, null);
    }

    private void StreamReadCallBack(IAsyncResult asyncResult)
    {
      try
      {
        int read = _stream.EndRead(asyncResult);
        if (read > 0)
        {
          // Each chunk is decoded as ASCII, so bytes above 127 become '?'.
          _dataBuilder.Append(Encoding.ASCII.GetString(_buffer, 0, read));
          _stream.BeginRead(_buffer, 0, BUFFER_SIZE, StreamReadCallBack, null);
          return;
        }
        _stream.Close();
      }
      catch (Exception) { }
      OnReadFinished();
    }

    public event EventHandler<StreamDataReaderEventArgs> ReadFinished;

    private void OnReadFinished()
    {
      EventHandler<StreamDataReaderEventArgs> eh = ReadFinished;
      if (eh != null) eh(this, new StreamDataReaderEventArgs(_dataBuilder.ToString()));
    }
  }
}
