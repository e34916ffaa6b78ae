/*
 * Captures status, description and headers of an HttpWebResponse at construction. GetData reads
 * the body asynchronously through StreamDataReader and blocks until ReadFinished arrives. It then
 * closes both the stream and the response, so the body is read once.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Threading;

namespace garviNia
{
  public class Response
  {
    public HttpStatusCode StatusCode { get; private set; }
    public string StatusDescription { get; private set; }
    public NameValueCollection HttpHeaders { get; private set; }

    private Stream _responseStream;
    private ManualResetEvent _resetEvent;
    private string _data;
    private object _lockObj;
    private HttpWebResponse _response;

    public Response(HttpWebResponse response)
    {
      _lockObj = new object();
      _response = response;
      StatusCode = response.StatusCode;
      StatusDescription = response.StatusDescription;
      _responseStream = response.GetResponseStream();
      HttpHeaders = response.Headers;
    }

    public string GetData()
    {
      lock (_lockObj)
      {
        try
        {
          // State is reset for each call under the lock, so concurrent callers cannot share one
          // wait handle.
          _data = string.Empty;
          _resetEvent = new ManualResetEvent(false);

          var streamDataReader = new StreamDataReader(_responseStream);
          streamDataReader.ReadFinished += ReaderReadFinished;
          streamDataReader.BeginRead();

          // The wait has no timeout. It depends on StreamDataReader raising ReadFinished at the
          // end of the stream or on any error.
          _resetEvent.WaitOne();
          _responseStream.Close();
          _response.Close();

          return _data;
        }
        catch (Exception)
        {
          return null;
        }
      }
    }

    private void ReaderReadFinished(object sender, StreamDataReaderEventArgs e)
    {
      _data = e.Data;
      _resetEvent.Set();
    }
  }
}
