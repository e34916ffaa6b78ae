using System;
using System.IO;
using System.Text;
using System.Threading;
using Ozeki.Media;


namespace Ozeki
{
    
    /// <summary>
    /// Base for receivers that push frames into one HTTP response as a multipart/x-mixed-replace
    /// stream. Derived classes supply the default image and the per-frame write.
    /// </summary>
    public abstract class OzMJPEGVideoReceiver_ForwardToWebpage : VideoReceiver
    {
        #region Variables

        protected object _sync = new();
        private readonly object _copySync = new();

        private Thread _writeThread;

        private readonly string _boundary;
        protected byte[] _lastValidData;

        private bool _isRunning = false;
        private bool _isDisposing = false;

        private IOzHttpListenerContext _context;
        

        #endregion


        #region Constructor

        public OzMJPEGVideoReceiver_ForwardToWebpage()
        {
            // A new GUID per instance gives each stream its own multipart boundary. The same value
            // goes into the Content-Type header and before every frame in GetHeader.
            _boundary = "--" + Guid.NewGuid().ToString();
            // This runs from the base constructor, so the derived override executes before the
            // derived class's own constructor body.
            CreateDefaultImage();
        }

        #endregion


        #region Abstract members

        protected abstract void CreateDefaultImage();
        protected abstract void WriteImageToOutputStream(MemoryStream stream, Stream outputStream);

        #endregion


        #region Public members

        public void SendStreamTo(IOzHttpListenerContext context)
        {
            // The context is replaced even when a writer is already running, so the running loop
            // continues on the newest request.
            this._context = context;

            // Already running
            if (_isRunning)
            {
                return;
            }

            lock (_sync)
            {
                // Checked again under the lock so that two concurrent requests cannot both start a
                // writer.
                if (_isRunning)
                {
                    return;
                }
                
                _isRunning = true;
                // First run
                if (_writeThread == null)
                {
                    _writeThread = new Thread(WriteThread);
                    _writeThread.Start();
                }
                // It is not running
                else if (!_writeThread.IsAlive)
                {
                    // A thread that has finished is replaced rather than restarted, because a
                    // Thread cannot be started twice.
                    _writeThread = new Thread(WriteThread);
                    _writeThread.Start();
                }
            }
        }

        private void WriteThread()
        {
            while (!_isDisposing)
            {
                // Only used as a buffer to write to the http stream
                // Create it every time, because .NET only clears it, does not reset its memory buffer size
                MemoryStream ms = new MemoryStream();
                try
                {
                    this._context.Response.ContentType = "multipart/x-mixed-replace; boundary=" + _boundary;

                    Stream output = this._context.Response.OutputStream;
                    WriteImageToOutputStream(ms, output);
                    output.Flush();

                    // A 50 ms pause caps the loop at about 20 frames per second, before adding the
                    // time spent writing.
                    Thread.Sleep(50);

                } catch (ThreadAbortException) // It raises the thread abort, because it was a while loop this reaches persistent
                {
                    break;
                }
                catch (ObjectDisposedException) // It happens when a connection is shut down but the writing thread is still living
                {
                    break;
                }
                catch (Exception)
                {
                    // Any other failure answers the request with an empty response and ends
                    // the loop, so the next SendStreamTo can start a new writer.
                    OzHttpRequestQueue.WriteEmptyResponse(this._context);
                    break;
                } finally
                {
                    if (ms != null)
                    {
                        ms.Close();
                        ms.Dispose();
                        ms = null;
                    }
                }
            }

            // Cleared only when the loop ends, so the next SendStreamTo can start a new writer.
            _isRunning = false;
        }

        #endregion


        #region Protected members

        // A simple copy routine
        protected byte[] GetArrayCopy(byte[] array)
        {
            if (array == null)
            {
                return (null);
            }
            lock (_copySync)
            {
                var arrayCopy = new byte[array.Length];
                Buffer.BlockCopy(array, 0, arrayCopy, 0, array.Length);
                return (arrayCopy);
            }
        }

        /// <summary>
        /// Builds the part header sent before each JPEG: a blank line, the boundary, Content-Type,
        /// Content-Length, then a blank line that ends the headers. For dataLength 1234 the length
        /// line reads "Content-Length: 1234".
        /// </summary>
        protected byte[] GetHeader(long dataLength)
        {
            var headerSb = new StringBuilder()
                    .AppendLine()
                    .AppendLine(_boundary)
                    .AppendLine("Content-Type: image/jpeg")
                    .Append("Content-Length: ")
                    .Append(dataLength)
                    .AppendLine()
                    .AppendLine();

            return Encoding.UTF8.GetBytes(headerSb.ToString());
        }

        protected override void Dispose(bool disposing)
        {
            // Set first so the writer loop exits at its next check. Join then waits for the
            // current pass to finish, including its 50 ms sleep.
            _isDisposing = true;
            
            if (_writeThread != null)
            {
                _writeThread.Join();
                _writeThread = null;
            }
            
            base.Dispose(disposing);
        }

        #endregion

    }

}
